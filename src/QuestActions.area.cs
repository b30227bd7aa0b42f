/*
 * Drives one quest stage as a tutorial stage controller built from an array of QuestLogic
 * objectives. It turns each logic into an Objective display model and gathers the quest and bonus
 * rewards. It raises static begin and end events carrying the quest name and this stage's index in
 * its QuestActionsOrder, or -1 when there is none. In easy mode, changing AutoCollect keeps the
 * QuestActionPutReward stage last in Stages or removes it. Saved state is one JSON entry per
 * logic, and it is only loaded back when a count-based hash still matches.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using UnityEngine;

using Debug = UnityEngine.Debug;

[ExecuteInEditMode]
public class QuestActions : TutorialBase, ISerializable<JsonObject> {
	[CanBeNull][UnityEngine.HideInInspector] public QuestActionsOrder Orders;

	[NonSerialized] public int LevelFixed;

	[SerializeField] bool easyMode;
	[SerializeField] AutoCollectMode autoCollect;

	public static event Action<string, int> OnGlobalQuestActionBegin;
	public static event Action<string, int> OnGlobalQuestActionEnd;

	/// <summary>
	/// Turning this off also forces EasyMode off; turning it on leaves EasyMode as it was.
	/// </summary>
	public bool EasyModeAllowed {
		get { return easyModeAllowed; }
		set {
			easyModeAllowed = value;
			if(!easyModeAllowed)
				EasyMode = false;
		}
	}

	[SerializeField] bool easyModeAllowed;

	public bool EasyMode {
		get { return easyMode; }
		set {
			easyMode = value;
		}
	}

	public AutoCollectMode AutoCollect {
		get { return autoCollect; }
		set {
			// Returning on an unchanged value skips the stage reshuffle in AutoCollectRefresh.
			if(autoCollect == value)
				return;

			autoCollect = value;

			AutoCollectRefresh();
		}
	}

	void AutoCollectRefresh() {
		if(EasyMode == false)
			return;

		var collectStage =
			(QuestActionPutReward)Stages.Find(t => t is QuestActionPutReward);

		// A stage with no logic loses its put-reward stage entirely; it is removed from the list
		// before the object is destroyed, and the true flag lets Unity destroy it even as an
		// asset.
		if(logic.Length == 0) {
			if(collectStage != null) {
				Stages.Remove(collectStage);
				DestroyImmediate(collectStage, true);
			}
		} else {
			if(collectStage == null)
				return;

			// Moves the put-reward stage to the end of Stages before it takes the new collect
			// mode.
			if(Stages.IndexOf(collectStage) != (Stages.Count - 1)) {
				Stages.Remove(collectStage);
				Stages.Add(collectStage);
			}

			collectStage.CollectMode = autoCollect;
		}
	}

	public QuestData OwnerQuest;

	[SerializeField] QuestLogic[] logic;

	public QuestLogic[] AllObjectives { get { return logic; } }

	/// <summary>
	/// Looks only at the first active tutorial, because both branches return inside the first loop
	/// pass. A non-quest tutorial counts unless it is weak, and a quest stage counts only when it
	/// has no logic.
	/// </summary>
	public static bool IsCutsceneActive() {
		if(TutorialBase.Active.Count == 0)
			return false;

		foreach(var _item in TutorialBase.Active) {
			QuestActions quest = _item as QuestActions;
			if(!quest)
				return !_item.IsWeak;
			return !quest.IsConditionalStage;
		}
		return false;
	}
	public bool IsConditionalStage => logic != null && logic.Length > 0;

	public List<Item> GetReward() {
		List<Item> res = new List<Item>(OwnerQuest.Reward.Length + 4);

		PlayerItems.AddItemsToListWithoutDuplicates(OwnerQuest.Reward, res);
		foreach(var item in res) {
			// An experience reward with a count of zero or less becomes the amount the current
			// player still needs to level up.
			if(item.id == ItemDatabase.instance.expId && item.Count <= 0)
				item.Count = _PlayerExperience.ExpNeedToLevel(Player.Current);
		}

		// Each logic's bonus items are merged into the same list without duplicates; a null bonus
		// is skipped.
		foreach(var objective in logic) {
			Item[] itemRewards = objective.GetBonusReward();
			if(itemRewards != null)
				PlayerItems.AddItemsToListWithoutDuplicates(itemRewards, res);
		}
		return res;
	}

	public enum QuestWindowStatus : byte {
		Normal, ForcedVisible, ForcedHidden
	}
	public QuestWindowStatus WindowStatus;

	/// <summary>
	/// The kind of the stage for the quest window. "age": each objective belongs to one age of the
	/// town (its Index), and only the one for the next age is shown.
	/// </summary>
	public string type;

	/// <summary>
	/// A display model for one QuestLogic's progress; the bool constructors map done or not done to
	/// progress 1 or 0 out of 1.
	/// </summary>
	public class Objective {
		public QuestLogic Owner;

		[NotNull]
		public string Text;
		[CanBeNull]  public string Hint;

		public int Progress, MaxProgress;

		/// <summary>
		/// The place of the objective in its stage, counted from 1 (see GetList).
		/// </summary>
		public int Index;

		Sprite icon;
		/// <summary>
		/// Own icon. If <see langword="null"/> will load the icon from
		/// <see cref="Root"/> <see cref="DatabaseEntry.icon"/>
		/// </summary>
		[CanBeNull]
		public Sprite Icon {
			get {
				// When no icon has been set, the quest's icon is fetched once and cached in the
				// field. It stays null if the root is not a QuestActions or has no quest.
				if(icon != null) {
					return icon;
				}

				QuestActions quest = Owner.Root as QuestActions;
				if(quest != null && quest.OwnerQuest != null) {
					icon = quest.OwnerQuest.icon;
				}

				return icon;
			}
			set {
				icon = value;
			}
		}

		/// <summary>
		/// A MaxProgress of 0 or less counts as complete at once, as does a skipped owner.
		/// </summary>
		public bool IsComplete => Progress >= MaxProgress || Owner.IsSkipped;

		public bool IsSkipped => Owner.IsSkipped;

		public Objective(QuestLogic _owner, string _text,
						 int _progress, int _maxProgress) {
			Owner = _owner;
			Text = _text;
			Progress = _progress;
			MaxProgress = _maxProgress;
		}
		public Objective(QuestLogic _owner, string _text,
						 Sprite _icon, int _progress, int _maxProgress) {
			Owner = _owner;
			Text = _text;
			Icon = _icon;
			Progress = _progress;
			MaxProgress = _maxProgress;
		}

		public Objective(QuestLogic _owner, string _text, bool _isDone) {
			Owner = _owner;
			Text = _text;

			Progress = _isDone ? 1 : 0;
			MaxProgress = 1;
		}
		public Objective(QuestLogic _owner, string _text,
						 Sprite _icon, bool _isDone)
			: this(_owner, _text, _isDone) {
			Icon = _icon;
		}

		public Objective(QuestLogic _owner, string _text, [CanBeNull] string _hint,
						 int _progress, int _maxProgress)
			: this(_owner, _text, _progress, _maxProgress) {
			Hint = _hint;
		}
		public Objective(QuestLogic _owner, string _text, [CanBeNull] string _hint,
						 Sprite _icon, int _progress, int _maxProgress)
			: this(_owner, _text, _icon, _progress, _maxProgress) {
			Hint = _hint;
		}

		public Objective(QuestLogic _owner, string _text, [CanBeNull] string _hint,
						 bool _isDone)
			: this(_owner, _text, _isDone) {
			Hint = _hint;
		}
		public Objective(QuestLogic _owner, string _text, [CanBeNull] string _hint,
						 Sprite _icon, bool _isDone)
			: this(_owner, _text, _hint, _isDone) {
			Icon = _icon;
		}

		public void Skip() {
			Owner.Skip();
		}

		public void Show() {
			Owner.Show();
		}

		/// <summary>
		/// Scales the price by the share still left, rounds it up and never goes below 1: a price
		/// of 100 at progress 3 of 10 gives 70, and a finished objective gives 1.
		/// </summary>
		public int ScalePrice(int _price) {
			return Math.Max(1,
							Mathf.CeilToInt(_price * Mathf.Clamp01(
								(float)(MaxProgress - Progress) / MaxProgress)));
		}
	}

	public List<Objective> GetObjectives()
	{
		List<Objective> res
			= new List<Objective>(logic.Length);

		// Logics whose info is null are left out, and Index is not assigned here.
		foreach(var task in logic) {
			Objective objective = task.GetObjectivesInfo();
			if(objective != null)
				res.Add(objective);
		}

		return res;
	}

	/// <summary>
	/// The objectives as GetObjectives gives them, each numbered by its place among the stage's
	/// objectives, from 1.
	/// </summary>
	public List<Objective> GetList() {
		List<Objective> res = new List<Objective>(logic.Length);

		for(int i = 0; i < logic.Length; i++) {
			Objective objective = logic[i].GetObjectivesInfo();
			if(objective == null)
				continue;
			// Numbers come from the position in the logic array, so a logic with no info leaves a
			// gap (1, 3, ...).
			objective.Index = i + 1;
			res.Add(objective);
		}

		return res;
	}

	/// <summary>
	/// A stage whose objective list is empty counts as complete.
	/// </summary>
	public bool IsComplete() {
		List<Objective> objectives = GetObjectives();

		foreach(Objective obj in objectives) {
			if(!obj.IsComplete) {
				return false;
			}
		}

		return true;
	}

	public QuestLogic[] GetTasks() {
		return logic;
	}

	protected override void OnBegin() {
		// The global event fires before the base begin logic runs.
		Extensions.Execute(OnGlobalQuestActionBegin, OwnerQuest.name,
				   Orders != null ? Orders.Acts.IndexOf(this) : -1);
		base.OnBegin();
	}

	public void Show() {
		// Prefers the current stage if it is a QuestLogic, otherwise the first playing logic, and
		// only logs a warning when neither exists.
		QuestLogic q = Stage as QuestLogic;
		if(q != null) {
			q.Show();
			return;
		}

		foreach(var item in logic) {
			if(item.IsPlaying) {
				item.Show();
				return;
			}
		}

		Debug.LogWarning("No targets or logic. Can't say what to show");
	}

	public void ShowObject(Transform _trans) {
		GameCamera.instance.ShowObject(_trans, this, true, default(Vector3), true);
	}

	protected override void OnStop() {
		FloatingGUI.ClearVisible(this);

		// Only stages without logic reset the camera zoom to Medium; a stage with logic leaves the
		// camera as it is.
		if(!IsConditionalStage)
			GameCamera.instance.Zoom(GameCamera.ZoomLevel.Medium, false);

		Extensions.Execute(OnGlobalQuestActionEnd, OwnerQuest.name,
				   Orders != null ? Orders.Acts.IndexOf(this) : -1);
		base.OnStop();
	}

	public override string ToString()
		=> OwnerQuest.name + " STG[" +
		   (Orders != null ? Orders.Acts.IndexOf(this).ToString() : "?") +
		   "]";

	/// <summary>
	/// Counts-based signature: 3 stages and 2 logics give 203, so adding or removing either changes
	/// it.
	/// </summary>
	private int GetSaveHash() {
		return Stages.Count + logic.Length * 100;
	}

	public JsonObject Serialize() {
		// A stage with no logic saves nothing, and its Deserialize then finds no "d" array.
		if(logic.Length == 0)
			return null;

		JsonArray data = new JsonArray(logic.Length);
		foreach(var item in logic) {
			data.Add(item.Serialize());
		}

		if(data.Count == 0)
			return null;

		JsonObject res = new JsonObject();

		res["d"] = data;
		res["h"] = GetSaveHash();
		res["l"] = LevelFixed;
		return res;
	}

	public void Deserialize(JsonObject _data) {
		// Falls back to the player's current level when "l" is absent; it is read before the hash
		// check, so it is kept even when the rest is rejected.
		LevelFixed = JSONHelper.Get(_data, "l", Player.Current.level);

		JsonArray arr = JSONHelper.Get<JsonArray>(_data, "d");
		if(arr == null)
			return;

		// On a mismatch all saved logic state is dropped and the logics keep their defaults.
		if(JSONHelper.Get<int>(_data, "h") != GetSaveHash()) {
			Debug.LogWarning("Quest was modified. Old savedata does not work");
			return;
		}

		for(int i = 0; i < logic.Length; i++) {
			QuestLogic item = logic[i];
			// Entries are matched to logics by position; a non-object entry reaches Deserialize as
			// null.
			JsonObject wasil = arr[i] as JsonObject;
			item.Deserialize(wasil);
		}
	}

	public enum AutoCollectMode {
		Manual, AutoOpen, AutoComplete
	}
}

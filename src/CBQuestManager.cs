/*
 * Runs the player's quests from four ordered lists and saves their progress per player. Each
 * QuestList picks its next eligible quest, restores any saved state, and either starts it as a
 * prefab copy under this object or puts it in the manager's shared pending queue. Pending quests
 * start only when QuestPendingBegin is called. Caps apply per list (MaxActive) and across all
 * lists (MaxQuestsActive, counting pending quests). Progress is announced through the static
 * events, and rewards pass through pendingReward until claimed with GetReward. Deserialize
 * rebuilds each list's completed, ordering and restart state, and BeforeDeserialize must clear the
 * shared lists first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Candlelight;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;
using UnityEngine;

/// <summary>
/// Stored per player through PlayerStored; the nested QuestList instances read this manager's
/// queues and caps through their Owner field.
/// </summary>
public class CBQuestManager : PlayerStored
{
	public const string NameShort = "qm";
	public const string NameFull = "Quests";

	[SerializeField, PropertyBackingField("IsEnabled")]
	private bool isEnabled;

	/// <summary>
	/// Runs once per type, so every QuestLogic progress update in the game is forwarded through
	/// OnQuestUpdateProgress whether or not a manager exists.
	/// </summary>
	static CBQuestManager()
	{
		QuestLogic.OnGlobalProgressUpdate += QuestLogicUpdatedHandler;
	}

	[Tooltip("Максимальное число активных квестов по всем спискам")]
	public int MaxQuestsActive = 3;

	/// <summary>
	/// Every running quest order across all lists; each list's Begin compares its count, plus the
	/// pending count, against MaxQuestsActive.
	/// </summary>
	private readonly List<QuestActionsOrder> activeQuests = new List<QuestActionsOrder>(5);

	[Tooltip("Выполняются в случайном порядке. Перезапускается при завершении.")]
	public QuestList QuestsGeneric = new QuestList(QuestCategory.Generic);
	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsStory = new QuestList(QuestCategory.Story);
	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsCharacter = new QuestList(QuestCategory.Character);
	[Tooltip("Выполняются линейно один раз.")]
	public QuestList QuestsSpecial = new QuestList(QuestCategory.Special);

	/// <summary>
	/// Indexed by the byte value of QuestCategory; PendingEnqueue places quests with a higher value
	/// nearer the head of the pending queue.
	/// </summary>
	private int[] categoryPriorities = {0, 3, 2, 1};
	/// <summary>
	/// Quests waiting for the player to start them, kept ordered by categoryPriorities; the head is
	/// what QuestPending returns.
	/// </summary>
	private readonly List<QuestData> questsQueued = new List<QuestData>();
	/// <summary>
	/// Finished quest orders whose reward has not been claimed yet; GetReward takes them out.
	/// </summary>
	private readonly List<QuestActionsOrder> pendingReward = new List<QuestActionsOrder>();

	public bool IsEnabled
	{
		get { return isEnabled; }
		// The setter also starts or stops every list, so assigning the current value again (as
		// OnStart does) restarts the lists.
		set
		{
			isEnabled = value;
			if (value)
				foreach (var questList in AllQuests)
					questList.Begin();
			else
				foreach (var questList in AllQuests)
					questList.Stop();
		}
	}

	public static event Action<QuestData> OnQuestPending;
	public static event Action<QuestActionsOrder> OnQuestBegin;
	public static event Action<QuestActionsOrder, QuestActions> OnQuestStage;
	public static event Action<QuestActions, QuestLogic> OnQuestUpdateProgress;
	public static event Action<QuestActionsOrder> OnQuestComplete;

	/// <summary>
	/// Builds a new array on each call; this order (Character, Story, Special, Generic) decides
	/// which list gets the first chance in QuestPendingBegin and GetActive.
	/// </summary>
	public QuestList[] AllQuests
	{
		get { return new[] {QuestsCharacter, QuestsStory, QuestsSpecial, QuestsGeneric}; }
	}

	[CanBeNull]
	public QuestData QuestPending
	{
		get { return questsQueued.First(); }
	}

	public void PendingEnqueue([NotNull] QuestData _data)
	{
		// The old head is read before inserting so OnQuestPending fires only when the new quest
		// becomes the head.
		var prev = questsQueued.First();
		if (questsQueued.Count > 0)
		{
			var inserted = false;
			// Walks from the tail past entries whose priority is not above the new one, then
			// inserts after the first higher entry. Example: priorities [3,1,1] plus a new 1 gives
			// [3,new,1,1]; with no higher entry it goes to the front.
			for (var i = questsQueued.Count - 1; i >= 0; i--)
			{
				var q = questsQueued[i];
				if (categoryPriorities[(byte) q.Category] <= categoryPriorities[(byte) _data.Category]) continue;
				questsQueued.Insert(i + 1, _data);
				inserted = true;
				break;
			}
			if (!inserted)
				questsQueued.Insert(0, _data);
		}
		else
		{
			questsQueued.Add(_data);
		}

		var curr = questsQueued.First();
		if (curr != prev)
			OnQuestPending.Execute(curr);
	}

	/// <summary>
	/// Starts the quest the notification UI shows if it is in the queue, otherwise the head, trying
	/// each list in AllQuests order until one accepts it.
	/// </summary>
	public bool QuestPendingBegin()
	{
		if (questsQueued.Count == 0)
		{
			Debug.LogError("Trying to begin NULL quest!");
			return false;
		}

		var @new = questsQueued.Find(x => x == UIQuestNotification.Instance.Quest) ?? questsQueued.First();
		questsQueued.Remove(@new);

		foreach (var t in AllQuests)
			if (t.BeginPending(@new))
			{
				// On success the new head is announced and every list refills its slots, because
				// starting this quest used up capacity.
				if (questsQueued.Count > 0)
					OnQuestPending.Execute(QuestPending);
				foreach (var questList in AllQuests)
					questList.Begin();
				return true;
			}

		return false;
	}

	public static event Action<QuestData> OnQuestWaitForClaim;
	public static event Action<QuestData, List<Item>> OnQuestClaimed;

	[CanBeNull]
	public List<QuestActionsOrder> GetRewardsPending()
	{
		return pendingReward;
	}

	/// <summary>
	/// Null is ignored; otherwise the order waits in pendingReward and listeners get its quest
	/// data.
	/// </summary>
	public void PutReward([CanBeNull] QuestActionsOrder _activeQuest)
	{
		if (_activeQuest == null) return;
		pendingReward.Add(_activeQuest);
		OnQuestWaitForClaim.Execute(_activeQuest.OwnerQuest);
	}

	/// <summary>
	/// Returns false when the quest is null or inactive, its current stage is not complete, or the
	/// items cannot be added; on false the order stays pending so the claim can be retried.
	/// </summary>
	public bool GetReward([NotNull] QuestActionsOrder _quest, [CanBeNull] List<Item> _rewards = null)
	{
		if (_quest == null || _quest.Active == null)
		{
			if (_quest != null)
				Debug.LogError("Trying to get reward for quest " + _quest.name + ", but it's inacive!");
			return false;
		}

		// The caller's list is emptied even when no reward follows, so it never shows items from
		// an earlier call.
		if (_rewards != null) _rewards.Clear();

		if (!_quest.Active.IsComplete()) return false;

		if (pendingReward.Contains(_quest))
		{
			var rewards = _quest.Active.GetReward();
			if (_rewards != null)
				_rewards.AddRange(rewards);
			// Items are added with Reject, so if the inventory refuses them, OnQuestClaimed is not
			// raised and the quest stays pending.
			if (!Player.Current.Items.AddItems(rewards, null, StatisticTag.QUEST, ProcessMethod.Reject))
				return false;
			OnQuestClaimed.Execute(_quest.OwnerQuest, rewards);
			pendingReward.Remove(_quest);
		}

		// Setting IsComplete keeps the OnStopEvent handler in BeginQuest from granting the reward
		// a second time when the order stops.
		_quest.IsComplete = true;
		return true;
	}

	/// <summary>
	/// 1 while a quest waits for its reward to be claimed with every objective done, else 0: on 1 the quest window
	/// shows its take button, which takes the shown quest's reward.
	/// </summary>
	public int AllDone()
	{
		return pendingReward.Exists(t => t != null && t.Active != null && t.Active.IsComplete()) ? 1 : 0;
	}

	public bool IsPlaying(QuestData _quest)
	{
		foreach (var questList in AllQuests)
			if (questList.GetActive(_quest) != null)
				return true;
		return false;
	}

	public bool IsComplete(QuestData _quest)
	{
		foreach (var questList in AllQuests)
			if (questList.IsComplete(_quest))
				return true;
		return false;
	}

	/// <summary>
	/// One pass over the lists, true when any list has the quest running or finished.
	/// </summary>
	public bool IsPlayingOrComplete(QuestData _quest)
	{
		foreach (var questList in AllQuests)
			if (questList.GetActive(_quest) != null || questList.IsComplete(_quest))
				return true;
		return false;
	}

	public bool IsPlayingOrComplete(int _id)
	{
		return IsPlayingOrComplete(QuestDatabase.Instance[_id]);
	}

	[CanBeNull]
	public QuestActionsOrder GetActive(QuestData _quest)
	{
		foreach (var questList in AllQuests)
		{
			var order = questList.GetActive(_quest);
			if (order != null)
				return order;
		}
		return null;
	}

	/// <summary>
	/// Wires the Generic list as a repeating cycle: shuffled on each fresh start, and erased and
	/// restarted by a clock timeout when it ends.
	/// </summary>
	void Awake()
	{
		QuestsGeneric.OnBegin += () => QuestsGeneric.Shuffle();
		QuestsGeneric.OnEnd += () =>
		                       {
			                       QuestsGeneric.EraseProgress();
			                       // Begin is scheduled through CallTimeoutByClock with 3600, not
			                       // called directly, so the next Generic cycle waits for that
			                       // timeout.
			                       this.CallTimeoutByClock(() => QuestsGeneric.Begin(), 3600f);
		                       };

		// Lists start after the player loads, again after experience changes, and on level-up
		// animations without the per-list timeouts.
		Player.OnLoaded += OnStart;
		Player.Items.ItemUpdatedEventEnd += Items_ItemUpdatedEventEnd;
		Player.OnLevelUpAnimation += OnStartNoTimeout;
	}

	void OnEnable()
	{
		TutorialBase.OnGlobalStopEvent += OnTutorEnd;
	} 
	
	void OnDisable()
	{
		TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
	}

	private void OnTutorEnd(TutorialBase _tutorialBase)
	{
		foreach (var questList in AllQuests)
			questList.Begin();
	}

	void OnDestroy()
	{
		Player.OnLoaded -= OnStart;
		Player.Items.ItemUpdatedEventEnd -= Items_ItemUpdatedEventEnd;
		Player.OnLevelUpAnimation -= OnStartNoTimeout;
	}

	void QuestComplete(QuestActionsOrder _quest)
	{
		OnQuestComplete.Execute(_quest);
	}

	/// <summary>
	/// Clears all runtime state before loading. Unsubscribing and then subscribing OnTutorEnd keeps
	/// a single subscription, and StopAllCoroutines ends the list timers that Deserialize then
	/// clears.
	/// </summary>
	public override void BeforeDeserialize()
	{
		TutorialBase.OnGlobalStopEvent -= OnTutorEnd;
		foreach (var questList in AllQuests)
			questList.Stop();
		pendingReward.Clear();
		questsQueued.Clear();
		activeQuests.Clear();
		TutorialBase.OnGlobalStopEvent += OnTutorEnd;
		StopAllCoroutines();
	}

	public override JsonObject Serialize()
	{
		return new JsonObject
		       {
			       {"gen", QuestsGeneric.Serialize()},
			       {"str", QuestsStory.Serialize()},
			       {"chr", QuestsCharacter.Serialize()},
			       {"spc", QuestsSpecial.Serialize()},
		       };
	}

	/// <summary>
	/// Each list also receives this manager as its Owner here; until then a list's Begin returns at
	/// once.
	/// </summary>
	public override void Deserialize(JsonObject _data)
	{
		QuestsGeneric.Deserialize(this, _data.Get("gen", (JsonObject) null));
		QuestsStory.Deserialize(this, _data.Get("str", (JsonObject) null));
		QuestsCharacter.Deserialize(this, _data.Get("chr", (JsonObject) null));
		QuestsSpecial.Deserialize(this, _data.Get("spc", (JsonObject) null));
	}

	private void OnStart(Player _player)
	{
		if (_player != Player) return;
		OnStart();
	}

	private void OnStart(Player _player, bool _b)
	{
		OnStart(_player);
	}

	/// <summary>
	/// Level-ups start quests even while a list timer is running, because Begin(true) keeps
	/// BeginQuest from starting a new timer.
	/// </summary>
	private void OnStartNoTimeout(Player _player)
	{
		if (!isEnabled) return;
		foreach (var questList in AllQuests)
			questList.Begin(true);
	}

	private void Items_ItemUpdatedEventEnd(int pId, int pCount, GameObject _object, DisplayType _type, bool _isFirstTime)
	{
		if (!isEnabled || !Player.IsCurrent()) return;
		// Only changes to the experience item matter, since CheckConditions gates quests by level
		// and StartExp.
		if (pId != Player.Items.Experience.id) return;
		foreach (var questList in AllQuests)
			questList.Begin();
	}

	private void OnStart()
	{
		IsEnabled = isEnabled;
	}

	private static void QuestLogicUpdatedHandler(QuestLogic _logic)
	{
		// The root is passed on as null when it is not a QuestActions.
		var tasks = _logic.Root as QuestActions;
		OnQuestUpdateProgress.Execute(tasks, _logic);
	}

	/// <summary>
	/// One category's quests: authored order or a shuffled override, the running orders, finished
	/// quests, and saved states waiting to resume.
	/// </summary>
	[Serializable]
	public class QuestList : ISerializable<JsonObject>
	{
		public CBQuestManager Owner;
		[HideInInspector] public QuestCategory Category;
		/// <summary>
		/// The authored quests; AllDone and the loop's completion count in Begin read this array,
		/// and GetNext reads Quests, which may be the shuffled order.
		/// </summary>
		[SerializeField] public QuestData[] quests = new QuestData[0];
		private QuestData[] customOrder;
		/// <summary>
		/// Quests to start before GetNext is consulted: ones that followed a finished quest, or
		/// ones restored from a save.
		/// </summary>
		private readonly Queue<QuestData> queued = new Queue<QuestData>(3);
		private readonly List<QuestActionsOrder> active = new List<QuestActionsOrder>(3);
		private readonly List<QuestData> complete = new List<QuestData>();
		/// <summary>
		/// When set, a quest without a saved state goes to the owner's pending queue instead of
		/// starting straight away.
		/// </summary>
		public bool UseQuestPending = true;
		public int MaxActive = 1;
		/// <summary>
		/// Cooldown read against Clocks.time after a quest starts; while the timer runs, Begin does
		/// nothing.
		/// </summary>
		public int Timeout;

		public QuestList(QuestCategory _category)
		{
			Category = _category;
		}

		public QuestData[] Quests
		{
			get { return customOrder ?? quests; }
		}

		public bool IsQuestPending(QuestData _data)
		{
			return Owner.questsQueued.Contains(_data);
		}

		public QuestData QuestPending
		{
			get { return Owner.QuestPending; }
		}

		public event Action OnBegin;
		public event Action OnEnd;

		public void EraseProgress()
		{
			complete.Clear();
		}

		public bool IsComplete(QuestData _quest)
		{
			return complete.Contains(_quest);
		}

		/// <summary>
		/// Every quest of the list is complete.
		/// </summary>
		public bool AllDone()
		{
			foreach (var quest in quests)
				if (quest != null && !complete.Contains(quest))
					return false;
			return true;
		}

		/// <summary>
		/// The title tag of the list's running quest that is at the given stage (of its first
		/// running quest when none is); empty when the list runs nothing.
		/// </summary>
		public string _GetDescription(int _stage)
		{
			var order = active.Find(t => t.Active != null && t.Acts.IndexOf(t.Active) == _stage) ?? active.First();
			if (order == null || order.OwnerQuest == null || order.OwnerQuest.Title == null)
				return string.Empty;
			return order.OwnerQuest.Title.Tag;
		}

		/// <summary> Consider using with caution </summary>
		public List<QuestData> CompleteQuests()
		{
			return complete;
		}

		/// <summary>
		/// Draws a random remaining quest each step until none are left, so customOrder holds each
		/// authored entry once.
		/// </summary>
		public void Shuffle()
		{
			var unshuffled = new List<QuestData>(quests);
			var result = new List<QuestData>(quests.Length);
			while (unshuffled.Count > 0)
			{
				var index = UnityEngine.Random.Range(0, unshuffled.Count);
				result.Add(unshuffled[index]);
				unshuffled.RemoveAt(index);
			}
			customOrder = result.ToArray();
		}

		public void Deshuffle()
		{
			customOrder = null;
		}

		/// <summary>
		/// Used for quests the player accepts from the pending queue; it fails when the quest
		/// belongs to another list or a cap is already reached.
		/// </summary>
		public bool BeginPending(QuestData _quest)
		{
			if (_quest == null || !Quests.Contains(_quest) || active.Count >= MaxActive ||
			    Owner.activeQuests.Count >= Owner.MaxQuestsActive)
				return false;

			BeginQuest(_quest);

			return true;
		}

		public void Begin(bool _ignoreTimeouts = false)
		{
			// Does nothing during a cooldown, before Deserialize sets Owner, during a cutscene, or
			// for a player who is not current.
			if (timer != null || Owner == null || IsCutsceneActive() || !Owner.Player.IsCurrent()) return;

			QuestData prev = null;
			// Fills slots while this list's running plus pending quests stay under MaxActive and
			// all running plus all pending quests stay under MaxQuestsActive. Example: with
			// MaxQuestsActive 3, two running and one pending, nothing starts.
			while (active.Count +
			       Owner.questsQueued.FindAll(_m => _m.Category == Category).Count < MaxActive &&
			       Owner.activeQuests.Count + Owner.questsQueued.Count < Owner.MaxQuestsActive)
			{
				// Quests queued after a finish or loaded from a save come first; queuedBefore lets
				// them skip the level-binding check below.
				var quest = queued.Count > 0 ? queued.Dequeue() : null;
				bool queuedBefore = quest != null;

				if (quest == null)
				{
					// A list with nothing running and nothing finished is starting a new cycle,
					// which raises OnBegin (the Generic list shuffles here).
					if (active.Count == 0 && complete.Count == 0)
						OnBegin.Execute();
					quest = GetNext();
					if (quest == null)
						return;
				}

				// The same quest coming up twice in a row ends the pass instead of looping.
				if (prev == quest) return;
				prev = quest;

				if (IsComplete(quest))
					continue;
				// A level-bound quest reached at any other level is marked complete, so later
				// passes skip it.
				if (quest.LevelBinding && quest.Level != Player.Current.level && !queuedBefore)
				{
					complete.Add(quest);
					continue;
				}
				bool abandoned = false;
				// Each objective is initialised; if any says to abandon, the quest counts as
				// complete without running.
				foreach (var chain in quest.Order.Acts)
				{
					foreach (var questLogic in chain.AllObjectives)
					{
						questLogic.InitObjectives(true);
						if (!questLogic.ShouldAbandon()) continue;
						complete.Add(quest);
						// Once the completed count reaches the list size, OnEnd fires. The flag
						// makes a Begin reached again from inside OnEnd return without firing it a
						// second time.
						if (complete.Count >= quests.Length)
						{
							if (checkInfiniteLoop)
								return;
							checkInfiniteLoop = true;
							OnEnd.Execute();
							checkInfiniteLoop = false;
							return;
						}
						abandoned = true;
						break;
					}
					if (abandoned)
						break;
				}
				if (abandoned)
					continue;

				// Quests with a saved state skip the pending queue and resume straight away.
				if (UseQuestPending || quest.UsePending)
				{
					if (!GotSavegame(quest))
					{
						if (IsQuestPending(quest)) continue;
						Owner.PendingEnqueue(quest);
						continue;
					}
				}

				BeginQuest(quest, _ignoreTimeouts);

				// Stops filling after a start that began the cooldown timer or triggered a
				// cutscene.
				if (timer != null && !_ignoreTimeouts || IsCutsceneActive()) break;
			}
		}

		private static bool IsCutsceneActive()
		{
			return QuestActions.IsCutsceneActive();
		}

		/// <summary>
		/// Runs a copy of the quest's Order prefab under the owner and links its stop to the list's
		/// bookkeeping and to starting the next quest.
		/// </summary>
		private void BeginQuest(QuestData _currentQuest, bool _ignoreTimeouts = false)
		{
			if (_currentQuest == null || !Owner.Player.IsCurrent()) return;

			var executing = UnityEngine.Object.Instantiate(_currentQuest.Order.gameObject).GetComponent<QuestActionsOrder>();
			executing.transform.SetParent(Owner.transform, false);

			// Saved state is taken out of the dictionary by GetSavegame, so it is applied once,
			// and a resumed quest does not start the cooldown.
			if (GotSavegame(_currentQuest))
				_ignoreTimeouts = true;
			executing.Deserialize(GetSavegame(_currentQuest));
			executing.OnStartEvent += _actions => OnQuestStage.Execute(executing, _actions);
			executing.OnStopEvent += () =>
			                      {
				                      // An order that stops without being marked complete (not
				                      // claimed through GetReward) gives its reward here, without
				                      // a capacity check.
				                      if (!executing.IsComplete)
				                      {
					                      Player.Current.Items.AddItems(executing.Active != null
						                                                    ? executing.Active.GetReward()
						                                                    : _currentQuest.Reward,
					                                                    null, StatisticTag.QUEST, ProcessMethod.NoCheck);
				                      }
				                      OnQuestComplete.Execute(executing);
				                      Owner.activeQuests.Remove(executing);
				                      active.Remove(executing);
				                      UnityEngine.Object.Destroy(executing.gameObject);

				                      complete.Add(executing.OwnerQuest);
				                      // The next eligible quest goes into queued and every list
				                      // refills; with nothing next and nothing running, the list
				                      // raises OnEnd.
				                      _currentQuest = GetNext();

				                      if (_currentQuest == null && active.Count == 0)
				                      {
					                      OnEnd.Execute();
				                      }
				                      else if (_currentQuest != null && !queued.Contains(_currentQuest))
				                      {
					                      queued.Enqueue(_currentQuest);
					                      foreach (var questList in Owner.AllQuests)
						                      questList.Begin();
				                      }
			                      };
			Owner.activeQuests.Add(executing);
			active.Add(executing);
			executing.Begin();
			OnQuestBegin.Execute(executing);

			// Only one timer per list; a quest that starts while a timer runs does not extend it.
			if (Timeout > 0 && timer == null && !_ignoreTimeouts) timer = Owner.StartCoroutine(Timer());
		}

		private Coroutine timer;
		private bool checkInfiniteLoop;

		private IEnumerator Timer()
		{
			var wait = new WaitForSeconds(1);
			var endTime = Clocks.time + Timeout;

			// Polls once a second until Clocks.time passes the end time, then clears the handle so
			// Begin can run again.
			while (Clocks.time < endTime)
				yield return wait;

			timer = null;
			Begin();
		}

		/// <summary>
		/// Destroys every running order of this list and empties the list; the completed list and
		/// the queues stay as they are.
		/// </summary>
		public void Stop()
		{
			for (var i = active.Count - 1; i >= 0; i--)
				active[i].Destroy();
			active.Clear();
		}

		[CanBeNull]
		public QuestActions GetCurrent()
		{
			var current = active.First();
			return current == null ? null : current.Active;
		}

		[NotNull]
		public List<QuestActionsOrder> GetCurrents()
		{
			return active;
		}

		[CanBeNull]
		public QuestActionsOrder GetActive(QuestData _data)
		{
			if (_data == null) return null;
			return active.Find(t => t.OwnerQuest == _data);
		}

		/// <summary>
		/// Needs the player's level and experience to reach the quest's values, and every listed
		/// required quest to be complete: in this list for the same category, in any list
		/// otherwise. Null requirements are skipped.
		/// </summary>
		private bool CheckConditions(QuestData _data)
		{
			if (_data == null) return false;
			if (Player.Current.level < _data.Level) return false;
			if (Player.Current.Items.Experience.Count < _data.StartExp) return false;
			foreach (var req in _data.RequiredQuests)
			{
				if (req == null) continue;
				if (req.Category == Category)
				{
					if (complete.Contains(req)) continue;
				}
				else
				{
					var isComplete = false;
					foreach (var questList in Owner.AllQuests)
						if (questList.complete.Contains(req))
						{
							isComplete = true;
							break;
						}
					if (isComplete) continue;
				}

				return false;
			}
			return true;
		}

		/// <summary>
		/// The first quest in the current order that meets its conditions and is not running,
		/// finished, queued or pending; null when none qualify.
		/// </summary>
		public QuestData GetNext()
		{
			for (var i = 0; i < Quests.Length; i++)
			{
				var quest = Quests[i];
				if (CheckConditions(quest) && active.Find(t => t.OwnerQuest == quest) == null &&
				    complete.Find(t => t == quest) == null && !queued.Contains(quest) && !IsQuestPending(quest))
					return quest;
			}
			return null;
		}

		/// <summary>
		/// Writes "c" with completed ids, "o" with the shuffled order when there is one, and "s"
		/// with each running order's state tagged with its id under "_i", followed by id-only
		/// entries for queued quests.
		/// </summary>
		public JsonObject Serialize()
		{
			var result = new JsonObject();

			var comp = new JsonArray(complete.Count + active.Count);
			foreach (var q in complete)
				comp.Add(q.id);
			result["c"] = comp;

			if (customOrder != null)
			{
				var shufQuests = new JsonArray(customOrder.Length);
				foreach (var quest in customOrder)
				{
					if (ReferenceEquals(quest, null))
						Debug.LogError("Null quests in custom quest order!");
					else
						shufQuests.Add(quest.id);
				}
				result["o"] = shufQuests;
			}

			comp = new JsonArray(active.Count + queued.Count);
			foreach (var quest in active)
			{
				JsonObject saveGame = null;
				// A running order that fails to serialize is logged and left out, so the rest of
				// the list is still saved.
				try
				{
					saveGame = quest.Serialize();
					saveGame["_i"] = quest.OwnerQuest.id;
					comp.Add(saveGame);
				}
				catch
				{
					if (ReferenceEquals(quest, null))
						Debug.LogError("Quest from active list is null. Saves may become currupt");
					else if (ReferenceEquals(saveGame, null))
						Debug.LogError("Trying to serialize inactive quest! What is it doing in active quest's list?");
					else if (ReferenceEquals(quest.OwnerQuest, null))
						Debug.LogError("Quest's OwnerQuest is not specified for some weird reason.");
					else
						Debug.LogError("Unknown error!");
				}
			}
			foreach (var quest in queued)
				comp.Add(new JsonObject {{"_i", quest.id}});
			result["s"] = comp;

			return result;
		}

		public void Deserialize(CBQuestManager _owner, JsonObject _data)
		{
			Owner = _owner;
			Deserialize(_data);
		}

		private readonly Dictionary<int, JsonObject> __savegames = new Dictionary<int, JsonObject>(3);

		/// <summary>
		/// Looks up by quest id; removeData defaults to true, so a state is handed out once.
		/// </summary>
		private JsonObject GetSavegame([CanBeNull] QuestData _quest, bool _removeData = true)
		{
			if (_quest == null)
				return null;
			JsonObject result;
			if (__savegames.TryGetValue(_quest.id, out result))
			{
				if (_removeData)
					__savegames.Remove(_quest.id);
				return result;
			}
			return null;
		}

		private bool GotSavegame(QuestData _quest)
		{
			if (_quest == null)
				return false;
			return __savegames.ContainsKey(_quest.id);
		}

		/// <summary>
		/// Rebuilds the list from a Serialize result. Missing sections leave it empty, ids not
		/// found in QuestDatabase are dropped, and "s" entries become queued quests that Begin
		/// resumes with their stored state.
		/// </summary>
		public void Deserialize(JsonObject _data)
		{
			// Running orders are torn down first, and the timer handle is dropped to match the
			// StopAllCoroutines in BeforeDeserialize.
			Stop();
			timer = null;

			var warr = _data.Get("c", (JsonArray) null);
			complete.Clear();
			if (warr != null)
				foreach (var q in warr)
				{
					var val = QuestDatabase.Instance[q.Cast(-1)];
					if (val != null)
						complete.Add(val);
				}

			warr = _data.Get("o", (JsonArray) null);
			if (warr != null)
			{
				var ord = new List<QuestData>(warr.Count);
				for (var i = warr.Count - 1; i >= 0; i--)
				{
					var quest = QuestDatabase.Instance[warr[i].Cast(0)];
					if (quest == null)
					{
						Debug.LogError("Failed to load custom quest order! Quest with id " + warr[i].Cast(0) + " not found!");
						continue;
					}
					ord.Add(quest);
				}
				customOrder = ord.ToArray();
			}
			else
			{
				customOrder = null;
			}

			active.Clear();
			queued.Clear();
			__savegames.Clear();
			warr = _data.Get("s", (JsonArray) null);
			if (warr != null)
				foreach (JsonObject q in warr)
				{
					var id = q.Get("_i", -1);
					var quest = QuestDatabase.Instance[id];
					// A quest listed twice in "s" is queued once, and only its first saved state
					// is kept.
					if (quest == null || __savegames.ContainsKey(quest.id) || queued.Contains(quest)) continue;
					queued.Enqueue(quest);
					__savegames.Add(quest.id, q);
				}
		}
	}
}

/*
 * Drives a wandering map NPC that walks between randomly chosen Factory or Administration
 * buildings. It hands out one quest at a time from the first task generator in its filter
 * settings. StartMoving picks a target, subscribes OnStop to the unit and issues the move; when
 * the unit stops, OnStop raises the arrival events. Hello and Joy coroutines pause walking and
 * resume it afterwards, and only one of them is tracked in pauseRoutine. After a quest is
 * completed, a one-day deadline in nextTimer (saved as "nt") delays the next quest, and doTimer
 * checks it every second.
 */
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityBigfoot : EntityNPC
{
	public EntityBigfoot() { }

	/// <summary>
	/// Makes the NPC persistent and clickable, and hooks camera drag progress to CancelMoving. It
	/// then copies each filter entry, cast to TaskData, into generators; entries of another type
	/// become null slots. Without a FilterDatabaseLocalData filter, generators stays null.
	/// </summary>
	protected override void Init()
	{
		base.Init();

		IsTemporary = false;

		map.IsClickableSet(this, true, 5);

		GameCamera.instance.onDragCellProgress += CancelMoving;

		ComponentFilterSettings settings = GetSettings<ComponentFilterSettings>();

		FilterDatabaseLocalData filter = settings.GetValue<FilterDatabaseLocalData>();

		if (filter == null)
		{
			Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
			generators = null;
			return;
		}

		generators = new TaskData[filter.entries.Count];

		for (int i = 0; i < generators.Length; i++)
		{
			generators[i] = filter.entries[i] as TaskData;
		}
	}

	/// <summary>
	/// Camera drag handler: while some map object is being dragged, it re-runs StartMoving so a new
	/// target is picked. It returns true in both cases.
	/// </summary>
	bool CancelMoving()
	{
		if (Map.instance.CurrenltyDragged == null)
		{ return true; }

		StartMoving();
		return true;
	}

	/// <summary>
	/// Left empty so the base Start does not run; walking begins in OnViewEnable instead.
	/// </summary>
	public override void Start()
	{
	}

	protected override void OnViewEnable()
	{
		base.OnViewEnable();
		StartMoving();

		map.mapObject.gameObject.layer = LayersManager.clickerLayer;
	}

	/// <summary>
	/// Detaches OnStop so a hidden view no longer receives stop events from the unit.
	/// </summary>
	protected override void OnViewDisable()
	{
		base.OnViewDisable();
		DisapplyOnStop();
	}

	/// <summary>
	/// Raised by the unit when it stops, and ignored unless a walk was in progress. The idle hello
	/// plays only once the grot's last premade quest is complete. Clickability is reset before
	/// onGlobalArrived and onArrived fire.
	/// </summary>
	protected override void OnStop(Unit _unit)
	{
		if (!isMoving)
		{ return; }

		if (IsActive())
		{
			PlayHello((string)unit.appearance.IdleAnimationStates.GetRandom());
		}

		if (isMoving)
		{
			isMoving = false;
			map.IsClickableReset(this);
			onGlobalArrived.Execute(this);
			onArrived.Execute(this);
		}
	}

	private Coroutine pauseRoutine;
	StringHashed[] joyAnims = new StringHashed[]
	{
		"Joy1",
		"Joy2"
	};

	/// <summary>
	/// Coroutines need an active host, so nothing plays while the view is inactive. Any running
	/// pause coroutine is stopped and replaced.
	/// </summary>
	public virtual void PlayHello(string _animName = "Hello")
	{
		if (ViewObject != null && ViewObject.gameObject.activeInHierarchy)
		{
			if (pauseRoutine != null)
			{ ViewObject.StopCoroutine(pauseRoutine); }

			pauseRoutine = ViewObject.StartCoroutine(Hello(_animName));
		}
	}


	/// <summary>
	/// This runs synchronously up to its first yield, before PlayHello stores it in pauseRoutine,
	/// so the MoveStop here does not stop this coroutine. After the animation ends, walking resumes
	/// unless the unit is paused.
	/// </summary>
	protected virtual System.Collections.IEnumerator Hello(string _animName)
	{
		if (unit == null)
		{ yield break; }

		MoveStop();

		unit.appearance.TriggerState(_animName);

		yield return unit.appearance.WaitForAnim();

		pauseRoutine = null;
		if (!unit.IsPaused)
		{ MoveStart(); }
	}

	/// <summary>
	/// Used only to decide whether the hello animation plays on arrival.
	/// </summary>
	bool IsActive()
	{
		EntityGrot grot = Player.Entities.GetEntity<EntityGrot>();

		return grot != null && Player.Tasks.QuestIsComplete(grot.Generator.PremadeQuests.Last());
	}

	/// <summary>
	/// Clock time after which a new quest may be taken. Zero or less means no deadline is pending;
	/// TakeQuest sets it to -1, and it is -1 when nothing was saved.
	/// </summary>
	long nextTimer;
	const long waitTime = Clocks.day;

	/// <summary>
	/// Clears the NPC's bubbles and starts the day-long wait before the next quest.
	/// </summary>
	protected override void CompleteQuest()
	{
		base.CompleteQuest();
		Bubbles.HideAll(BubbleNode);
		StartTimer();
	}

	/// <summary>
	/// Cancels any current quest first. It then generates a quest from MainGenerator, or registers
	/// the supplied one with the tasks. The reminder is raised only when a quest results.
	/// </summary>
	public void GiveQuest(QuestInfo _quest = null)
	{
		if (Quest != null)
		{
			Controller.Player.Tasks.QuestCancel(Quest);
			Quest = null;
		}

		if (_quest == null)
		{ Quest = MakeQuest(); }
		else
		{
			Player.Tasks.AddQuest(_quest);
			Quest = _quest;
		}

		if (Quest == null)
		{ return; }

		onQuestRemind.Execute(this, Quest, false);
	}

	/// <summary>
	/// Stops every coroutine on the view, then plays the joy animation.
	/// </summary>
	protected override void TakeReward()
	{
		base.TakeReward();
		if (ViewObject != null)
		{
			ViewObject.StopAllCoroutines();
		}
		PlayJoy();
	}

	public void PlayJoy()
	{
		if (ViewObject != null)
		{
			if (pauseRoutine != null)
			{ ViewObject.StopCoroutine(pauseRoutine); }

			pauseRoutine = ViewObject.StartCoroutine(Joy());
		}
	}

	/// <summary>
	/// Plays Joy1 or Joy2 at random for a fixed five seconds instead of waiting for the animation,
	/// then resumes walking.
	/// </summary>
	System.Collections.IEnumerator Joy()
	{
		MoveStop();
		if (unit != null)
		{
			unit.appearance.TriggerState(joyAnims.GetRandom().Hash);
		}
		yield return new WaitForSeconds(5);
		MoveStart();
	}

	/// <summary>
	/// OnStop is detached before unit.Stop() and isMoving is cleared, so a stop made here is not
	/// treated as an arrival.
	/// </summary>
	public void MoveStop()
	{
		if (pauseRoutine != null && ViewObject != null)
		{
			ViewObject.StopCoroutine(pauseRoutine);
			pauseRoutine = null;
		}

		isMoving = false;
		if (unit == null)
		{ return; }

		DisapplyOnStop();
		unit.Stop();
	}

	public virtual void TutorialMoveBegin()
	{
		MoveStop();
	}

	/// <summary>
	/// Walking resumes only when the entity is not IDLE.
	/// </summary>
	public virtual void TutorialMoveEnd()
	{
		if (CurrentEntityState != EntityState.IDLE)
		{
			MoveStart();
		}
	}

	protected void DisapplyOnStop()
	{
		if (!onStopApplied || unit == null)
		{ return; }

		unit.OnStop -= OnStop;
		onStopApplied = false;
	}

	/// <summary>
	/// Guards against subscribing OnStop twice.
	/// </summary>
	bool onStopApplied;
	protected void ApplyOnStop()
	{
		if (onStopApplied || unit == null)
		{ return; }

		unit.OnStop += OnStop;
		onStopApplied = true;
	}

	Coroutine timer;

	/// <summary>
	/// A new deadline is set only when none is pending, so a loaded one is kept. For example, -1
	/// becomes now + one day, while a saved future time stays unchanged. At most one polling
	/// coroutine runs, owned by the Player.
	/// </summary>
	void StartTimer()
	{
		if (nextTimer <= 0)
		{ nextTimer = Clocks.time + waitTime; }

		if (timer == null)
		{ timer = Player.StartCoroutineSafe(doTimer()); }
	}

	/// <summary>
	/// Waits one frame, then checks the deadline every second. Once it has passed, timer is cleared
	/// and TakeQuest is called once. A refused TakeQuest is not retried here; OnAfterStateChanged
	/// or Deserialize start it again.
	/// </summary>
	System.Collections.IEnumerator doTimer()
	{
		WaitForSeconds wait = new WaitForSeconds(1);
		yield return null;

		while (true)
		{
			if (nextTimer <= Clocks.time)
			{ timer = null; TakeQuest(); yield break; }

			yield return wait;
		}
	}

	/// <summary>
	/// Requires the deadline to have passed (-1 always passes), no current quest, and the active
	/// player being the current one.
	/// </summary>
	protected bool CanTakeQuest()
	{
		if (nextTimer > Clocks.time)
		{ return false; }

		if (Quest != null || !Mimenia.SDK.Player.Active.IsCurrent())
		{ return false; }

		return true;
	}

	/// <summary>
	/// On success, the deadline is reset to -1 and the polling coroutine held in timer is stopped.
	/// </summary>
	protected void TakeQuest()
	{
		if (!CanTakeQuest())
		{ return; }

		Quest = MakeQuest();
		if (Quest == null)
		{ return; }

		onQuestRemind.Execute(this, Quest, false);

		Debug.Log("hereee");
		Player.StopCoroutine(doTimer());
		nextTimer = -1;
		Player.StopCoroutine(ref timer);
	}

	protected QuestInfo MakeQuest()
	{
		return Player.Tasks.AddQuest(MainGenerator);
	}

	/// <summary>
	/// IDLE stops walking and cancels the quest. Any other state restarts walking and takes a quest
	/// if the deadline has passed.
	/// </summary>
	protected override void OnAfterStateChanged(EntityState _newState)
	{
		if (ViewObject == null || IsInitializing)
		{ return; }

		if (_newState == EntityState.IDLE)
		{
			DisapplyOnStop();
			MoveStop();

			CancelQuest();
			return;
		}

		StartMoving();

		if (nextTimer < Clocks.time)
		{
			TakeQuest();
		}
	}

	static readonly EntityCategory[] possibleCategories = new EntityCategory[]
	{
		EntityCategory.Factory,
		EntityCategory.Administration,
	};

	protected virtual bool TargetMatch(EntityBase _entityBase)
	{
		if (!possibleCategories.Contains(_entityBase.EntityDataActual.Category))
		{ return false; }

		return true;
	}

	protected override void StartMoving()
	{
		StartMoving(null);
	}

	/// <summary>
	/// When no quest is held, it walks to the building entrance, via the pre-entrance point if one
	/// is specified. With a quest, it stops at the pre-entrance point or at a random point beside
	/// the footprint. If the move is refused it plays an idle hello, and with no target it wanders
	/// within a 2×2 area around itself.
	/// </summary>
	protected virtual void StartMoving(EntityBase _target)
	{
		if (unit == null || CurrentEntityState == EntityState.IDLE)
		{ return; }

		if (Quest != null && nextTimer < Clocks.time)
		{
			// A held quest is re-announced each time walking restarts after the deadline.
			onQuestRemind(this, Quest, false);
		}

		if (_target == null)
		{
			Target = Player.Entities.GetEntities(TargetMatch).GetRandom();
		}
		else
		{ Target = _target; }

		ApplyOnStop();
		if (Target != null)
		{
			isMoving = false;

			if (ViewObject != null)
			{ ViewObject.StopCoroutine(ref pauseRoutine); }

			ComponentMapObjectData data = Target.GetData<ComponentMapObjectData>();
			ComponentMapObjectSettings entranceSettings = data.Settings;

			if (Quest == null)
			{
				if (entranceSettings != null && entranceSettings.SpecifyEntrance)
				{ isMoving = unit.Move(Target.ViewObjectPosition + entranceSettings.PreEntrancePosition, Target.ViewObjectPosition + entranceSettings.EntrancePosition); }
				else
				{
					isMoving = unit.Move(Target.ViewObjectPosition);
				}
			}
			else if (entranceSettings != null && entranceSettings.SpecifyEntrance)
			{ isMoving = unit.Move(Target.ViewObjectPosition + entranceSettings.PreEntrancePosition); }
			else if (entranceSettings != null)
			{
				// Picks a point on a rectangle half a cell outside the footprint. For example,
				// with MapSize x=3, z=2, x lies in [-2, 2] and z is ±1.5, or z lies in [-1.5, 1.5]
				// and x is ±2.
				Vector3 position;
				if (UnityEngine.Random.value >= 0.5f)
				{ position = new Vector3(UnityEngine.Random.Range(-0.5f, 0.5f) * (data.MapSize.x + 1), 0, (UnityEngine.Random.value >= 0.5f ? -0.5f : 0.5f) * (data.MapSize.z + 1)); }
				else
				{ position = new Vector3((UnityEngine.Random.value >= 0.5f ? -0.5f : 0.5f) * (data.MapSize.x + 1), 0, UnityEngine.Random.Range(-0.5f, 0.5f) * (data.MapSize.z + 1)); }

				isMoving = unit.Move(Target.ViewObjectPosition + position);
			}
			else
			{
				isMoving = unit.Move(Target.ViewObjectPosition);
			}

			if (!isMoving)
			{
				PlayHello((string)unit.appearance.IdleAnimationStates.GetRandom());
			}
		}
		else
		{
			unit.MoveAround(ViewObjectPosition, Vector2.one * 2);
		}
	}

	/// <summary>
	/// Attaches OnStop as soon as a view object exists.
	/// </summary>
	protected override GameObject ViewObjectInstantiate(EntityData _entity)
	{
		GameObject instance = base.ViewObjectInstantiate(_entity);

		ApplyOnStop();
		return instance;
	}

	/// <summary>
	/// Unhooks the camera event and stops the quest timer before the base teardown.
	/// </summary>
	public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
	{
		GameCamera.instance.onDragCellProgress -= CancelMoving;
		Player.StopCoroutine(ref timer);
		base.Destroy(_isClearing, _removeViewObject);
	}

	#region SERIALIZATION

	public override JsonObject Serialize()
	{
		JsonObject json = base.Serialize();
		json["nt"] = nextTimer;
		return json;
	}

	/// <summary>
	/// A missing "nt" yields -1. Without a quest, StartTimer then sets a fresh one-day deadline, or
	/// keeps a saved future one.
	/// </summary>
	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);

		nextTimer = JSONHelper.Get(_data, "nt", -1L);

		if (Quest == null)
		{
			StartTimer();
		}
	}

	#endregion

	private TaskData[] generators;

	public TaskData[] Generators
	{
		get
		{
			return generators;
		}
	}

	/// <summary>
	/// Always the first filter entry.
	/// </summary>
	public virtual TaskData MainGenerator
	{
		get
		{
			return generators.First();
		}
	}

	protected EntityBase target;

	/// <summary>
	/// targetPrevious changes only when a different value is assigned.
	/// </summary>
	public EntityBase Target
	{
		get
		{
			return target;
		}

		set
		{
			if (value == target)
			{ return; }

			targetPrevious = target;
			target = value;
		}
	}

	protected EntityBase targetPrevious;
}

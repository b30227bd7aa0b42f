/*
 * Runs a tourist NPC that claims a free ITouristTarget, takes a quest from it, walks there, and
 * after completing or rejecting the quest waits before taking another. After QuestsMax quests it
 * walks to the exit, vanishes, and waits a longer time before coming back. Static lists hold every
 * known target and the unclaimed ones, and TargetConnections maps each claimed target to its
 * tourist; create and destroy events keep these up to date, and they are cleared before a player
 * load. The wait is a timestamp, nextTimer, polled by a coroutine on the Controller. The claimed
 * target, the task item, the deadline and the quest count are saved, so after loading the tourist
 * reclaims its target and takes it from any other tourist that held it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;
using UnityEngine;

public class EntityTourist : EntityNPC
{
    /// <summary>
    /// Unclaimed targets. SendTo and OnLoaded take targets out; FreeCurrentTarget and a replaced
    /// target in SendTo put them back.
    /// </summary>
    private static List<ITouristTarget> freeTargets = new List<ITouristTarget>();
    /// <summary>
    /// Every known target, claimed or not. It is used only to pick a random spot to wander near
    /// when the tourist has no target.
    /// </summary>
    private static List<ITouristTarget> allTargets = new List<ITouristTarget>();
    /// <summary>
    /// Maps each claimed target to its tourist. CanGetTask and GetTourist read it, which keeps one
    /// tourist per target.
    /// </summary>
    private static Dictionary<ITouristTarget, EntityTourist> TargetConnections = new Dictionary<ITouristTarget, EntityTourist>();
    private ITouristTarget currentTarget;
    private Coroutine timer;
    /// <summary>
    /// Clocks.time at which the next quest may be taken. 0 means unset, so StartTimer computes a
    /// fresh deadline.
    /// </summary>
    private long nextTimer;
    /// <summary>
    /// Pending delayed re-move scheduled by OnStop. It is stopped when a new move or a quest
    /// completion makes it stale.
    /// </summary>
    private Coroutine onStopResume;
    /// <summary>
    /// Running WalkAround or celebration coroutine. While it is not null, TakeQuest refuses and
    /// doTimer keeps waiting.
    /// </summary>
    private Coroutine animRoutine;
    private SpriteSetter setter;

    /// <summary>
    /// Runs once when the type is first used. It seeds both lists from the current player's
    /// entities; later targets arrive through OnCreated.
    /// </summary>
    static EntityTourist()
    {
        freeTargets.AddRange(Player.Current.Entities.GetEntities<ITouristTarget>());
        allTargets.AddRange(freeTargets);
        Player.OnBeforeLoad += (p, b) => { freeTargets.Clear(); allTargets.Clear(); TargetConnections.Clear(); };
        EntityBase.OnEntityCreate += OnCreated;
        EntityBase.OnEntityDestroy += OnDestroyed;
    }

    public int WaitTime
    {
        get
        {
            // Example: with QuestsMax 3, after the third quest QuestsComplete is 3, so the longer
            // return time applies; before that, the time between tasks applies.
            return QuestsComplete >= QuestsMax ? TouristSpawner.Instance.TimeBeforeReturn : TouristSpawner.Instance.TimeBetweenTasks;
        }
    }

    public int QuestsMax { get { return TouristSpawner.Instance.MaxTaskAsked; } }
    public int QuestsComplete { get; private set; }

    public static EntityTourist GetTourist(ITouristTarget _target)
    {
        return TargetConnections.GetOrDefault(_target);
    }

    protected override void Init()
    {
        // Setup base Entity data
        base.Init();

        // Setup this Entity save data
        IsTemporary = false;

        // Subscribe to Player loading event
        Player.OnLoaded += OnLoaded;
    }

    private static void OnCreated(EntityBase _entityBase)
    {
        ITouristTarget target = _entityBase as ITouristTarget;
        if (!ReferenceEquals(target, null))
        {
            freeTargets.Add(target);
            allTargets.Add(target);
        }
    }

    private static void OnDestroyed(EntityBase _entityBase, bool _b)
    {
        // When the flag is set, the destroyed entity is left in all lists.
        if (_b) return;

        ITouristTarget target = _entityBase as ITouristTarget;

        if (!ReferenceEquals(target, null))
        {
            EntityTourist holder = TargetConnections.GetOrDefault(target);
            // The holder is unhooked only if it still points at this target.
            if (holder != null && ReferenceEquals(holder.currentTarget, target))
            {
                target.OnTaskChanged -= holder.OnTaskChanged;
                holder.currentTarget = null;
            }
            TargetConnections.Remove(target);
            freeTargets.Remove(target);
            allTargets.Remove(target);
        }
    }

    private void FreeCurrentTarget()
    {
        // Nothing is released while loading; OnLoaded rebuilds claims afterwards.
        if (!Player.Loaded)
            return;

        if (currentTarget != null)
        {
            currentTarget.OnTaskChanged -= OnTaskChanged;
            TargetConnections.Remove(currentTarget);
            freeTargets.Add(currentTarget);
            currentTarget = null;
        }
    }

    public void SendTo(ITouristTarget _target, bool _sendTo = true)
    {
        ITouristTarget autonomousTarget = currentTarget;
        if (autonomousTarget != null)
            autonomousTarget.OnTaskChanged -= OnTaskChanged;
        currentTarget = _target;
        // The previous target is released before the new one is checked. Re-sending the same
        // target therefore passes the claim check, because its entry was just removed.
        if (autonomousTarget != null)
        {
            freeTargets.Add(autonomousTarget);
            TargetConnections.Remove(autonomousTarget);
        }

        // A null target, or one already claimed by another tourist, leaves this tourist without a
        // target and starts the wait timer instead.
        if (currentTarget == null || TargetConnections.ContainsKey(_target))
        {
            currentTarget = null;
            StartTimer();
            return;
        }

        TargetConnections.Replace(currentTarget, this);
        currentTarget.OnTaskChanged += OnTaskChanged;
        freeTargets.Remove(currentTarget);

        // Any quest still held is cancelled before a new one is taken from the target.
        if (Quest != null)
            Player.Tasks.QuestCancel(Quest);
        Quest = currentTarget.GetTask();
        if (Quest != null)
        {
            Player.Tasks.AddQuest(Quest);
            if (Quest.tasks.Count > 0)
                SetFeedingImage(Quest.tasks.First().Data.icon);
        }

        // ViewObjectInstantiate passes false because no view exists yet; OnViewEnable starts the
        // walk later.
        if (_sendTo)
            TrySendToQuest();
    }

    private void TakeQuest(bool _sendTo = true)
    {
        // Nothing happens while a quest is held, before the deadline, during an animation, or once
        // the limit is reached. Only free targets whose CanGetTask is true are candidates.
        if (Quest != null || Clocks.time < nextTimer || animRoutine != null || QuestsComplete >= QuestsMax) return;
        SendTo(freeTargets.FindAll(t => t.CanGetTask()).GetRandom(), _sendTo);
    }

    private void OnTaskChanged()
    {
        // When the target's task changes, the quest is replaced by a new one from the same target.
        // The first task's item is passed as the preferred item, and a quest reminder is fired.
        if (currentTarget == null)
            return;
        ItemData itemReferencedData = null;
        if (Quest != null && Quest.tasks.Count > 0)
            itemReferencedData = Quest.tasks.First().Data;
        if (Quest != null)
            Player.Tasks.QuestCancel(Quest);

        Quest = currentTarget.GetTask(itemReferencedData);
        Player.Tasks.AddQuest(Quest);
        onQuestRemind.Execute(this, Quest, true);
    }

    private void StartTimer()
    {
        // An existing deadline is kept. Example: with WaitTime 60 at Clocks.time 1000, an unset
        // nextTimer becomes 1060.
        if (nextTimer <= 0)
            nextTimer = Clocks.time + WaitTime;

        // At most one timer coroutine runs, and none is started while the Controller is inactive.
        if (timer == null && Controller.isActiveAndEnabled)
            timer = Controller.StartCoroutine(doTimer());
    }

    private IEnumerator doTimer()
    {
        // After a 1-second delay, polls every 3 seconds until the deadline has passed and no
        // animation runs.
        yield return new WaitForSeconds(1);
        
        while (Clocks.time < nextTimer || animRoutine != null)
            yield return new WaitForSeconds(3);

        nextTimer = 0;
        timer = null;
        // A tourist that had reached the limit starts a fresh round, and a missing view is placed
        // at the spawner's enter point before it is created.
        if (QuestsComplete >= QuestsMax)
            QuestsComplete = 0;
        if (ViewObject == null)
            ViewObjectPosition = TouristSpawner.Instance.EnterPoint;
        ViewObjectCreate();
        TakeQuest();
    }

    public override bool TrySendToQuest(bool _instant = false)
    {
        // Returns false with no target or no quest; OnViewEnable then makes the tourist idle and
        // wander.
        if (currentTarget == null || Quest == null)
            return false;

        CurrentEntityState = EntityState.NONE;
        // Cancels any pending re-move so two moves never overlap.
        if (onStopResume != null)
        {
            unit.StopCoroutine(onStopResume);
            onStopResume = null;
        }
        if (!_instant)
        {
            isMoving = unit.Move(currentTarget.GetTargetPosition());
            // When Move reports that no path starts, OnStop runs at once so the state handling
            // still happens.
            if (!isMoving)
                OnStop(unit);
        }
        else
        {
            // The instant path places the view on the target and raises both arrival events
            // directly.
            ViewObjectPosition = currentTarget.GetTargetPosition();
            unit.Move(currentTarget.GetTargetPosition());
            isMoving = false;
            OnStop(unit);
            onGlobalArrived.Execute(this);
            onArrived.Execute(this);
        }
        return true;
    }

    protected override void OnStop(Unit _unit)
    {
        base.OnStop(unit);
        // MOVE means walking to the exit after the last quest: the return timer starts and the
        // tourist vanishes with a puff. ATTACK means Leave was called: the entity is destroyed.
        // Any other state schedules a re-move after 8 to 15 seconds.
        switch (CurrentEntityState)
        {
            case EntityState.MOVE:
                StartTimer();
                ClickerObjectBase.PlayPuff(ViewObjectPosition, "Puff");
                ViewObjectDestroy();
                break;
            case EntityState.ATTACK:
                Destroy();
                break;
            default:
                // A paused unit schedules nothing.
                if (unit.IsPaused)
                    return;
                if (onStopResume == null)
                {
                    onStopResume = unit.CallTimeout(() =>
                    {
                        // Cleared first, so the OnStop called inside the callback can schedule the
                        // next try.
                        onStopResume = null;
                        if (currentTarget != null)
                        {
                            if (!unit.Move(currentTarget.GetTargetPosition()))
                            {
                                isMoving = false;
                                OnStop(unit);
                            }
                        }
                        else
                        {
                            // Without a target, the tourist wanders near a random known target.
                            ITouristTarget randomTarget = allTargets.GetRandom();
                            if (randomTarget == null || !unit.Move(randomTarget.GetTargetNearPosition()))
                            {
                                isMoving = false;
                                OnStop(unit);
                            }
                        }
                    }, UnityEngine.Random.Range(8f, 15f));
                }
                break;
        }
    }

    public void Leave()
    {
        // With no view, the tourist is destroyed at once. Otherwise it is marked temporary and set
        // to ATTACK, so that OnStop destroys it when it reaches the exit.
        CancelQuest();
        if (ViewObject == null)
        {
            Destroy();
            return;
        }
        if (animRoutine != null)
            ViewObject.StopCoroutine(animRoutine);
        animRoutine = null;
        IsTemporary = true;
        CurrentEntityState = EntityState.ATTACK;
        unit.Move(TouristSpawner.Instance.ExitPoint);
    }

    protected override void CompleteQuest()
    {
        base.CompleteQuest();
        // Releases the target, drops any pending re-move and starts the wait for the next quest.
        FreeCurrentTarget();
        if (onStopResume != null)
        {
            unit.StopCoroutine(onStopResume);
            onStopResume = null;
        }
        StartTimer();
    }

    public override bool TryCompleteQuest()
    {
        // Captured before the base call so the completion routine runs on the target that issued
        // this quest.
        ITouristTarget targetWeDeal = currentTarget;
        if (!base.TryCompleteQuest())
            return false;
        QuestsComplete++;
        // Example: WaitTime 60 at time 500 gives 560. StartTimer later keeps this deadline because
        // it is already positive.
        nextTimer = Clocks.time + WaitTime;
        CurrentEntityState = EntityState.IDLE;
        if (unit != null)
        {
            unit.Stop();
            if (targetWeDeal != null)
            {
                unit.appearance.TurnToward(((EntityBase)targetWeDeal).ViewObjectWorldPosition);
                // The target's celebration runs inside WalkAround, which then decides between
                // exiting and idling.
                animRoutine = ViewObject.StartCoroutineSafe(WalkAround(targetWeDeal.TaskComplete(this)));
            }
        }
        else if (targetWeDeal != null)
            targetWeDeal.TaskComplete(this);
        return true;
    }

    public override bool TryRejectQuest()
    {
        if (!base.TryRejectQuest())
            return false;
        // A rejection counts toward the limit just as a completion does.
        QuestsComplete++;
        nextTimer = Clocks.time + WaitTime;

        if (unit != null)
        {
            unit.Stop();
            animRoutine = ViewObject.StartCoroutineSafe(WalkAround());
        }

        return true;
    }

    public override bool CancelQuest()
    {
        if (!base.CancelQuest())
            return false;

        if (unit != null)
        {
            unit.Stop();
            animRoutine = ViewObject.StartCoroutineSafe(WalkAround());
        }

        return true;
    }

    private IEnumerator WalkAround(IEnumerator _previousActions = null)
    {
        // Waits for the passed routine and one more frame. It then cancels any leftover quest and
        // clears animRoutine, so TakeQuest and doTimer can proceed.
        if (_previousActions != null)
            yield return ViewObject.StartCoroutineSafe(_previousActions);
        yield return null;
        CancelQuest();
        animRoutine = null;

        // At the limit the tourist heads for the exit in MOVE state; otherwise it idles and OnStop
        // schedules wandering.
        if (QuestsComplete >= QuestsMax)
        {
            CurrentEntityState = EntityState.MOVE;
            unit.Move(TouristSpawner.Instance.ExitPoint);
        }
        else
        {
            CurrentEntityState = EntityState.IDLE;
            OnStop(unit);
        }
    }

    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true)
    {
        Player.OnLoaded -= OnLoaded;
        FreeCurrentTarget();
        base.Destroy(_isClearing, _removeViewObject);
        // The timer coroutine is stopped after the base destroy, so a pending return never
        // recreates the view.
        if (timer != null)
            Controller.StopCoroutine(timer);
    }

    public void SetFeedingImage(Sprite _sprite)
    {
        if (setter != null)
            setter.Set(_sprite);
    }

    protected override void OnViewEnable()
    {
        // The setter is fetched each time the view appears so the current task's icon can be
        // shown.
        setter = ViewObject.GetComponent<SpriteSetter>();
        if (setter != null && Quest != null && Quest.tasks.Count > 0)
            SetFeedingImage(Quest.tasks.First().Data.icon);
        base.OnViewEnable();
        unit.MoveAroundWithNavigator = true;
        // Without a quest to walk to, the tourist idles and wanders.
        if (!TrySendToQuest())
        {
            CurrentEntityState = EntityState.IDLE;
            animRoutine = unit.StartCoroutine(WalkAround());
        }
        else
            CurrentEntityState = EntityState.NONE;

        // Subscribed here and removed in OnViewDisable, so only tourists with a view react to
        // drags.
        Map.BeforeDragEnd += MapOnBeforeDragEnd;
    }

    private void MapOnBeforeDragEnd(ref bool _showConfirm)
    {
        // When the dragged map object is this tourist's target, the tourist walks to the target's
        // new position.
        if (currentTarget == null)
            return;
        if (Map.instance.CurrenltyDragged != null && ReferenceEquals(Map.instance.CurrenltyDragged.View.Entity, currentTarget))
            unit.Move(currentTarget.GetTargetPosition());
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // Claims a quest without walking. When there is none and the limit is reached, no view is
        // built and the return timer starts.
        TakeQuest(false);
        if (Quest == null && QuestsComplete >= QuestsMax)
        {
            StartTimer();
            return null;
        }
        return base.ViewObjectInstantiate(_entity);
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        // Losing the view releases the target and quest and stops any animation.
        FreeCurrentTarget();
        CancelQuest();
        if (animRoutine != null)
            ViewObject.StopCoroutine(animRoutine);
        animRoutine = null;

        Map.BeforeDragEnd -= MapOnBeforeDragEnd;
    }

    public override void Deserialize(JsonObject _data)
    {
        base.Deserialize(_data);
        // The quest is not restored here; OnLoaded rebuilds it from the saved target and item.
        Quest = null;
        QuestsComplete = _data.Get("r", QuestsComplete);
        nextTimer = _data.Get("nxt", 0L);

        // An expired deadline resets both values. Example: a saved deadline of 900 loaded at time
        // 1000 gives nextTimer 0 and QuestsComplete 0.
        if (nextTimer <= Clocks.time)
        {
            nextTimer = 0;
            QuestsComplete = 0;
        }
    }

    private void OnLoaded(Player _player, bool _b)
    {
        // The handler is subscribed to every player's load, so loads of other players are ignored.
        if (_player != Player)
            return;
        if (JSONData != null && JSONData.ContainsKey("trg"))
        {
            FreeCurrentTarget();
            currentTarget = Player.Entities.GetEntityByID(JSONHelper.Get<ushort>(JSONData, "trg", default(ushort))) as ITouristTarget;
        }
        if (currentTarget != null)
        {
            // A tourist that already holds this target is stripped of its quest, target and
            // pending re-move, then asked to take another quest at the end.
            EntityTourist anotherTourist = TargetConnections.GetOrDefault(currentTarget);
            if (anotherTourist == this)
                anotherTourist = null;
            if (anotherTourist != null)
            {
                anotherTourist.MoveStop();
                Player.Tasks.QuestCancel(anotherTourist.Quest);
                anotherTourist.Quest = null;
                anotherTourist.isMoving = false;
                anotherTourist.FreeCurrentTarget();
                if (anotherTourist.onStopResume != null)
                {
                    anotherTourist.unit.StopCoroutine(anotherTourist.onStopResume);
                    anotherTourist.onStopResume = null;
                }
            }
            ItemData itemReferencedData = ItemDatabase.instance[JSONHelper.Get<int>(JSONData, "itm", -1)];
            if (Quest != null)
                Player.Tasks.QuestCancel(Quest);
            Quest = currentTarget.GetTask(itemReferencedData);
            // If the target gives no task, the tourist keeps no target.
            if (Quest == null)
            {
                currentTarget = null;
                return;
            }
            Player.Tasks.AddQuest(Quest);
            freeTargets.Remove(currentTarget);
            TargetConnections.Replace(currentTarget, this);
            // Removing before adding keeps exactly one subscription, even if one already existed.
            currentTarget.OnTaskChanged -= OnTaskChanged;
            currentTarget.OnTaskChanged += OnTaskChanged;
            if (anotherTourist != null)
                anotherTourist.TakeQuest();
        }
    }

    public override JsonObject Serialize()
    {
        // The quest is hidden from the base serializer; it is described by the itm and trg keys
        // instead and rebuilt in OnLoaded.
        QuestInfo quest = Quest;
        Quest = null;
        JsonObject data = base.Serialize();
        Quest = quest;
        if (Quest != null && Quest.tasks.Count > 0)
            data["itm"] = Quest.tasks.First().Data.id;
        // The deadline is saved only if it has not yet passed, and the count only if it is
        // positive.
        if (nextTimer >= Clocks.time)
            data["nxt"] = nextTimer;
        if (QuestsComplete > 0)
            data["r"] = QuestsComplete;

        EntityBase entityBase = currentTarget as EntityBase;
        if (entityBase != null) data["trg"] = entityBase.ID;
        return data;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        // While there is no view or the entity is initializing, state changes pass through
        // untouched.
        if (ViewObject == null || IsInitializing)
            return _newState;
        switch (_newState)
        {
            case EntityState.IDLE:
                unit.Stop();
                CancelQuest();
                break;
            case EntityState.MOVE:
                break;
            // Leaving IDLE for another state, such as the NONE that TaskComplete sets, clears the
            // deadline and takes a quest at once, unless the limit is reached.
            default:
                if (CurrentEntityState == EntityState.IDLE)
                {
                    if (QuestsComplete >= QuestsMax)
                        return _newState;
                    nextTimer = 0;
                    if (Player.Loaded)
                        TakeQuest();
                }
                break;
        }

        return _newState;
    }

    protected override void StartMoving()
    {
        // Before the base movement starts, the tourist is sent to its quest target.
        TrySendToQuest();
        base.StartMoving();
    }
}

/*
 * Drives a walking townsperson that wanders between buildings and may carry a quest for the
 * player. Every instance shares three pieces of static state: a pool of unclaimed destination
 * buildings kept in step with entity creation and destruction, a list of citizens currently
 * holding quests (at most six), and one timer coroutine that hands out a new quest after each
 * completion. Movement picks a target from the pool. A questless citizen walks into the building,
 * where its view is destroyed and recreated after a delay, while a citizen with a quest stops
 * outside and then picks another target. Entering the IDLE state stops movement and cancels the
 * quest.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK.Entities;
using Mimenia.SDK;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Tools;

[RequireComponent(typeof(ComponentMapObject), typeof(ComponentFilter))]
public class EntityCitizen : EntityNPC, TutorialActionMoveReactor {
    #region Props
    protected EntityBase target;
    /// <summary>
    /// Set by the Target setter to the value being replaced; StartMoving returns it to the free
    /// pool before choosing anew.
    /// </summary>
    protected EntityBase targetPrevious;
    public EntityBase Target {
        get { return target; }
        set {
            // Assigning the same entity is ignored, so targetPrevious is not overwritten with the
            // current target.
            if(value == target) return;
            targetPrevious = target;
            target = value;
        }
    }
    /// <summary>
    /// Buildings that pass TargetMatch and are not claimed by any citizen. Entries leave the pool
    /// when picked and return when a citizen lets go of its target.
    /// </summary>
    protected static List<EntityBase> freeTargets = new List<EntityBase>();

    private const byte MaxCustomers = 6;
    /// <summary>
    /// Evaluates the player's quest-wait expression with argument L bound to the player level and
    /// truncates it to int; the result is added to Clocks.time to schedule quests.
    /// </summary>
    protected static int QuestWaitTime {
        get { return (int)Player.Current.Tasks.QuestWaitTime.Evaluate(new Expression.Arg("L", Player.Current.level));}
    }
    private TaskData[] generators;
    /// <summary>
    /// Clocks.time at which the timer coroutine hands out the next quest; zero means nothing is
    /// scheduled.
    /// </summary>
    private static long nextTimer;
    private static List<EntityCitizen> CurrentCustomers = new List<EntityCitizen>();
    private static Coroutine timer;        
    #endregion

    #region MonoBehaviour
    /// <summary>
    /// Before a save loads, the load hooks reset the shared pool and timer. Afterwards every
    /// citizen of the current player gets a chance at a quest in shuffled order, so the six slots
    /// do not always go to the same citizens. The creation and destruction hooks keep freeTargets
    /// current.
    /// </summary>
    static EntityCitizen() {
        Player.OnBeforeLoad += (p, b) => {
            nextTimer = 0;
            // The timer runs on the player object, so it is stopped there before the reference is
            // dropped.
            if(timer != null) Player.Current.StopCoroutine(timer);
            timer = null;
            freeTargets.Clear();
        };
        Player.OnAfterLoaded += (p, b) => {
            if(!p.IsCurrent())return;
            var lstCustomers = p.Entities.GetEntities<EntityCitizen>();
            foreach(var i in lstCustomers.Shuffle()) i.TakeQuest();
        };
        EntityBase.OnEntityCreate += OnCreated;
        EntityBase.OnEntityDestroy += OnDestroyed;
    }

    private static readonly EntityCategory[] possibleCategories = new EntityCategory[] {
        EntityCategory.None, EntityCategory.Factory, EntityCategory.House, EntityCategory.Administration
    };

    protected override void Init() {
        base.Init();
        IsTemporary = true;
        map.IsClickableSet(this, true, 5);
        GameCamera.instance.onDragCellProgress += CancelMoving;
        ComponentFilterSettings cfsettings = GetSettings<ComponentFilterSettings>();
        FilterDatabaseLocalData filter = cfsettings.GetValue<FilterDatabaseLocalData>();
        // Without FilterDatabaseLocalData the citizen keeps no generators.
        if(filter == null) {
            Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
            generators = null;
        } else {
            generators = new TaskData[filter.entries.Count];
            // Entries are cast with as, so an entry that is not TaskData leaves a null slot.
            for(int i = 0; i != generators.Length; ++i)
                generators[i] = filter.entries[i] as TaskData;
        }
    }

    /// <summary>
    /// Runs while a cell is dragged; if the dragged entity is this citizen's target, a new target
    /// is picked. Always returns true.
    /// </summary>
    private bool CancelMoving() {
        if(Map.instance.CurrenltyDragged == null) return true;
        if(Target == Map.instance.CurrenltyDragged.data.Entity) StartMoving();
        return true;
    }

    Coroutine moveOutTimer;
    Coroutine pauseRoutine;
    public override void Start() {
        base.Start();
        TakeQuest();
    }

    public TaskData[] Generators { get { return generators; } }
    public virtual TaskData MainGenerator { get { return generators.First(null); } }
    #endregion

    #region Quest
    /// <summary>
    /// A citizen qualifies only when it is not IDLE, has no quest, is not already listed, fewer
    /// than MaxCustomers (6) citizens hold quests, and the player is current.
    /// </summary>
    protected virtual bool CanTakeQuest() {
        if(CurrentEntityState == EntityState.IDLE)
            return false;
        if(Quest != null || CurrentCustomers.Count >= MaxCustomers
            || CurrentCustomers.Contains(this) || !Player.IsCurrent())
            return false;
        return true;
    }

    protected virtual void TakeQuest() {
        if(!CanTakeQuest()) return;
        Quest = MakeQuest();
        if(Quest == null) return;
        // The citizen is registered only after a quest was actually created, so a failed AddQuest
        // does not use a slot.
        CurrentCustomers.Add(this);
		onQuestRemind.Execute(this, Quest, true);
    }

    protected virtual QuestInfo MakeQuest() {
        return Player.Current.Tasks.AddQuest(MainGenerator);
    }

    /// <summary>
    /// Any existing quest is cancelled and the slot released first, so CanTakeQuest can pass again.
    /// A quest passed in is accepted even when the cap is reached; otherwise MainGenerator supplies
    /// one. The reminder event fires even when the result is null.
    /// </summary>
    public void GiveQuest(QuestInfo _quest = null) {
        if(Quest != null) {
            Controller.Player.Tasks.QuestCancel(Quest);
            Quest = null;
        }
        CurrentCustomers.Remove(this);
        if(_quest != null || CanTakeQuest()) {
            Quest = _quest ?? Player.Current.Tasks.AddQuest(MainGenerator);
            if(Quest != null) CurrentCustomers.Add(this);
        }
        onQuestRemind.Execute(this, Quest, true);
    }

    /// <summary>
    /// Frees this citizen's slot and starts the shared timer, or keeps it running, so another
    /// eligible citizen receives a quest later.
    /// </summary>
    protected override void CompleteQuest() {
        base.CompleteQuest();
        CurrentCustomers.Remove(this);
        StartTimer();
    }

    protected override void TakeReward() {
        base.TakeReward();
        if(ViewObject != null) ViewObject.StopAllCoroutines();
        PlayJoy();
    }

    public virtual void PlayHello(string _animName = "Hello") {
        // Unity cannot start a coroutine on an inactive GameObject, hence the activeInHierarchy
        // check.
        if(ViewObject != null && ViewObject.gameObject.activeInHierarchy) {
            if(pauseRoutine != null) 
                ViewObject.StopCoroutine(pauseRoutine);
            pauseRoutine = ViewObject.StartCoroutine(Hello(_animName));
        }
    }

    /// <summary>
    /// Halts walking, plays the animation to its end, then resumes toward Target unless the unit
    /// was paused in the meantime.
    /// </summary>
    protected virtual IEnumerator Hello(string _animName) {
        if(unit != null) {
            MoveStop();
            unit.appearance.TriggerState(_animName);
            yield return unit.appearance.WaitForAnim(false);
            pauseRoutine = null;
            if(!unit.IsPaused) MoveStart();
        }
    }

    public void PlayJoy() {
        if(ViewObject != null) {
            if(pauseRoutine != null) 
                ViewObject.StopCoroutine(pauseRoutine);
            pauseRoutine = ViewObject.StartCoroutine(Joy());
        }
    }

    StringHashed[] joyAnims = new StringHashed[] {"Joy1", "Joy2"};
    /// <summary>
    /// Plays one of the two joy animations at random and resumes walking after five seconds.
    /// </summary>
    private IEnumerator Joy() {
        MoveStop();
        if(unit != null) 
            unit.appearance.TriggerState(joyAnims.GetRandom().Hash);
        yield return new WaitForSeconds(5);
        MoveStart();
    }

    public void MoveStart() {
        // An ongoing path is not restarted.
        if(unit == null || unit.IsMoving) return;
        StartMoving(Target);
    }

    /// <summary>
    /// OnStop is detached before the unit stops, so this deliberate halt is not handled as an
    /// arrival.
    /// </summary>
    public void MoveStop() {
        if(pauseRoutine != null && ViewObject != null) {
            ViewObject.StopCoroutine(pauseRoutine);
            pauseRoutine = null;
        }
        if(unit == null) return;
        DisapplyOnStop();
        unit.Stop();
    }

    public virtual void TutorialMoveBegin() {
        MoveStop();
    }

    public virtual void TutorialMoveEnd() {
        // A citizen in IDLE stays still after the tutorial move.
        if(CurrentEntityState != EntityState.IDLE)
            MoveStart();
    }

    protected void DisapplyOnStop()
    {
        // The flag keeps the handler subscribed at most once, since both view instantiation and
        // StartMoving attach it.
        if(!onStopApplied || unit == null) return;
        unit.OnStop -= OnStop;
        onStopApplied = false;
    }

    protected void ApplyOnStop()
    {
        if(onStopApplied || unit == null) return;
        unit.OnStop += OnStop;
        onStopApplied = true;
    }
    #endregion

    #region Move
    /// <summary>
    /// A building qualifies when its category is None, Factory, House or Administration, it is
    /// repaired if it is unlockable, and its map-object data, if it has any, specifies an entrance.
    /// Entities without map-object data pass that last check.
    /// </summary>
    protected static bool TargetMatch(EntityBase _entityBase) {
        if(!possibleCategories.Contains(_entityBase.EntityDataActual.Category)) return false;
        var unlockable = _entityBase as EntityDatabase.IUnlockable;
        if(unlockable != null && !unlockable.IsRepaired) return false;
        var mapdata = _entityBase.GetData<ComponentMapObjectData>();
        if(mapdata != null && !mapdata.Settings.SpecifyEntrance) return false;
        return true;
    }

    private bool onStopApplied;
    protected override void StartMoving() {
        StartMoving(null);
    }

    /// <summary>
    /// With no explicit target, the previous target goes back to the pool. If there is none, the
    /// current target is held out so it is not drawn again. A random pooled target is tried first;
    /// if that gives null or the held-out target, any matching entity is drawn instead. The chosen
    /// one leaves the pool and the held-out one returns to it afterwards.
    /// </summary>
    protected virtual void StartMoving(EntityBase _target) {
        if(unit == null || CurrentEntityState == EntityState.IDLE) return;
        if(_target == null) {
            EntityBase previousTrgt = null;
            if(targetPrevious != null) {
                freeTargets.Add(targetPrevious);
            } else {
                previousTrgt = Target;
            }
            Target = freeTargets.GetRandom();
            if(Target == null || Target == previousTrgt) {
                List<EntityBase> lst = Player.Current.Entities.GetEntities(TargetMatch);
                Target = lst.GetRandom();
            }
            freeTargets.Remove(Target);
            if(previousTrgt != null)
                freeTargets.Add(previousTrgt);
        } else {
            Target = _target;
        }
        // Attached before moving so that arrival reaches OnStop.
        ApplyOnStop();
        if(Target != null) {
            bool success = false;
            var targetMap = Target.GetData<ComponentMapObjectData>();
            var settings = targetMap != null ? targetMap.Settings : null;
            // Without a quest the citizen walks through the pre-entrance to the entrance, into the
            // building; with a quest it stops at the pre-entrance.
            if(Quest == null) {
                if(settings != null && settings.SpecifyEntrance) {
                    success = unit.Move(new [] {
						Target.ViewObjectPosition + settings.PreEntrancePosition, 
						Target.ViewObjectPosition + settings.EntrancePosition
					});
                } else {
                    success = unit.Move(Target.ViewObjectPosition);
                }
            } else if(settings != null && settings.SpecifyEntrance) {
                success = unit.Move(Target.ViewObjectPosition + settings.PreEntrancePosition);
            } else if(settings != null) {
                // Picks a random point on a rectangle just outside the footprint: half the time on
                // the front or back edge with a random x, otherwise on a side edge with a random
                // z. For MapSize x 2 and z 3, the first case gives x in -1.5..1.5 and z of -2 or
                // 2.
                Vector3 rnd;
                if(UnityEngine.Random.value >= .5f) {
                    rnd = new Vector3(UnityEngine.Random.Range(-.5f,.5f) * (targetMap.MapSize.x + 1f),
                        0, (UnityEngine.Random.value  >= .5f ? -.5f : .5f) * (targetMap.MapSize.z + 1));
                } else {
                    rnd = new Vector3((UnityEngine.Random.value  >= .5f ? -.5f : .5f) * (targetMap.MapSize.x + 1f),
                        0, UnityEngine.Random.Range(-.5f,.5f) * (targetMap.MapSize.z + 1));
                }
                success = unit.Move(Target.ViewObjectPosition + rnd);
            } else {
                success = unit.Move(Target.ViewObjectPosition);
            }
            // If no path is found, the citizen plays a random idle animation in place, and Hello
            // tries to move again afterwards.
            if(!success) {
                PlayHello((string)unit.appearance.IdleAnimationStates.GetRandom());
            }
        } else {
            // With no target at all, the citizen wanders within a 2 by 2 area around its own
            // position.
            unit.MoveAround(ViewObjectPosition, Vector2.one * 2f);
        }
        if(Quest != null && ViewObject != null)
			onQuestRemind.Execute(this, Quest, true);
    }

    /// <summary>
    /// Ignored while the unit is still moving. A questless citizen has entered its building: its
    /// view is destroyed, and exitBuildingTimer (started only when the player object is active)
    /// recreates it. A citizen with a quest clears Target and plays an idle animation; when Hello
    /// ends, MoveStart picks a new target because Target is null.
    /// </summary>
    protected override void OnStop(Unit _unit) {
        if(_unit.IsMoving) return;
        base.OnStop(_unit);
        if(Quest == null) {
			ViewObjectDestroy();
			moveOutTimer = Player.gameObject.activeInHierarchy ? Player.StartCoroutine(exitBuildingTimer()) : null;
		} else {
            Target = null;
            PlayHello((string)_unit.appearance.IdleAnimationStates.GetRandom());
        }
    }

    /// <summary>
    /// After 9 to 20 seconds the view reappears at the target's pre-entrance, or at its position
    /// when it has no entrance. If there is no target, or the target is being dragged, the view is
    /// created without a position.
    /// </summary>
    IEnumerator exitBuildingTimer() {
        yield return new WaitForSeconds(UnityEngine.Random.Range(9f, 20f));
        if(Target != null) {
			if(Map.instance.CurrenltyDragged == null || Map.instance.CurrenltyDragged.data.Entity != Target) {
				var map = Target.GetSettings<ComponentMapObjectSettings>();
				if(map != null && map.SpecifyEntrance) {
					ViewObjectCreate(Target.ViewObjectWorldPosition + map.PreEntrancePosition);
				} else {
					ViewObjectCreate(Target.ViewObjectWorldPosition);
				}
			} else {
				ViewObjectCreate();
			}
		} else {
			ViewObjectCreate();
		}
        moveOutTimer = null;
    }

    private static void OnCreated(EntityBase _entityBase) {
        if(!ReferenceEquals(_entityBase, null) && TargetMatch(_entityBase))
            freeTargets.Add(_entityBase);
    }

    private static void OnDestroyed(EntityBase _entityBase, bool _b) {
        // When the flag is true the pool is left untouched.
        if(_b) return;
        if(!ReferenceEquals(_entityBase, null))
            freeTargets.Remove(_entityBase);
    }
    #endregion

    #region Timer
    /// <summary>
    /// An already scheduled time is kept, so repeated completions do not push the next quest back,
    /// and at most one timer coroutine is started.
    /// </summary>
    private static void StartTimer() {
        if(nextTimer <= 0) {
            nextTimer = Clocks.time + QuestWaitTime;
        }
        if(timer == null) {
            timer = Player.Current.StartCoroutineSafe(doTimer());
        }
    }

    /// <summary>
    /// Waits a frame, then checks once per second until the scheduled time. Each due quest goes to
    /// a random eligible citizen, and the deadline advances from the old deadline: with nextTimer
    /// 100 and a wait of 30, the next quest is due at 130 even if this one was handled late. The
    /// loop clears the schedule and ends when no citizen qualified or the cap is reached.
    /// </summary>
    private static IEnumerator doTimer() {
        var pause = new WaitForSeconds(1);
        yield return null;
        while(true) {
            if(nextTimer > Clocks.time) {
                yield return pause;
                continue;
            }
            List<EntityCitizen> lst = Player.Current.Entities.GetEntities<EntityCitizen>();
            lst.RemoveAll(t => !t.CanTakeQuest());
            EntityCitizen cus = lst.GetRandom();
            if(cus != null) cus.TakeQuest();
            if(CurrentCustomers.Count < MaxCustomers && cus != null) {
                nextTimer += QuestWaitTime;
                yield return null;
                continue;
            }
            nextTimer = 0;
            timer = null;
            yield break;
        }
    }
    #endregion

    #region Overriders
    protected override GameObject ViewObjectInstantiate(EntityData _entity) {
        var res = base.ViewObjectInstantiate(_entity);
        // Attaches OnStop whenever a new view is instantiated.
        ApplyOnStop();
        return res;
    }

    /// <summary>
    /// Releases this citizen's share of the common state: the exit timer, its customer slot, its
    /// claimed target and the camera subscription.
    /// </summary>
    public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
        if(moveOutTimer != null)
            Player.StopCoroutine(moveOutTimer);
        CurrentCustomers.Remove(this);
        if(Target != null)
            freeTargets.Add(Target);
        GameCamera.instance.onDragCellProgress -= CancelMoving;
        base.Destroy(_isClearing, _removeViewObject);
    }

    protected override void OnViewEnable() {
        base.OnViewEnable();
        StartMoving();
        map.mapObject.gameObject.layer = LayersManager.clickerLayer;
    }

    protected override void OnViewDisable() {
        // The claimed target returns to the pool while the view is gone.
        if(Target != null) freeTargets.Add(Target);
        DisapplyOnStop();
        base.OnViewDisable();
    }

    protected override void OnAfterStateChanged(EntityState _newState) {
        // Ignored without a view or during initialization. IDLE halts the citizen and cancels its
        // quest. Any other state resumes walking and, once the player is loaded, tries to take a
        // quest.
        if(ViewObject == null || IsInitializing) return;
        if(_newState == EntityState.IDLE) {
            DisapplyOnStop();
            MoveStop();
            CancelQuest();
            return;
        }
        StartMoving();
        if(Player.Loaded)
            TakeQuest();
    }
    #endregion
}

/*
 * Keeps an animal entity placed in a yard and keeps its animator and movement matched to its
 * job-queue state. Init subscribes to job events and to second selection on the map, and these
 * callbacks drive OnStateChanged. OnStateChanged sets the animator flags, releases or reassigns
 * idle slots, and starts or stops walking on the yard path. Start attaches the animal to the
 * nearest yard of its type when it has none. While the view is enabled, camera clicks on the
 * animal can be redirected to its yard. The YardUnit created in ViewObjectInstantiate runs both
 * movement and the click coroutine, so state handling does nothing until the view exists.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator), typeof(ComponentMapObject))]
public class EntityAnimal : EntityBase
{
    private EntityYard yard;
    /// <summary>
    /// Setting the yard re-runs the state handler with the current state, so animation and position
    /// follow the new yard at once.
    /// </summary>
    public EntityYard Yard
    {
        get
        {
            return yard;
        }
        set
        {
            yard = value;
            OnStateChanged(CurrentEntityState);
        }
    }
    public YardUnit unit { get; private set; }

    public UnitPathPosition idlePosition { get; set; }

    private ComponentJobQueueData jobs;
    private ComponentAnimatorData anims;

    /// <summary>
    /// Handle of the running click animation. Null means none is playing, which limits click
    /// animations to one at a time and lets OnStateChanged cancel it.
    /// </summary>
    private Coroutine animRoutine;

    protected override void Init()
    {
        base.Init();

        this.jobs = GetData<ComponentJobQueueData>();
        this.anims = GetData<ComponentAnimatorData>();

        jobs.OnProduceBegin += (data, job) =>
        {
            OnStateChanged(EntityState.PRODUCE);
        };
        jobs.OnProduceFinish += (data, job) =>
        {
            OnStateChanged(EntityState.IDLE);
        };
        // Claiming a drop returns the animal to hungry and not ready, then plays the collect
        // trigger.
        jobs.OnDropClaimed += (data, job) =>
        {
            anims.SetBool(IsHungry, true);
            anims.SetBool(IsReady, false);
            anims.SetTrigger(Collect);
        };

        var mapData = GetData<ComponentMapObjectData>();
        mapData.OnSelectSecond += (b) =>
        {
            if (animRoutine == null)
            {
                animRoutine = unit.StartCoroutine(clickAnim());
            }
        };
        mapData.IsDynamic = true;
    }

    /// <summary>
    /// Sets the click trigger and waits one frame before reading CurrentAnimationTime, then waits
    /// that long. The handle is cleared before the state is reassigned, so a state handler reached
    /// from there does not try to stop this finishing routine.
    /// </summary>
    IEnumerator clickAnim()
    {
        unit.StopWalking();
        anims.SetTrigger(Click);
        yield return null;
        yield return new WaitForSeconds(unit.appearance.CurrentAnimationTime());
        animRoutine = null;
        CurrentEntityState = CurrentEntityState;
    }

    public override void Start()
    {
        base.Start();

        // Only searches when no yard was assigned before Start.
        if (Yard == null)
        {
            var y = FindYard();
            if (y != null) y.UnitAdd(this, true);
        }
    }

    EntityYard FindYard()
    {
        // Prefers yards with the same entity data that still have room. If all of them are full,
        // it falls back to any yard of that type, so the chosen yard can be over capacity. It
        // returns null when no such yard exists.
        var yards = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == EntityData && t.Units.Count < t.MaxUnits);
        if (yards.Count == 0)
        {
            // search for the same asset type
            yards = Controller.GetEntities<EntityYard>().FindAll(t => t.UnitType == EntityData);
        }
        float sDist = float.MaxValue;
        EntityYard nearestYard = null;
        foreach(var yard in yards)
        {
            // Comparing squared distances keeps the same order without a square root. For squared
            // distances 9 and 4, the yard at 4 wins. On a tie the first yard is kept, because the
            // test is strict.
            float dist = (yard.ViewObjectWorldPosition - this.ViewObjectWorldPosition).sqrMagnitude;
            if (dist < sDist)
            {
                nearestYard = yard;
                sDist = dist;
            }
        }
        return nearestYard;
    }

    /// <summary>
    /// Same search over the current player's yards, for a given entity data and position, with no
    /// instance needed.
    /// </summary>
    public static EntityYard FindYard(EntityData entityData, Vector3 worldPosition)
    {
        var yards = Player.Current.Entities.GetEntities<EntityYard>().FindAll(t => t.UnitType == entityData && t.Units.Count < t.MaxUnits);
        if (yards.Count == 0)
        {
            // search for the same asset type
            yards = Player.Current.Entities.GetEntities<EntityYard>().FindAll(t => t.UnitType == entityData);
        }
        float sDist = float.MaxValue;
        EntityYard nearestYard = null;
        foreach (var yard in yards)
        {
            float dist = (yard.ViewObjectWorldPosition - worldPosition).sqrMagnitude;
            if (dist < sDist)
            {
                nearestYard = yard;
                sDist = dist;
            }
        }
        return nearestYard;
    }

    protected override EntityState OnStateChanged(EntityState _newState)
    {
        if (ViewObject == null) return _newState;

        // Every state change cancels a running click animation so it cannot override the new
        // state's animation.
        if (animRoutine != null)
        {
            unit.StopCoroutine(animRoutine);
            animRoutine = null;
        }

        switch (_newState)
        {
            case EntityState.STATIC:
                {
                    unit.StopWalking();
                    anims.SetBool(IsHungry, false);
                    anims.SetBool(IsReady, false);
                    break;
                }
            case EntityState.PRODUCE:
                {
                    // Producing releases the reserved idle slot so another animal can take it.
                    if (idlePosition != null)
                    {
                        idlePosition.IsOccupied = false;
                        idlePosition = null;
                    }

                    anims.SetBool(IsHungry, false);
                    anims.SetBool(IsReady, false);

                    if (Yard != null && Yard.GetPath() != null)
                    {
                        // random position
                        unit.Set(Vector3.zero, Yard.YardSize.x - 0.25f, Yard.YardSize.y - 0.25f);
                        // move around animation
                        unit.MoveAround(Yard.GetPath(), null);
                    }
                    break;
                }
            case EntityState.NONE:
            // NONE is handled exactly like IDLE.
            case EntityState.IDLE:
                {
                    unit.StopWalking();

                    // check drop in progress
                    if (jobs.GotDrop())
                    {
                        anims.SetBool(IsHungry, false);
                        anims.SetBool(IsReady, true);
                    }
                    else
                    {
                        anims.SetBool(IsHungry, true);
                        anims.SetBool(IsReady, false);
                    }

                    // move idle
                    if (Yard != null && Yard.PathData != null && Yard.PathData.DefaultPositions != null && Yard.PathData.DefaultPositions.Count > 0)
                    {
                        // The old slot is released before asking the yard for a position, so it
                        // can be chosen again.
                        if (idlePosition != null)
                        {
                            idlePosition.IsOccupied = false;
                            idlePosition = null;
                        }
                        ViewObjectWorldPosition = Yard.GetYardPosition(this);
                    }
                    // Integer Random.Range excludes the upper bound, so the trigger is Idle1,
                    // Idle2 or Idle3.
                    anims.SetTrigger("Idle" + Random.Range(1, 4));
                    break;
                }
        }
        return _newState;
    }

    protected override GameObject ViewObjectInstantiate(EntityData _entity)
    {
        // Reuses the prefab's YardUnit or adds one, and calls InitManual before the view is
        // returned.
        var view = Instantiate<GameObject>(_entity.prefab);
        unit = view.GetComponent<YardUnit>();
        if (unit == null) unit = view.gameObject.AddComponent<YardUnit>();
        unit.InitManual();
        return unit.gameObject;
    }

    protected override void OnViewEnable()
    {
        base.OnViewEnable();
        GameCamera.OnClickEntity += PassToYard;
    }

    protected override void OnViewDisable()
    {
        base.OnViewDisable();
        GameCamera.OnClickEntity -= PassToYard;
        animRoutine = null;
    }

    /// <summary>
    /// Returns the transform the camera should treat as clicked. A short press passes through
    /// unchanged unless PassAllClicksToYard is set. Clicks on other objects also pass through. A
    /// click on this animal goes to its yard, or stays on the animal when it has no yard.
    /// </summary>
    protected virtual Transform PassToYard(Transform _transform, bool _isLongPress)
    {
        if (!_isLongPress && !PassAllClicksToYard) return _transform;

        if (_transform != ViewObjectTransform) return _transform;
        return Yard != null ? Yard.ViewObjectTransform : _transform;
    }

    /// <summary>
    /// Animator parameter hashes are computed once and shared by every animal.
    /// </summary>
    static int IsHungry = Animator.StringToHash("IsHungry");
    static int IsReady = Animator.StringToHash("IsReady");
    static int Collect = Animator.StringToHash("Collect");
    static int Click = Animator.StringToHash("Click");

    /// <summary>
    /// When true, short clicks are redirected to the yard as well as long presses.
    /// </summary>
    public bool PassAllClicksToYard;
}

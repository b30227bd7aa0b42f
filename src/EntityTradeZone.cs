/*
 * Map object that tourists use as a target. It reads a task generator from the entity data's tasks
 * value, makes itself a non-draggable normal map object, and hands out quests from that generator.
 * It counts as available only while no tourist has claimed it. It supplies random walk positions
 * inside and around its footprint, plus a celebration coroutine for the tourist that completes its
 * task.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class EntityTradeZone : EntityBase, ITouristTarget
{
    private TaskData generator;
    private Vector3 size;

    protected override void Init()
    {
        base.Init();
        generator = this.EntityData.GetValue<TaskData>("tasks");
        if (generator == null)
        {
            Debug.LogError("Generator item for " + this.EntityData + " is not specified as filter with key 'tasks'.");
        }
        ComponentMapObjectData objectData = this.GetData<ComponentMapObjectData>();

        if (objectData != null)
        {
            objectData.ObjectType = MapObject.Type.Normal;
            objectData.IsDraggable = false;
            objectData.IsClickableSet(this);
            // The footprint size used for walk positions; it stays zero without map object data.
            size = objectData.MapSize;
        }
    }

    public bool CanGetTask()
    {
        return EntityTourist.GetTourist(this) == null;
    }

    public QuestInfo GetTask(ItemData _preferedItem = null)
    {
        // The preferred item is ignored, and each call adds a new quest from the generator to the
        // player's tasks.
        return Player.Tasks.AddQuest(generator);
    }

    public Vector3 GetTargetPosition()
    {
        // The position is jittered by size.RandomXZ with bounds -0.25 and 0.25 around the view
        // position.
        return ViewObjectPosition + size.RandomXZ(-0.25f, 0.25f);
    }

    public Vector3 GetTargetNearPosition()
    {
        // Half the time the point is beside the left or right edge, otherwise beside the front or
        // back. Example: for size x 2 and z 4, the first branch gives x = ±2 and z between -2 and
        // 2.
        if (UnityEngine.Random.value >= 0.5f)
            return ViewObjectWorldPosition + new Vector3(UnityEngine.Random.value >= 0.5f ? size.x : -size.x, 0, (-0.5f + UnityEngine.Random.value) * size.z);
        return ViewObjectWorldPosition + new Vector3((-0.5f + UnityEngine.Random.value) * size.x, 0, UnityEngine.Random.value >= 0.5f ? size.z : -size.z);
    }

    public event Action OnTaskChanged;
    public IEnumerator TaskComplete(EntityTourist _target)
    {
        // Sets the tourist to IDLE and plays one of two joy animations. It waits one frame, then
        // the remaining time plus two animation lengths (0.5 + 2 × 1 = 2.5 s). Switching to NONE
        // makes EntityTourist's state handler try to take a new quest, and then 3 more seconds
        // pass.
        _target.CurrentEntityState = EntityState.IDLE;
        ComponentAnimatorData animator = _target.GetData<ComponentAnimatorData>();
        animator.SwitchToState(UnityEngine.Random.value < 0.5f ? "Joy1" : "Joy2");
        yield return null;
        yield return new WaitForSeconds(animator.TimeTillAnimationEnd + animator.AnimationLength * 2f);
        _target.CurrentEntityState = EntityState.NONE;
        yield return new WaitForSeconds(3);
    }
}

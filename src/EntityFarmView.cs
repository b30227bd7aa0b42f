/*
 * Drives a farm plot's Animator from its job queue. It picks a controller per produced item, steps
 * through three grow states as the job timer moves, and plays the ready and harvest states on
 * finish and claim. Init subscribes to the queue's events and OnDestroy removes them.
 */
using System;
using System.Linq;
using Mimenia.SDK.Entities;
using UnityEngine;

public class EntityFarmView : MonoBehaviour, IEntityView {

    /// <summary>
    /// Maps an item id to the animator controller used while that item is produced.
    /// </summary>
    [Serializable] public class JobAnimator {
        [Id(typeof(ItemDatabase))] public int Item;
        public RuntimeAnimatorController Controller;
    }
    public JobAnimator[] Animators = new JobAnimator[0];

    public Animator Anim;

    /// <summary>
    /// Last grow index played; -1 makes the next Refresh play a state.
    /// </summary>
    int indexPrevious = -1;
    ComponentJobQueueData targetJob;

    static int idle = Animator.StringToHash("idle");

    static int[] grow = new int[]{ Animator.StringToHash("grow_1"), Animator.StringToHash("grow_2"), Animator.StringToHash("grow_3")};
    static int ready = Animator.StringToHash("ready");
    static int harvest = Animator.StringToHash("harvest");

    public void Init (EntityBase _base, EntityData _data) {
        targetJob = _base == null ? null : _base.GetData<ComponentJobQueueData>();
        if (targetJob == null) return;
        targetJob.OnProduceBegin += SetAnimator;
        targetJob.OnProduceUpdate += Refresh;
        targetJob.OnProduceFinish += Finish;
        targetJob.OnDropClaimed += OnCollect;

        // Restores the view from existing state: an active job shows its grow stage, a pending
        // drop shows ready, and otherwise idle plays.
        var job = targetJob.GetCurrentJob();
        var drop = targetJob.GetDrop().First(null);
        if (job != null) {
            SelectAnimator(job);
            Refresh(targetJob, job);
        } else if (drop != null) {
            SelectAnimator(drop);
            Finish(targetJob, null);
        } else {
            Anim.Play(idle);
        }
    }

    void OnDestroy () {
        if (targetJob == null) return;
        targetJob.OnProduceBegin -= SetAnimator;
        targetJob.OnProduceUpdate -= Refresh;
        targetJob.OnProduceFinish -= Finish;
        targetJob.OnDropClaimed -= OnCollect;
        targetJob = null;
    }

    void SelectAnimator (EntityProduction _prod) {
        indexPrevious = -1;
        RuntimeAnimatorController c = null;
        // Searches from the end, so a later entry wins when two share an item id. No match leaves
        // a null controller and logs an error.
        for (int i = Animators.Length - 1; i >= 0; --i) {
            if (Animators[i].Item == _prod.ID) {
                c = Animators[i].Controller;
                break;
            }
        }
        Anim.runtimeAnimatorController = c;
        if (c == null) Debug.LogError("No controller found for item " + _prod.AsItem);
    }

    void SetAnimator (ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        SelectAnimator(_entityJob);
        Refresh(_componentJobQueueData, _entityJob);
    }

    void Refresh (ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        // Example with Length 30: Timer 30 gives 2-(int)2.9 = 0, Timer 11 gives 1, Timer 1 gives
        // 2, and Timer 0 gives 2 since -0.1 truncates to 0. Timer 31 gives -1, which is out of
        // range and only logged. A repeat of the same index returns early so the state isn't
        // restarted.
        int index = 2 - (int)(3f*(_entityJob.Timer - 1)/_entityJob.Length);
        if (index == indexPrevious) return;
        indexPrevious = index;
        if (grow.IsInRange(index)) {
            Anim.Play(grow[index]);
        } else Debug.LogError("Grow frames out of range: " + index);
    }

    void Finish (ComponentJobQueueData _componentJobQueueData, EntityJob _entityJob) {
        Anim.Play(ready);
    }

    void OnCollect (ComponentJobQueueData _componentJobQueueData, EntityDrop _entityDrop) {
        Anim.Play(harvest);
    }
}

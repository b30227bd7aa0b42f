/*
 * Finishes every job on each target's queue right away and, if CollectDrop is set, claims all
 * resulting drops.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionJobComplete : TutorialAction
{
    public const string Name = "Entities/JobComplete";
    [Tooltip("Собрать ли полученные предметы сразу после завершения")] public bool CollectDrop;

    #region Tutorial

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            // Null targets and targets without a job queue are skipped.
            if (target == null) continue;
            ComponentJobQueueData queueData = target.GetData<ComponentJobQueueData>();
            if (queueData == null) continue;

            // Loops while GotJob reports work, so a queue with several jobs is emptied in one
            // call.
            while (queueData.GotJob())
            {
                queueData.DoCurrentJob();
            }

            if (CollectDrop)
            {
                queueData.ClaimDropAll(false, null, Mimenia.SDK.Items.DisplayType.Normal);
            }
        }

        Complete();
    }
    #endregion
}

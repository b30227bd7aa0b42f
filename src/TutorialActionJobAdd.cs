/*
 * Queues Job on target entities that have a job queue, and can then run every queued job to the
 * end at once. If Job is null, the step only completes, and InstantFinished is skipped as well.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionJobAdd : TutorialAction
{
    public const string Name = "Entities/JobAdd";
    [Tooltip("Работа, добавляемая на выполнение. Для прикола можно поставить выращивать морковь на лимонном дереве. Можно не указывать.")] public ItemData Job;
    [Tooltip("Если true, то работа будет добавлена только производствам без работы и дропа.")] public bool FreeOnly = true;
    [Tooltip("Если true, то завершит все выполнеямые работы у сущностей. Совсем все.")] public bool InstantFinished = true;

    #region Tutorial

    protected override void Begin()
    {
        if (Job != null)
        {
            foreach (EntityBase target in Owner.Targets)
            {
                if (target == null) continue;
                ComponentJobQueueData queueData = target.GetData<ComponentJobQueueData>();
                if (queueData == null) continue;

                // Builders never receive the job, though InstantFinished still runs their queue.
                if (!(target is EntityBuilder) && Job != null)
                {
                    // With FreeOnly set, only queues with no job and no waiting drop get the job.
                    // Otherwise every non-builder target gets it.
                    if (!FreeOnly || !queueData.GotJob() && !queueData.GotDrop())
                    {
                        EntityJob entityJob = queueData.AddJob(Job);
                        if (entityJob == null)
                        {
                            // A null job means the add failed, and the log names this target and
                            // every target for context.
                            string log = "Error adding job for object " + target.name + " at " + Owner + ", " + Root + ". Full list: ";
                            for (int i = 0; i < Owner.Targets.Count; i++)
                            {
                                if (i > 0) log += ", ";
                                log += Owner.Targets[i].name;
                            }
                            Debug.LogError(log);
                        }
                    }
                }

                if (InstantFinished)
                {
                    // Runs jobs until none is current, which covers earlier queued jobs as well as
                    // the new one.
                    while (queueData.GetCurrentJob() != null)
                    {
                        queueData.DoCurrentJob();
                    }
                }
            }
        }

        //и готово
        Complete();
    }

    #endregion
}

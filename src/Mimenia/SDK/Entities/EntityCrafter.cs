/*
 * Wires a crafting entity's job queue to input and animation: selecting the entity itself claims a
 * finished drop, production start switches the animator to "start", and a finished job switches it
 * to "end" only once no job remains.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities {
    [RequireComponent(typeof(ComponentJobQueue), typeof(ComponentAnimator))]
    public class EntityCrafter : EntityBase {
        protected override void Init() {
            base.Init();

            var jobQueue = GetData<ComponentJobQueueData>();
            if (jobQueue != null) {
                var filter = GetData<ComponentMapObjectData>();
                if (filter != null)
                    filter.OnSelectFirst += (_b) => {
                        return OnClick(jobQueue, _b);
                    };

                var anim = GetData<ComponentAnimatorData>();
                if (anim != null) {
                    jobQueue.OnProduceBegin += (_data, _job) => {
                        anim.SwitchToState("start");
                    };
                    jobQueue.OnProduceFinish += (_data, _job) => {
                        if (!_data.GotJob())
                            anim.SwitchToState("end");
                    };
                }
            }
        }

        private bool OnClick(ComponentJobQueueData _data, bool _isSelf) {
            // Selections that do not target this object itself are never handled.
            return _isSelf && _data.ClaimDrop();
        }
    }
}

/*
 * Producer that runs several queued jobs at once. It reports idle while a queue slot is free and
 * switches its animator to start and end as jobs are queued and finished.
 */
using Mimenia.SDK.Items;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    public class EntityBusiness : EntityProducer {

        /// <summary>
        /// Replaced by the queue slot count in Init; 6 applies only before that.
        /// </summary>
        int maxDropLenght = 6;

        public EntityBusiness () {
        }

        /// <summary>
        /// Unlike the base check, any free queue slot counts as idle.
        /// </summary>
        public override bool IsIdle () {
            return !jobs.GotJob() || jobs.GetJobs().Count < jobs.GetQueueSlots();
        }

        public bool DropIsFull () {
            if (!jobs.GotDrop()) return false;
            return (jobs.GetDrop().Length >= maxDropLenght);
        }

        protected override void Init () {
            base.Init();
            maxDropLenght = jobs.GetQueueSlots();
            var anim = GetData<ComponentAnimatorData>();
            if (anim != null) {
                jobs.OnProduceEnqueue += (_data, _job) => { anim.SwitchToState("start"); };
                jobs.OnProduceFinish += (_data, _job) => { anim.SwitchToState("end"); };
            }
        }

        public override void Deserialize (JsonObject _data) {
            base.Deserialize(_data);
            MapObject.OnAllCollidersActivated += TurnOnAnimations;
        }

        /// <summary>
        /// Runs once after all colliders activate on load, restoring the start animation if a job
        /// was saved, then unsubscribes itself.
        /// </summary>
        void TurnOnAnimations () {
            if (jobs.GotJob()) {
                var anim = GetData<ComponentAnimatorData>();
                if (anim != null) anim.SwitchToState("start");
            }
            MapObject.OnAllCollidersActivated -= TurnOnAnimations;
        }
    }
}

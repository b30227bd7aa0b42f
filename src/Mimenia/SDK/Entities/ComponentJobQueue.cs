using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Production queue block: each entity gets a ComponentJobQueueData, and all of them are
    /// ticked once a second so finished jobs turn into drops.
    /// </summary>
    public class ComponentJobQueue : ScriptableObject, iComponent {
        /// <summary>
        /// Shared by every instance of the block, so the queues tick whichever instance the
        /// controller updates.
        /// </summary>
        private static readonly List<ComponentJobQueueData> datas = new List<ComponentJobQueueData>();
        private static float lastTick = -1f;

        public iComponentData MakeData(EntityBase _entity) {
            var data = new ComponentJobQueueData();
            datas.Add(data);
            data.Init(this, _entity);
            return data;
        }

        public void Init() {
        }

        /// <summary>
        /// Every controller calls this each frame, so the tick is driven by the clock: the queues
        /// advance once per elapsed second however many controllers are awake.
        /// </summary>
        public void Update() {
            float now = Time.realtimeSinceStartup;
            if (lastTick < 0f || now < lastTick) {
                // First tick, or the engine was restarted.
                lastTick = now;
            }
            if (now - lastTick < 1f) {
                return;
            }
            float delta = now - lastTick;
            lastTick = now;
            Tick(delta);
        }

        public void ForceUpdate() {
            Tick(0f);
        }

        private static void Tick(float _delta) {
            // A copy, because a finished job may create or destroy entities.
            var current = datas.ToArray();
            foreach (var data in current) {
                if (!data.IsAlive || data.Entity == null) {
                    datas.Remove(data);
                    continue;
                }
                data.UpdateSecond(_delta);
            }
        }
    }
}

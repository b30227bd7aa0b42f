/*
 * Producer that keeps its default recipe running: it starts a job on Start, after loading saved
 * data, and every time its drops are claimed.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities {

    [RequireComponent(typeof(ComponentMapObject))]
    public class EntityHouse : EntityProducer {

        public EntityHouse () {
        }

        protected override void Init () {
            base.Init();
            jobs.OnDropsClaimed += _data => { StartJob(); };
        }

        public override void Start () {
            base.Start();
            StartJob();
        }

        public override void Deserialize (JsonObject _data) {
            base.Deserialize(_data);
            StartJob();
        }
    }
}

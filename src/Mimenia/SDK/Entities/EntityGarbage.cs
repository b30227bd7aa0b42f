/*
 * Collectable garbage that cannot be dragged, shows an idle animation per remaining life, plays a
 * harvest animation and tool sound on each successful collect, and raises OnRemoved when destroyed
 * outside a clear.
 */
using Mimenia.SDK.Plugins;
using System;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class EntityGarbage : EntityCollectable
    {
        public static event Action<EntityGarbage> OnRemoved;

        protected override void Init() {
            base.Init();
            var filterBase = GetData<ComponentMapObjectData>();
			filterBase.IsDraggable = false;
        }
        protected override void OnViewEnable() {
            anims.SwitchToState("Idle_" + Lives);
        }
        public override JsonObject Serialize() {
            if (!IsDefault)
                return base.Serialize();
            // Untouched default garbage saves nothing, and damaged default garbage saves only its
            // ID and lives.
            if (Lives == LivesMax)
                return null;
            var json = new JsonObject();
            json.Add("eId", ID);
            json.Add("lv", Lives);
            return json;
        }

        public override bool Collect(bool _forced = false) {
            if (base.Collect(_forced)) {
                SoundManager.instance.PlayToolSound(ItemRequired);
                return true;
            }
            return false;
        }
        protected override void CollectLivesChange() {
            // Runs before the decrement, so with 3 lives it plays "Harvest_3" and leaves 2.
            anims.SwitchToState("Harvest_" + Lives);
            base.CollectLivesChange();
        }

        public override void Destroy(bool _isClearing = false, bool _removeViewObject = true) {
            // Clearing destroys the entity without raising OnRemoved.
            if (!_isClearing) {
                OnRemoved.Execute(this);
            }
            base.Destroy(_isClearing, _removeViewObject);
        }
    }
}

/*
 * Turns a garbage entity into a tappable object: while it is active, a tap asks ClickerManager to
 * register a click, and an accepted click deactivates it. IsActive drives the entity state, and
 * the state handler switches the animation and clickability to match.
 */
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public class EntityClicker : EntityGarbage
    {
        #region MonoBehaviour
        protected override void Init()
        {
            base.Init();
            map = GetData<ComponentMapObjectData>();
            map.OnSelectFirst += OnTap;
            IsAvailable = true;
        }
        
        /// <summary>
        /// Returns true whenever the object is active, so the tap is consumed even when the click
        /// is rejected; an inactive object leaves the tap unhandled.
        /// </summary>
        private bool OnTap(bool _b)
        {
            if(IsActive)
            {
                if(ClickerManager.Instance.DoClick(this))
                    IsActive = false;
                return true;
            }
            return false;
        }

        public bool IsActive
        {
            get { return isActive; }
            // Active maps to PRODUCE and inactive to IDLE.
            set {
                isActive = value;
                StateChange(!value ? EntityState.IDLE : EntityState.PRODUCE);
            }
        }
        #endregion

        #region Events
        public bool IsAvailable;
        private bool isActive;
        protected override EntityState OnStateChanged(EntityState _newState)
        {
            // Repeating the current state plays "harvest" or "ready", while a change plays "idle"
            // or "grow". Clicks are enabled only in the non-idle state.
            if(_newState == default(EntityState) || _newState == EntityState.IDLE)
            {
                anims.SwitchToState(CurrentEntityState == _newState ? "harvest" : "idle");
                map.IsClickableSet(this, false);
            }
            else
            {
                anims.SwitchToState(CurrentEntityState == _newState ? "ready" : "grow");
                map.IsClickableSet(this, true, 15);
            }

            return _newState;
        }

        /// <summary>
        /// Left empty, so the base view-enable handling does not run.
        /// </summary>
        protected override void OnViewEnable() {

        }

        private ComponentMapObjectData map;
        #endregion

        public override JsonObject Serialize()
        {
            return null;
        }
    }
}

/*
 * Wraps an Animator for one entity. Every command updates the kept state and bools, and reaches
 * the Animator only while one is held. OnViewEnable looks up the Animator and replays the bools,
 * then the state. OnViewDisable and Destroy drop the Animator; after that, commands only update
 * the kept values, and triggers are lost.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Drives the Animator found under the entity's view. The last state asked for and the bool
    /// parameters are kept, so a view created later starts in them.
    /// </summary>
    public class ComponentAnimatorData : iComponentData {
        private Animator animator;
        private string state;
        /// <summary>
        /// Keyed by the parameter hash, so the name and id overloads of SetBool share one entry.
        /// </summary>
        private readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();

        public ComponentAnimatorData(EntityBase _entity) {
            Entity = _entity;
        }

        public EntityBase Entity { get; private set; }

        public iComponentSettings GetSettings {
            get { return null; }
        }

        /// <summary>
        /// Seconds until the current animation state reaches the end of its loop; 0 without a
        /// view.
        /// </summary>
        public float TimeTillAnimationEnd {
            get {
                if (!IsReady()) {
                    return 0f;
                }
                var info = animator.GetCurrentAnimatorStateInfo(0);
                // Reads layer 0 only and keeps just the fraction of normalizedTime, so a looping
                // state is measured within its current pass. normalizedTime 2.25 with a 4-second
                // length gives (1 - 0.25) * 4 = 3 seconds.
                float normalized = info.normalizedTime - Mathf.Floor(info.normalizedTime);
                return (1f - normalized) * info.length;
            }
        }

        /// <summary>
        /// Length in seconds of the current animation state; 0 without a view.
        /// </summary>
        public float AnimationLength {
            get { return IsReady() ? animator.GetCurrentAnimatorStateInfo(0).length : 0f; }
        }

        public void SwitchToState(string _state) {
            state = _state;
            if (IsReady()) {
                animator.Play(_state);
            }
        }

        public void SetBool(string _name, bool _value) {
            SetBool(Animator.StringToHash(_name), _value);
        }

        public void SetBool(int _id, bool _value) {
            bools[_id] = _value;
            if (IsReady()) {
                animator.SetBool(_id, _value);
            }
        }

        public void SetTrigger(string _name) {
            SetTrigger(Animator.StringToHash(_name));
        }

        /// <summary>
        /// Triggers are not kept: one set while there is no Animator is dropped.
        /// </summary>
        public void SetTrigger(int _id) {
            if (IsReady()) {
                animator.SetTrigger(_id);
            }
        }

        public void ResetTrigger(string _name) {
            if (IsReady()) {
                animator.ResetTrigger(_name);
            }
        }

        public void OnViewEnable(EntityView _viewObject) {
            // The true argument also finds an Animator on an inactive child; when none is found,
            // the component stays unready.
            animator = _viewObject == null ? null : _viewObject.GetComponentInChildren<Animator>(true);
            if (!IsReady()) {
                return;
            }
            // Bools are set before Play, so the state starts with its parameters already in place.
            foreach (var pair in bools) {
                animator.SetBool(pair.Key, pair.Value);
            }
            if (state != null) {
                animator.Play(state);
            }
        }

        public void OnViewDisable() {
            animator = null;
        }

        public void OnStateChanged(byte _state) { }

        public void UpdateSecond(float _delta) { }

        /// <summary>
        /// Returns null: this component writes no data of its own.
        /// </summary>
        public JsonObject Serialize() {
            return null;
        }

        public void Deserialize(JsonObject _data) { }

        public string NameShort() {
            return "a";
        }

        public void Destroy() {
            animator = null;
        }

        private bool IsReady() {
            return animator != null;
        }
    }
}

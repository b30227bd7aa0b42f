using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Animation block: gives each entity a ComponentAnimatorData that drives the Animator of its
    /// view and remembers the requested state while there is no view.
    /// </summary>
    public class ComponentAnimator : ScriptableObject, iComponent {
        public iComponentData MakeData(EntityBase _entity) {
            return new ComponentAnimatorData(_entity);
        }

        public void Init() { }

        public void Update() { }

        public void ForceUpdate() { }
    }
}

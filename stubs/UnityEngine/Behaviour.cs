// Stand-in for UnityEngine.Behaviour (Unity engine): a component that can be enabled and disabled;
// for MonoBehaviours that runs OnEnable/OnDisable.
namespace UnityEngine {
    public class Behaviour : Component {
        internal bool enabledFlag = true;

        public bool enabled {
            get { return enabledFlag; }
            set {
                if (enabledFlag == value) return;
                enabledFlag = value;
                if (this is MonoBehaviour mb && !destroyed) {
                    if (value) { if (gameObjectRef.live) Lifecycle.Enable(mb); }
                    else Lifecycle.Disable(mb);
                }
            }
        }

        public bool isActiveAndEnabled => enabledFlag && !destroyed && gameObjectRef != null && gameObjectRef.live;
    }
}

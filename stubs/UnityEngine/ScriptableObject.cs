// Stand-in for UnityEngine.ScriptableObject (Unity engine): a data object outside the scene. Awake and OnEnable run
// when it is created or loaded; OnDisable and OnDestroy when it is destroyed.
using System;

namespace UnityEngine {
    public class ScriptableObject : Object {
        public static ScriptableObject CreateInstance(Type type) {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            Serialized.FillNulls(so);
            Lifecycle.WakeAsset(so);
            return so;
        }
    }
}

// Stand-in for small Unity engine enums and interfaces (Unity engine): HideFlags, Space, SendMessageOptions,
// ISerializationCallbackReceiver (called around Instantiate, asset loading and JsonUtility).
using System;

namespace UnityEngine {
    [Flags]
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2 }

    public enum Space { World, Self }

    public enum SendMessageOptions { RequireReceiver, DontRequireReceiver }

    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize();
        void OnAfterDeserialize();
    }
}

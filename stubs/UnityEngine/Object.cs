// Stand-in for UnityEngine.Object (Unity engine): the base of every engine object. Equal to null once destroyed;
// Destroy takes effect at the end of the frame; Instantiate makes a deep copy (see Cloner).
using System;
using System.Collections.Generic;

namespace UnityEngine {
    public class Object {
        static int nextId;
        internal static readonly Dictionary<int, WeakReference<Object>> byId = new Dictionary<int, WeakReference<Object>>();

        internal readonly int instanceId;
        internal bool destroyed;
        string objectName = "";

        public Object() {
            instanceId = ++nextId;
            byId[instanceId] = new WeakReference<Object>(this);
        }

        public virtual string name {
            get { return objectName; }
            set { objectName = value ?? ""; }
        }

        public HideFlags hideFlags { get; set; }

        internal void MarkDestroyed() {
            destroyed = true;
            byId.Remove(instanceId);
        }

        static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

        public static bool operator ==(Object a, Object b) {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public static implicit operator bool(Object o) => !IsNull(o);

        public override bool Equals(object other) => other is Object o ? this == o : other == null && destroyed;

        public override int GetHashCode() => instanceId;

        public override string ToString() => name + " (" + GetType().FullName + ")";

        internal static Object FromInstanceId(int id) {
            return byId.TryGetValue(id, out var r) && r.TryGetTarget(out var o) && !o.destroyed ? o : null;
        }

        public static void DestroyObject(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj) => Destroy(obj, 0f);

        /// <summary>Destroyed at the end of the frame in which `t` scaled seconds have passed.</summary>
        public static void Destroy(Object obj, float t) {
            if (IsNull(obj)) return;
            Engine.ScheduleDestroy(obj, Time.time + t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// allowDestroyingAssets is ignored in this stub, so an asset is destroyed too; Unity
        /// refuses to destroy an asset unless it is true.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) {
            if (IsNull(obj)) return;
            Engine.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target) {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            go = go.transform.root.gameObject;
            go.scene = SceneManagement.SceneManager.dontDestroyOnLoadScene;
        }

        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Clone(original, null);

        /// <summary>The copy becomes a child of `parent`, keeping the original's local position, rotation and scale.</summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Clone(original, parent);

        public static T FindObjectOfType<T>() where T : Object {
            foreach (var b in Engine.AllComponents())
                if (b is T t && b.gameObject.activeInHierarchy) return t;
            return null;
        }
    }
}

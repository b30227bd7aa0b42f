// Stand-in for UnityEngine.GameObject (Unity engine): a named node holding components, with its own active flag;
// activating or deactivating it runs Awake/OnEnable/OnDisable on the components of the affected objects.
using System;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Unity's public scene property, CompareTag, FindWithTag, BroadcastMessage and the SendMessage
    /// overloads that take a value have no counterpart on this stub's GameObject.
    /// </summary>
    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal bool self = true;
        /// <summary>A loaded prefab: kept outside the scene and never alive (no lifecycle), only copied.</summary>
        internal bool template;
        /// <summary>The scene a root object belongs to (children follow their root).</summary>
        internal Scene scene;
        string objectTag = "Untagged";

        public GameObject() : this("New Game Object") { }

        public GameObject(string name) : this(name, false) { }

        internal GameObject(string name, bool asTemplate) {
            this.name = name;
            template = asTemplate;
            components.Add(new Transform { gameObjectRef = this });
            if (!asTemplate) Engine.AddRoot(this);
        }

        public Transform transform => (Transform)components[0];

        public GameObject gameObject => this;

        public int layer { get; set; }

        /// <summary>Set from a prefab's "tag"; no script reads it.</summary>
        internal string tag {
            get { return objectTag; }
            set { objectTag = string.IsNullOrEmpty(value) ? "Untagged" : value; }
        }

        public bool activeSelf => self;

        public bool activeInHierarchy => Chain(false);

        /// <summary>Active in a scene (not in a loaded prefab): only such objects run scripts.</summary>
        internal bool live => Chain(true);

        bool Chain(bool inScene) {
            for (var t = transform; t != null; t = t.parentRef) {
                var go = t.gameObjectRef;
                if (!go.self || go.destroyed || (inScene && go.template)) return false;
            }
            return true;
        }

        public void SetActive(bool value) {
            if (self == value) return;
            bool was = live;
            self = value;
            bool now = live;
            if (was == now) return;
            if (now) Lifecycle.Activate(this);
            else Lifecycle.Deactivate(this);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type componentType) {
            var c = AddComponentRaw(componentType);
            if (c is Transform) return c;
            if (live && !Engine.DeferActivation(this)) Lifecycle.Wake(c);
            return c;
        }

        /// <summary>Adds the component (and those it requires) without running any lifecycle message.</summary>
        internal Component AddComponentRaw(Type type) {
            if (typeof(Transform).IsAssignableFrom(type)) {
                if (type == typeof(RectTransform) && !(transform is RectTransform)) transform.BecomeRect();
                return transform;
            }
            foreach (RequireComponent req in type.GetCustomAttributes(typeof(RequireComponent), true))
                foreach (var r in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (r != null && typeof(Component).IsAssignableFrom(r) && GetComponent(r) == null) AddComponentRaw(r);
            // This stub never checks [DisallowMultipleComponent], so a second instance of such a
            // type is added, whereas Unity refuses it.
            var c = (Component)Activator.CreateInstance(type, true);
            Serialized.FillNulls(c);
            c.gameObjectRef = this;
            components.Add(c);
            return c;
        }

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component GetComponent(Type type) {
            foreach (var c in components)
                if (!c.destroyed && type.IsInstanceOfType(c)) return c;
            return null;
        }

        public T[] GetComponents<T>() {
            var list = new List<T>();
            foreach (var c in components)
                if (!c.destroyed && c is T t) list.Add(t);
            return list.ToArray();
        }

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) {
            var list = new List<T>();
            Collect(this, includeInactive, list, true);
            return list.Count > 0 ? list[0] : default;
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) {
            var list = new List<T>();
            Collect(this, includeInactive, list, false);
            return list.ToArray();
        }

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result) {
            result.Clear();
            Collect(this, includeInactive, result, false);
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list, bool firstOnly) {
            if (!includeInactive && !go.activeInHierarchy) return;
            foreach (var c in go.components)
                if (!c.destroyed && c is T t) {
                    list.Add(t);
                    if (firstOnly) return;
                }
            foreach (var child in go.transform.children) {
                Collect(child.gameObjectRef, includeInactive, list, firstOnly);
                if (firstOnly && list.Count > 0) return;
            }
        }

        public T GetComponentInParent<T>() {
            for (var t = transform; t != null; t = t.parentRef) {
                if (!t.gameObjectRef.activeInHierarchy) continue;
                var c = t.gameObjectRef.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }

        public T[] GetComponentsInParent<T>(bool includeInactive) {
            var list = new List<T>();
            for (var t = transform; t != null; t = t.parentRef)
                if (includeInactive || t.gameObjectRef.activeInHierarchy)
                    list.AddRange(t.gameObjectRef.GetComponents<T>());
            return list.ToArray();
        }

        /// <summary>Calls the method of that name (no arguments) on every MonoBehaviour of this object; with
        /// RequireReceiver, no such method is an error.</summary>
        public void SendMessage(string methodName) => SendMessage(methodName, SendMessageOptions.RequireReceiver);

        public void SendMessage(string methodName, SendMessageOptions options) {
            bool received = false;
            foreach (var c in components.ToArray())
                if (c is MonoBehaviour mb && !mb.destroyed && Lifecycle.Find(mb.GetType(), methodName) != null) {
                    received = true;
                    Lifecycle.Call(mb, methodName);
                }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        /// <summary>The first active object of that name (a name with '/' is a path from a root).</summary>
        public static GameObject Find(string name) {
            if (name.Contains("/")) {
                var go = Engine.Find(name.TrimStart('/'));
                return go != null && go.activeInHierarchy ? go : null;
            }
            foreach (var root in Engine.RootsAlive()) {
                var found = FindActive(root, name);
                if (found != null) return found;
            }
            return null;
        }

        static GameObject FindActive(GameObject go, string name) {
            if (!go.activeInHierarchy) return null;
            if (go.name == name) return go;
            foreach (var child in go.transform.children) {
                var found = FindActive(child.gameObjectRef, name);
                if (found != null) return found;
            }
            return null;
        }
    }
}

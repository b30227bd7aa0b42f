// Stand-in for the Unity engine's script lifecycle (internal): finds message methods (Awake, Start, Update, ...)
// by name on a script's type and its bases (private or public, cached per type) and calls them the way Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine {
    internal static class Lifecycle {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        /// <summary>The instance method of that name and parameter count (any visibility), most derived first.</summary>
        internal static MethodInfo Find(Type type, string name, int paramCount = 0) {
            var key = (type, name, paramCount);
            if (cache.TryGetValue(key, out var found)) return found;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            for (var t = type; t != null && found == null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                foreach (var m in t.GetMethods(flags))
                    if (m.Name == name && m.GetParameters().Length == paramCount && !m.IsGenericMethodDefinition) { found = m; break; }
            cache[key] = found;
            return found;
        }

        /// <summary>Sends a message: calls the method if the type has one; an IEnumerator result runs as a coroutine.
        /// An exception is logged and the engine goes on, as in Unity.</summary>
        internal static void Call(Object target, string name, params object[] args) {
            var m = Find(target.GetType(), name, args.Length);
            if (m == null) return;
            try {
                var result = m.Invoke(target, args.Length == 0 ? null : args);
                if (result is IEnumerator routine && target is MonoBehaviour mb) mb.StartCoroutine(routine);
            } catch (TargetInvocationException e) {
                Debug.LogException(e.InnerException ?? e);
            }
        }

        /// <summary>A component comes alive in an active object: Awake once, then OnEnable if enabled.</summary>
        internal static void Wake(Component c) {
            if (!(c is MonoBehaviour mb) || mb.destroyed) return;
            if (!mb.awoken) {
                mb.awoken = true;
                Engine.Register(mb);
                Call(mb, "Awake");
            }
            if (mb.enabledFlag && !mb.onEnableCalled && !mb.destroyed && mb.gameObjectRef.live) {
                mb.onEnableCalled = true;
                Call(mb, "OnEnable");
            }
        }

        internal static void Enable(MonoBehaviour mb) => Wake(mb);

        internal static void Disable(MonoBehaviour mb) {
            if (!mb.onEnableCalled) return;
            mb.onEnableCalled = false;
            Call(mb, "OnDisable");
        }

        /// <summary>A ScriptableObject is created or loaded.</summary>
        internal static void WakeAsset(ScriptableObject so) {
            Call(so, "Awake");
            Call(so, "OnEnable");
        }

        /// <summary>The object became active in the hierarchy: its components and its active children come alive.</summary>
        internal static void Activate(GameObject go) {
            if (Engine.DeferActivation(go)) return;
            ActivateTree(go);
        }

        static void ActivateTree(GameObject go) {
            if (!go.live) return;
            foreach (var c in go.components.ToArray()) {
                if (!go.live) return;
                Wake(c);
            }
            foreach (var child in go.transform.children.ToArray())
                if (child.parentRef == go.transform) ActivateTree(child.gameObjectRef);
        }

        /// <summary>The object became inactive in the hierarchy: OnDisable below it, and its scripts' coroutines stop.</summary>
        internal static void Deactivate(GameObject go) {
            foreach (var c in go.components.ToArray())
                if (c is MonoBehaviour mb) {
                    Disable(mb);
                    Coroutines.Stop(mb, r => true);
                }
            foreach (var child in go.transform.children.ToArray())
                Deactivate(child.gameObjectRef);
        }

        internal static void ChildrenChanged(Transform t) {
            if (t.destroyed || !t.gameObjectRef.live) return;
            foreach (var c in t.gameObjectRef.components.ToArray())
                if (c is MonoBehaviour mb && mb.enabledFlag && mb.awoken && !mb.destroyed)
                    Call(mb, "OnTransformChildrenChanged");
        }

        /// <summary>Destroys now: OnDisable, then OnDestroy (for scripts that were awake), then the object is gone.</summary>
        internal static void DestroyNow(Object obj) {
            if (obj == null) return;
            switch (obj) {
                case GameObject go: {
                    var all = new List<GameObject>();
                    Collect(go, all);
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb) { Disable(mb); Coroutines.Stop(mb, r => true); }
                    foreach (var g in all)
                        foreach (var c in g.components.ToArray())
                            if (c is MonoBehaviour mb && mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                    if (go.destroyed) return;
                    var p = go.transform.parentRef;
                    if (p != null) p.children.Remove(go.transform);
                    else Engine.RemoveRoot(go);
                    foreach (var g in all) {
                        g.MarkDestroyed();
                        foreach (var c in g.components) {
                            c.MarkDestroyed();
                            if (c is MonoBehaviour mb) Engine.Unregister(mb);
                        }
                    }
                    if (p != null) ChildrenChanged(p);
                    break;
                }
                case Transform t:
                    Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
                    break;
                case Component c: {
                    if (c is MonoBehaviour mb) {
                        Disable(mb);
                        Coroutines.Stop(mb, r => true);
                        if (mb.awoken && !mb.destroyed) Call(mb, "OnDestroy");
                        Engine.Unregister(mb);
                    }
                    c.MarkDestroyed();
                    c.gameObjectRef.components.Remove(c);
                    break;
                }
                case ScriptableObject so:
                    Call(so, "OnDisable");
                    Call(so, "OnDestroy");
                    so.MarkDestroyed();
                    break;
                default:
                    obj.MarkDestroyed();
                    break;
            }
        }

        static void Collect(GameObject go, List<GameObject> all) {
            all.Add(go);
            foreach (var child in go.transform.children) Collect(child.gameObjectRef, all);
        }
    }
}

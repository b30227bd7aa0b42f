// Stand-in for Unity's Object.Instantiate (internal): a deep copy of a GameObject with its children and components,
// their saved fields copied and references into the copied tree pointed at the copies.
using System;
using System.Collections.Generic;

namespace UnityEngine {
    /// <summary>
    /// Copies an engine object for Instantiate: Build rebuilds a GameObject (or a component's whole
    /// GameObject) and its children, recording each original object and component with its copy;
    /// only then are the components' saved fields copied, so references into the tree point at the
    /// copies; finally the root is parented or made a scene root and activated.
    /// </summary>
    internal static class Cloner {
        internal static Object Clone(Object original, Transform parent) {
            if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            switch (original) {
                case GameObject go:
                    return CloneTree(go, parent, map);
                case Component c:
                    CloneTree(c.gameObject, parent, map);
                    return map[c];
                default: {
                    var copy = (Object)Serialized.New(original.GetType());
                    map[original] = copy;
                    Serialized.CopyFields(original, copy, map);
                    copy.name = original.name + "(Clone)";
                    if (copy is ScriptableObject so) Lifecycle.WakeAsset(so);
                    return copy;
                }
            }
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<Object, Object> map) {
            var root = Build(src, map);
            foreach (var pair in new List<KeyValuePair<Object, Object>>(map))
                if (pair.Key is Component && !(pair.Key is Transform))
                    Serialized.CopyFields(pair.Key, pair.Value, map);
            root.name = src.name + "(Clone)";
            root.template = false;
            if (parent != null) {
                root.transform.parentRef = parent;
                parent.children.Add(root.transform);
                Lifecycle.ChildrenChanged(parent);
            } else {
                root.transform.localPosition = src.transform.position;
                root.transform.localRotation = src.transform.rotation;
                Engine.AddRoot(root);
            }
            if (root.live) Lifecycle.Activate(root);
            return root;
        }

        static GameObject Build(GameObject s, Dictionary<Object, Object> map) {
            var d = new GameObject(s.name, true) { self = s.self, layer = s.layer, tag = s.tag, hideFlags = s.hideFlags };
            var st = s.transform;
            if (st is RectTransform sr) {
                var dr = d.transform.BecomeRect();
                dr.pivotValue = sr.pivotValue;
                dr.sizeDelta = sr.sizeDelta;
            }
            var dt = d.transform;
            dt.localPosition = st.localPosition;
            dt.localRotation = st.localRotation;
            dt.localScale = st.localScale;
            map[s] = d;
            map[st] = dt;
            foreach (var c in s.components) {
                if (c is Transform || c.destroyed) continue;
                var nc = (Component)Serialized.New(c.GetType());
                nc.gameObjectRef = d;
                nc.hideFlags = c.hideFlags;
                if (c is Behaviour b) ((Behaviour)nc).enabledFlag = b.enabledFlag;
                d.components.Add(nc);
                map[c] = nc;
            }
            foreach (var child in st.children) {
                if (child.gameObjectRef.destroyed) continue;
                var cd = Build(child.gameObjectRef, map);
                cd.template = false;
                cd.transform.parentRef = dt;
                dt.children.Add(cd.transform);
            }
            return d;
        }
    }
}

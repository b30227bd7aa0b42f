// Stand-in for UnityEngine.Transform (Unity engine): position, rotation and scale of an object in a hierarchy,
// as plain math over the chain of parents (each level: local scale, then rotation, then translation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal Transform parentRef;
        internal List<Transform> children = new List<Transform>();
        Vector3 localPos;
        Quaternion localRot = Q(0, 0, 0, 1);
        Vector3 localScl = new Vector3(1, 1, 1);

        internal Transform() { }

        // ---- hierarchy ----

        public Transform parent {
            get { return parentRef; }
            set { SetParent(value, true); }
        }

        internal Transform root {
            get { var t = this; while (t.parentRef != null) t = t.parentRef; return t; }
        }

        public void SetParent(Transform p) => SetParent(p, true);

        public void SetParent(Transform p, bool worldPositionStays) {
            if (p == parentRef) return;
            for (var t = p; t != null; t = t.parentRef)
                if (t == this) { Debug.LogError("SetParent: a transform cannot become its own child"); return; }
            var go = gameObjectRef;
            bool wasActive = go.live;
            Vector3 wp = position, ws = lossyScale;
            Quaternion wr = rotation;
            var old = parentRef;
            if (old != null) old.children.Remove(this);
            else Engine.RemoveRoot(go);
            parentRef = p;
            if (p != null) { p.children.Add(this); go.template = false; }
            else Engine.AddRoot(go);
            if (worldPositionStays) {
                localPosition = p == null ? wp : p.InverseTransformPoint(wp);
                localRot = p == null ? wr : Mul(Inv(p.rotation), wr);
                var ps = p == null ? new Vector3(1, 1, 1) : p.lossyScale;
                localScl = new Vector3(Div(ws.x, ps.x), Div(ws.y, ps.y), Div(ws.z, ps.z));
            }
            if (old != null) Lifecycle.ChildrenChanged(old);
            if (p != null) Lifecycle.ChildrenChanged(p);
            bool nowActive = go.live;
            if (wasActive != nowActive) {
                if (nowActive) Lifecycle.Activate(go);
                else Lifecycle.Deactivate(go);
            }
        }

        public int childCount => children.Count;

        /// <summary>
        /// An index out of range throws List's ArgumentOutOfRangeException here, where Unity throws
        /// a UnityException.
        /// </summary>
        public Transform GetChild(int index) => children[index];

        /// <summary>The child at a path of names ("a/b"), active or not.</summary>
        public Transform Find(string path) {
            var t = this;
            foreach (var part in path.Split('/')) {
                Transform next = null;
                foreach (var c in t.children)
                    if (c.gameObjectRef.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public bool IsChildOf(Transform p) {
            for (var t = this; t != null; t = t.parentRef)
                if (t == p) return true;
            return false;
        }

        List<Transform> Siblings() => parentRef != null ? parentRef.children : Engine.RootTransforms(gameObjectRef);

        public int GetSiblingIndex() => parentRef != null ? parentRef.children.IndexOf(this) : Siblings().IndexOf(this);

        public void SetSiblingIndex(int index) {
            if (parentRef == null) { Engine.SetRootIndex(gameObjectRef, index); return; }
            var list = parentRef.children;
            list.Remove(this);
            list.Insert(Math.Max(0, Math.Min(index, list.Count)), this);
            Lifecycle.ChildrenChanged(parentRef);
        }

        public void SetAsFirstSibling() => SetSiblingIndex(0);

        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);

        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();

        // ---- local state ----

        public Vector3 localPosition {
            get { return localPos; }
            set { localPos = value; }
        }

        public Quaternion localRotation {
            get { return localRot; }
            set { localRot = Norm(value); }
        }

        public Vector3 localScale {
            get { return localScl; }
            set { localScl = value; }
        }

        // ---- world state ----

        public Vector3 position {
            get { return parentRef == null ? localPos : parentRef.TransformPoint(localPos); }
            set { localPos = parentRef == null ? value : parentRef.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentRef == null ? localRot : Mul(parentRef.rotation, localRot); }
            set { localRot = Norm(parentRef == null ? value : Mul(Inv(parentRef.rotation), value)); }
        }

        /// <summary>
        /// Multiplies the local scales axis by axis up the chain and ignores every rotation. Unity
        /// derives lossyScale from the world matrix, so the two differ once a rotated child sits
        /// under a parent with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale {
            get {
                var s = localScl;
                for (var t = parentRef; t != null; t = t.parentRef)
                    s = new Vector3(s.x * t.localScl.x, s.y * t.localScl.y, s.z * t.localScl.z);
                return s;
            }
        }

        public Vector3 forward => Rot(rotation, new Vector3(0, 0, 1));
        public Vector3 right => Rot(rotation, new Vector3(1, 0, 0));
        public Vector3 up => Rot(rotation, new Vector3(0, 1, 0));

        public Vector3 TransformPoint(Vector3 p) {
            for (var t = this; t != null; t = t.parentRef) {
                var s = new Vector3(p.x * t.localScl.x, p.y * t.localScl.y, p.z * t.localScl.z);
                var r = Rot(t.localRot, s);
                p = new Vector3(r.x + t.localPos.x, r.y + t.localPos.y, r.z + t.localPos.z);
            }
            return p;
        }

        public Vector3 InverseTransformPoint(Vector3 p) {
            if (parentRef != null) p = parentRef.InverseTransformPoint(p);
            var r = Rot(Inv(localRot), new Vector3(p.x - localPos.x, p.y - localPos.y, p.z - localPos.z));
            return new Vector3(Div(r.x, localScl.x), Div(r.y, localScl.y), Div(r.z, localScl.z));
        }

        /// <summary>The matrix taking world points into this transform's local space.</summary>
        public Matrix4x4 worldToLocalMatrix {
            get {
                var m = new Matrix4x4();
                var o = InverseTransformPoint(new Vector3(0, 0, 0));
                var cx = InverseTransformPoint(new Vector3(1, 0, 0));
                var cy = InverseTransformPoint(new Vector3(0, 1, 0));
                var cz = InverseTransformPoint(new Vector3(0, 0, 1));
                m.m00 = cx.x - o.x; m.m10 = cx.y - o.y; m.m20 = cx.z - o.z;
                m.m01 = cy.x - o.x; m.m11 = cy.y - o.y; m.m21 = cy.z - o.z;
                m.m02 = cz.x - o.x; m.m12 = cz.y - o.y; m.m22 = cz.z - o.z;
                m.m03 = o.x; m.m13 = o.y; m.m23 = o.z; m.m33 = 1;
                return m;
            }
        }

        public void Translate(Vector3 translation, Space relativeTo) {
            var d = relativeTo == Space.World ? translation : Rot(rotation, translation);
            var p = position;
            position = new Vector3(p.x + d.x, p.y + d.y, p.z + d.z);
        }

        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);

        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);

        public void Rotate(Vector3 eulers, Space relativeTo) {
            var e = Euler(eulers.x, eulers.y, eulers.z);
            if (relativeTo == Space.Self) localRotation = Mul(localRot, e);
            else rotation = Mul(e, rotation);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);

        // ---- RectTransform: the transform of a UI object replaces the plain one ----

        internal RectTransform BecomeRect() {
            var r = new RectTransform { gameObjectRef = gameObjectRef, parentRef = parentRef, children = children };
            r.localPos = localPos; r.localRot = localRot; r.localScl = localScl;
            foreach (var c in children) c.parentRef = r;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(this)] = r;
            gameObjectRef.components[0] = r;
            MarkDestroyed();
            return r;
        }

        // ---- quaternion math (x, y, z, w; Unity's euler order: z, then x, then y) ----

        static float Div(float a, float b) => b == 0 ? 0 : a / b;

        static Quaternion Q(float x, float y, float z, float w) {
            var q = new Quaternion();
            q.x = x; q.y = y; q.z = z; q.w = w;
            return q;
        }

        static Quaternion Norm(Quaternion q) {
            float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
            return n < 1e-12f ? Q(0, 0, 0, 1) : Q(q.x / n, q.y / n, q.z / n, q.w / n);
        }

        static Quaternion Inv(Quaternion q) => Q(-q.x, -q.y, -q.z, q.w);

        static Quaternion Mul(Quaternion a, Quaternion b) => Q(
            a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
            a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
            a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
            a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);

        static Vector3 Rot(Quaternion q, Vector3 v) {
            // v + 2w(u x v) + 2u x (u x v), u = (x, y, z)
            float tx = 2 * (q.y * v.z - q.z * v.y), ty = 2 * (q.z * v.x - q.x * v.z), tz = 2 * (q.x * v.y - q.y * v.x);
            return new Vector3(
                v.x + q.w * tx + (q.y * tz - q.z * ty),
                v.y + q.w * ty + (q.z * tx - q.x * tz),
                v.z + q.w * tz + (q.x * ty - q.y * tx));
        }

        internal static Quaternion Euler(float x, float y, float z) {
            Quaternion Axis(float deg, int axis) {
                double h = deg * Math.PI / 360.0;
                float s = (float)Math.Sin(h), c = (float)Math.Cos(h);
                return axis == 0 ? Q(s, 0, 0, c) : axis == 1 ? Q(0, s, 0, c) : Q(0, 0, s, c);
            }
            return Mul(Mul(Axis(y, 1), Axis(x, 0)), Axis(z, 2));
        }
    }
}

// Stand-in for UnityEngine.RectTransform (Unity engine): the transform of a UI object, a rectangle of sizeDelta
// around its pivot; anchoredPosition is the local position's x and y.
namespace UnityEngine {
    public sealed class RectTransform : Transform {
        internal Vector2 pivotValue = new Vector2(0.5f, 0.5f);
        Vector2 size = new Vector2(100, 100);

        internal RectTransform() { }

        public Vector2 anchoredPosition {
            get { var p = localPosition; return new Vector2(p.x, p.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 sizeDelta {
            get { return size; }
            set { size = value; }
        }

        public Rect rect => new Rect(-pivotValue.x * size.x, -pivotValue.y * size.y, size.x, size.y);
    }
}

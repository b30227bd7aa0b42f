// Stand-in for UnityEngine.RaycastHit (Unity engine): where a Physics ray met a collider.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point;
        public float distance;
        public Collider collider;

        public Transform transform
        {
            get { return collider != null ? collider.transform : null; }
        }
    }
}

// Stand-in for UnityEngine.Collider (Unity engine): the base of 3D colliders; what Physics.Raycast tests against
// is its world-space axis-aligned bounds.
namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;
        public bool isTrigger;

        /// <summary>World-space axis-aligned bounds; the base collider is a point at the transform's position.</summary>
        public virtual Bounds bounds
        {
            get { return new Bounds(transform.position, Vector3.zero); }
        }
    }
}

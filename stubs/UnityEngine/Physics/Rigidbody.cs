// Stand-in for UnityEngine.Rigidbody (Unity engine): plain state; there is no physics simulation.
namespace UnityEngine
{
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
    }
}

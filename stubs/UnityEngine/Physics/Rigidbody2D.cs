// Stand-in for UnityEngine.Rigidbody2D (Unity engine): plain state; there is no physics simulation.
namespace UnityEngine
{
    public class Rigidbody2D : Component
    {
        public float angularVelocity;
    }
}

// Stand-in for UnityEngine.HingeJoint2D (Unity engine): plain state; there is no physics simulation.
namespace UnityEngine
{
    public class HingeJoint2D : Component
    {
        public bool useMotor;
    }
}

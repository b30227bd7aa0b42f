// Stand-in for UnityEngine.EventSystems.RaycastResult (Unity UI): one hit of a raycaster.
namespace UnityEngine.EventSystems
{
    public struct RaycastResult
    {
        public GameObject gameObject { get; set; }

        // The raycaster that found the hit.
        public BaseRaycaster module;
    }
}

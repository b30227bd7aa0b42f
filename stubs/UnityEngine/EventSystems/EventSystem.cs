// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the scene's event system that event data belongs to.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // The host creates event data with `new PointerEventData(EventSystem.current)`; null when no event system is set.
        public static EventSystem current { get; set; }
    }
}

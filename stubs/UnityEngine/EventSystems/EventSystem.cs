// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the scene's event system that event data belongs to,
// and whether the pointer is over a UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // The enabled event system; the host creates event data with `new PointerEventData(EventSystem.current)`.
        public static EventSystem current { get; set; }

        // The UI object a pointer went down on and is still held on (ExecuteEvents' pointer down and up set it):
        // the stand-in's answer to what the pointer is over, as no UI is laid out on a screen here.
        internal static GameObject pressed;

        public bool IsPointerOverGameObject()
        {
            return pressed != null && pressed.activeInHierarchy;
        }

        void OnEnable()
        {
            current = this;
        }

        void OnDisable()
        {
            if (current == this)
                current = null;
            pressed = null;
        }
    }
}

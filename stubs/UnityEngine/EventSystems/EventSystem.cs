// Stand-in for UnityEngine.EventSystems.EventSystem (Unity UI): the scene's event system that event data belongs to.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        // The host creates event data with `new PointerEventData(EventSystem.current)`; null when no event system is set.
        public static EventSystem current { get; set; }

        // The UI object the pointer went down on (ExecuteEvents' pointerDown), until the pointer goes up.
        internal static GameObject pressed;

        protected virtual void OnEnable()
        {
            current = this;
        }

        protected virtual void OnDisable()
        {
            if (current == this)
                current = null;
        }

        // True while the pointer is down on a UI object, so it is not on the game's view behind it.
        public bool IsPointerOverGameObject()
        {
            return pressed != null && pressed.activeInHierarchy;
        }
    }
}

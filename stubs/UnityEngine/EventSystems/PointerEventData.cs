// Stand-in for UnityEngine.EventSystems.PointerEventData (Unity UI): the pointer's state for pointer and drag events.
namespace UnityEngine.EventSystems
{
    public class PointerEventData : BaseEventData
    {
        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        // Current pointer position in screen pixels.
        public Vector2 position { get; set; }

        // Screen position where the pointer went down.
        public Vector2 pressPosition { get; set; }

        // Whether a release now still counts as a click.
        public bool eligibleForClick { get; set; }
    }
}

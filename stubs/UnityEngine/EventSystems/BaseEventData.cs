// Stand-in for UnityEngine.EventSystems.BaseEventData (Unity UI): the data passed to every event handler.
namespace UnityEngine.EventSystems
{
    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }
}

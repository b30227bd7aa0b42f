// Stand-in for UnityEngine.EventSystems.BaseRaycaster (Unity UI): base of the components that find what lies under the pointer.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public abstract class BaseRaycaster : UIBehaviour
    {
        // Appends the hits at eventData.position, topmost first.
        public abstract void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList);
    }
}

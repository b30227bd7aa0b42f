// Stand-in for UnityEngine.UI.Selectable (Unity UI): base of the controls that take pointer input.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IPointerUpHandler
    {
        // Unity only changes the control's look here; nothing is drawn, so there is nothing to do.
        public virtual void OnPointerUp(PointerEventData eventData)
        {
        }
    }
}

// Stand-in for UnityEngine.UI.Button (Unity UI): a click calls the onClick listeners.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        // A click counts only on an active, enabled button.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (!isActiveAndEnabled)
                return;
            onClick.Invoke();
        }
    }
}

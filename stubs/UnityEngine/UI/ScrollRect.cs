// Stand-in for UnityEngine.UI.ScrollRect (Unity UI): dragging moves the content with the pointer and reports the scroll position.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        // The scrolled child; this object's own rectangle is the view.
        public RectTransform content;
        public bool horizontal = true;
        public bool vertical = true;
        // Kept as state: content is moved only while dragged, so there is no gliding after release.
        public bool inertia = true;

        public ScrollRectEvent onValueChanged = new ScrollRectEvent();

        private bool dragging;
        private Vector2 pointerStartLocal;
        private Vector2 contentStart;

        private RectTransform ViewRect => transform as RectTransform;

        private Camera EventCamera
        {
            get
            {
                Canvas canvas = GetComponentInParent<Canvas>();
                return canvas != null ? canvas.worldCamera : null;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (!isActiveAndEnabled || content == null || ViewRect == null)
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, EventCamera, out pointerStartLocal))
                return;
            contentStart = content.anchoredPosition;
            dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!dragging || !isActiveAndEnabled)
                return;
            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(ViewRect, eventData.position, EventCamera, out Vector2 pointerLocal))
                return;

            Vector2 position = contentStart + (pointerLocal - pointerStartLocal);
            Vector2 old = content.anchoredPosition;
            if (!horizontal)
                position.x = old.x;
            if (!vertical)
                position.y = old.y;
            if (position == old)
                return;
            content.anchoredPosition = position;
            onValueChanged.Invoke(NormalizedPosition());
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        // 0..1 per axis, for content whose top-left corner sits at the view's top-left at anchoredPosition zero
        // (x: 0 = left edge shown, 1 = right edge; y: 1 = top shown, 0 = bottom). 0 where the content fits the view.
        private Vector2 NormalizedPosition()
        {
            Vector2 position = content.anchoredPosition;
            float hiddenWidth = content.rect.width - ViewRect.rect.width;
            float hiddenHeight = content.rect.height - ViewRect.rect.height;
            float x = hiddenWidth > 0f ? Mathf.Clamp01(-position.x / hiddenWidth) : 0f;
            float y = hiddenHeight > 0f ? Mathf.Clamp01(1f - position.y / hiddenHeight) : 0f;
            return new Vector2(x, y);
        }
    }
}

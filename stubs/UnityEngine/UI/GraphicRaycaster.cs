// Stand-in for UnityEngine.UI.GraphicRaycaster (Unity UI): finds the graphics of its canvas under the pointer.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class GraphicRaycaster : BaseRaycaster
    {
        // Every active, enabled raycast-target graphic below this object whose rectangle holds eventData.position,
        // topmost (last drawn, i.e. last in hierarchy order) first.
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas canvas = GetComponent<Canvas>();
            Camera cam = canvas != null ? canvas.worldCamera : null;
            Graphic[] graphics = GetComponentsInChildren<Graphic>();
            for (int i = graphics.Length - 1; i >= 0; i--)
            {
                Graphic graphic = graphics[i];
                if (!graphic.raycastTarget || !graphic.isActiveAndEnabled)
                    continue;
                RectTransform rect = graphic.rectTransform;
                if (rect == null)
                    continue;
                if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rect, eventData.position, cam, out Vector2 local))
                    continue;
                Rect area = rect.rect;
                if (local.x < area.xMin || local.x > area.xMax || local.y < area.yMin || local.y > area.yMax)
                    continue;
                resultAppendList.Add(new RaycastResult { gameObject = graphic.gameObject, module = this });
            }
        }
    }
}

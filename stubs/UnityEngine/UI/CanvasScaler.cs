// Stand-in for UnityEngine.UI.CanvasScaler (Unity UI): the canvas scaling settings.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class CanvasScaler : UIBehaviour
    {
        // 0 scales by screen width, 1 by screen height.
        public float matchWidthOrHeight;
    }
}

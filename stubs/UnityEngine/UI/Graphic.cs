// Stand-in for UnityEngine.UI.Graphic (Unity UI): base of the drawn UI components; holds colour, material and raycast flag.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public Material material;

        // Whether GraphicRaycaster counts this graphic as a hit.
        public bool raycastTarget = true;

        public RectTransform rectTransform => transform as RectTransform;

        // Nothing is drawn, so the fade ends at once: the colour takes the target alpha.
        public void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            color.a = alpha;
        }
    }
}

// Stand-in for UnityEngine.UI.Image (Unity UI): a sprite graphic; holds the sprite and the fill amount (0..1).
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public Sprite sprite;

        [SerializeField] private float m_FillAmount = 1f;

        public float fillAmount
        {
            get => m_FillAmount;
            set => m_FillAmount = Mathf.Clamp01(value);
        }
    }
}

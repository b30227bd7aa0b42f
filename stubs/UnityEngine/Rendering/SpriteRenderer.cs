// Stand-in for UnityEngine.SpriteRenderer (Unity engine): holds the sprite, tint and flip; draws nothing.
namespace UnityEngine
{
    public class SpriteRenderer : Renderer
    {
        public Sprite sprite;
        public Color color = new Color(1f, 1f, 1f, 1f);
        public bool flipX;
    }
}

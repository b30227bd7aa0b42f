// Stand-in for UnityEngine.Material (Unity engine): plain shading state (tint, main texture scale/offset).
namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = new Color(1f, 1f, 1f, 1f);
        public Vector2 mainTextureScale = new Vector2(1f, 1f);
        public Vector2 mainTextureOffset;

        /// <summary>For the asset reader's placeholders.</summary>
        internal Material()
        {
        }

        /// <summary>A copy of source (Renderer.material instances the shared material this way).</summary>
        internal Material(Material source)
        {
            name = source.name;
            color = source.color;
            mainTextureScale = source.mainTextureScale;
            mainTextureOffset = source.mainTextureOffset;
        }
    }
}

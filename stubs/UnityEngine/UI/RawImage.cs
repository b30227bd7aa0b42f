// Stand-in for UnityEngine.UI.RawImage (Unity UI): a texture graphic; holds the texture.
namespace UnityEngine.UI
{
    public class RawImage : Graphic
    {
        public Texture texture;
    }
}

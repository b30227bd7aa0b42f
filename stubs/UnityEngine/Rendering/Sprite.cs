// Stand-in for UnityEngine.Sprite (Unity engine): a named image asset; the stand-in keeps no pixels, only its texture and its rectangle in it.
namespace UnityEngine
{
    public class Sprite : Object
    {
        public Texture2D texture;
        public Rect textureRect;
    }
}

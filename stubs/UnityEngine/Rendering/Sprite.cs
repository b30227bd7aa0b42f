// Stand-in for UnityEngine.Sprite (Unity engine): a named image asset; the stand-in keeps no pixels.
namespace UnityEngine
{
    public class Sprite : Object
    {
    }
}

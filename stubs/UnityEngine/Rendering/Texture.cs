// Stand-in for UnityEngine.Texture (Unity engine): the base of image assets.
namespace UnityEngine
{
    public class Texture : Object
    {
    }
}

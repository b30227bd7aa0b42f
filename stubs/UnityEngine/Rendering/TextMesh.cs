// Stand-in for UnityEngine.TextMesh (Unity engine): 3D text, here its text and character size only.
namespace UnityEngine
{
    public class TextMesh : Component
    {
        public string text = "";
        public float characterSize = 1f;
    }
}

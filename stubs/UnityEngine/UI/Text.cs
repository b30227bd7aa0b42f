// Stand-in for UnityEngine.UI.Text (Unity UI): a label; holds its string.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text = "";
    }
}

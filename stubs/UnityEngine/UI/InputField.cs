// Stand-in for UnityEngine.UI.InputField (Unity UI): an editable text field; holds its text.
namespace UnityEngine.UI
{
    public class InputField : Selectable
    {
        public string text = "";
    }
}

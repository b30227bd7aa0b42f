// Stand-in for UnityEngine.TextAsset (Unity engine): a text file under Resources; Resources.Load<TextAsset>(path)
// gives the whole of <path>.json (or <path>.txt) as its text.
namespace UnityEngine {
    public class TextAsset : Object {
        internal string content = "";

        public string text => content;
    }
}

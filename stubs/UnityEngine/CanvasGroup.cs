// Stand-in for UnityEngine.CanvasGroup (Unity UI): holds the alpha of a group of UI elements.
namespace UnityEngine
{
    public sealed class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

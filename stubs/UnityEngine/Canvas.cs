// Stand-in for UnityEngine.Canvas (Unity UI): the root of a UI; holds the camera its screen points go through (null: screen overlay).
namespace UnityEngine
{
    public sealed class Canvas : Behaviour
    {
        public Camera worldCamera;
    }
}

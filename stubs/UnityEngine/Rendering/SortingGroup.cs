// Stand-in for UnityEngine.Rendering.SortingGroup (Unity engine): the sort order shared by a renderer subtree;
// plain state.
namespace UnityEngine.Rendering
{
    public class SortingGroup : Behaviour
    {
        public int sortingOrder;
    }
}

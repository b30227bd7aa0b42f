// Stand-in for UnityEngine.Events (Unity engine): the UnityAction delegates that UnityEvent listeners are.
namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);
}

/*
 * Forwards taps to another component that handles them.
 */
using UnityEngine.EventSystems;

public class TapPasser : UnityEngine.MonoBehaviour, IClickable {
    public UnityEngine.MonoBehaviour Target;

    /// <summary>
    /// If Target is not clickable, switches it to an IClickable component on the same GameObject
    /// when there is one.
    /// </summary>
    private void OnValidate() {
        if (Target == null || Target is IClickable)
            return;
        var bb = Target.gameObject.GetComponent<IClickable>();
        if (bb != null) Target = bb as UnityEngine.MonoBehaviour;
    }

    public void OnTap() {
        if (Target != null)
            ((IClickable)Target).OnTap();
    }
}

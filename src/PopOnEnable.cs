
/// <summary>
/// Plays a pop-in scale animation on TransformTarget, or on this object when none is set, each time
/// the component is enabled. The static DoScaling is the shared helper: it returns null for a
/// missing target or size list, tweens a Billboard child when one exists (from Abs() of its scale,
/// z fixed at 1), and otherwise tweens the target from unit scale with z following x.
/// </summary>
public class PopOnEnable : UnityEngine.MonoBehaviour {
    public UnityEngine.Transform TransformTarget;

    private void Reset() { TransformTarget = transform; }
    protected virtual void OnEnable() {
        if (TransformTarget == null)
            TransformTarget = transform;
        DoScaling(TransformTarget, 0.3f,
            UnityEngine.Vector2.one * 0.2f,
            new UnityEngine.Vector2(1.1f, 0.8f),
            new UnityEngine.Vector2(0.95f, 1.1f),
            UnityEngine.Vector2.one
        );
    }
    public static TweenScaleMulti DoScaling(UnityEngine.Transform _target, float _time, params UnityEngine.Vector2[] _sizes) {
        if (_target == null || _sizes == null)
            return null;
        UnityEngine.GameObject go;
        bool b;
        UnityEngine.Vector3 original;
        var bb = _target.GetComponentInChildren<Billboard>();
        if (bb != null) {
            b = true;
            go = bb.gameObject;
            original = go.transform.localScale.Abs();
        } else {
            b = false;
            go = _target.gameObject;
            original = UnityEngine.Vector3.one;
        }
        var sz = new UnityEngine.Vector3[_sizes.Length];
        for (int i = _sizes.Length-1; i >= 0; --i) {
            UnityEngine.Vector2 v = _sizes[i];
            sz[i] = new UnityEngine.Vector3(v.x, v.y, !b ? v.x : 1);
        }
        return TweenScaleMulti.Begin(go, _time, original, sz);
    }
}

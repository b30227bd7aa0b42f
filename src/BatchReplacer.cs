/*
 * Swaps one set of child objects for another in stages. OnValidate pairs each child of Source with
 * a Target child at nearly the same world position and stores the plan in Steps: matched pairs
 * swap instantly, unmatched source children shrink away, and leftover target children pop in.
 * OnEnable restores the starting layout, and Show plays Steps in order through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;

public class BatchReplacer : BatchAnimatorBase {
    /// <summary>
    /// Disable shrinks TargetA away, Enable pops TargetA in, and Replace hides TargetA and shows
    /// TargetB at once.
    /// </summary>
    private enum StepKind { Disable, Enable, Replace, }
    [Serializable] private class Step {
        public StepKind Kind;
        public UnityEngine.Transform TargetA, TargetB;
    }
    public UnityEngine.Transform
        Source,
        Target;
    public float Time = 0.2f;
    /// <summary>
    /// Replace steps do not count; with 5, the coroutine waits Time seconds after every fifth
    /// Disable or Enable step.
    /// </summary>
    public int PausePer = 5;
    #pragma warning disable 0649
    [UnityEngine.SerializeField]
    #pragma warning restore 0649
    private List<Step> Steps = new List<Step>();

    /// <summary>
    /// Shows all direct children of Source and hides those of Target, each at unit scale, so Show
    /// starts from the untouched layout.
    /// </summary>
    private void OnEnable() {
        Source.gameObject.SetActive(true);
        Target.gameObject.SetActive(true);
        foreach (UnityEngine.Transform t in Source) {
            t.gameObject.SetActive(true);
            t.localScale = UnityEngine.Vector3.one;
        }
        foreach (UnityEngine.Transform t in Target) {
            t.gameObject.SetActive(false);
            t.localScale = UnityEngine.Vector3.one;
        }
    }
    public override UnityEngine.Coroutine Show() { return StartCoroutine(Shower()); }
    private IEnumerator Shower() {
        for (int c = 0, p = 0; c < Steps.Count; c++) {
            Step s = Steps[c];
            switch (s.Kind) {
                case StepKind.Disable:
                    var bb = s.TargetA.GetComponentInChildren<Billboard>();
                    // The scale is captured before the tween so the finish callback can put it
                    // back once the object is hidden.
                    var rest = (bb != null ? bb.transform : s.TargetA).localScale;
                    var scl = DoScaling(s.TargetA, 0.5f, 
                        UnityEngine.Vector2.one, 
                        new UnityEngine.Vector2(0.9f, 1.1f), 
                        new UnityEngine.Vector2(0.7f, 1.2f), 
                        UnityEngine.Vector2.zero
                    );
                    // scl is captured so the callback restores the scale of the object the tween
                    // actually scaled, which is the Billboard child when one exists.
                    scl.SetOnFinished(delegate {
                        s.TargetA.gameObject.SetActive(false);
                        scl.cachedTransform.localScale = rest;
                    });
                    break;
                case StepKind.Enable:
                    DoScaling(s.TargetA, 0.3f, 
                        UnityEngine.Vector2.one * 0.2f, 
                        new UnityEngine.Vector2(1.1f, 0.8f), 
                        new UnityEngine.Vector2(0.95f, 1.1f), 
                        UnityEngine.Vector2.one
                    );
                    AudioController.Play("pop", s.TargetA.position);
                    break;
                case StepKind.Replace:
                    s.TargetA.gameObject.SetActive(false);
                    s.TargetB.gameObject.SetActive(true);
                    // Cancels the increment below, so instant swaps never cause a pause.
                    p--;
                    break;
            }
            if (++p >= PausePer) {
                p = 0;
                yield return new UnityEngine.WaitForSeconds(Time);
            }
        }
    }

    /// <summary>
    /// Tweens a Billboard child when _target has one, starting from Abs() of its scale with z held
    /// at 1; otherwise it tweens _target from one with z following x, so (1.1, 0.8) gives (1.1,
    /// 0.8, 1.1).
    /// </summary>
    private TweenScaleMulti DoScaling(UnityEngine.Transform _target, float _time, params UnityEngine.Vector2[] _sizes) {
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
    
	/// <summary>
	/// Rebuilds Steps from scratch on each validation; if Source or Target is unset, the plan stays
	/// empty.
	/// </summary>
	private void OnValidate() {
        Steps.Clear();
        if (Source == null || Target == null) return;
        // Copied into lists so that a matched Target child is removed and never paired twice.
        var src = new List<UnityEngine.Transform>(Source.transform.childCount);
        foreach (UnityEngine.Transform t in Source.transform)
            src.Add(t);
        var dst = new List<UnityEngine.Transform>(Target.transform.childCount);
        foreach (UnityEngine.Transform t in Target.transform)
            dst.Add(t);
        foreach (UnityEngine.Transform t in src) {
            var s = new Step();
            Steps.Add(s);
            var pos = t.position;
            // The first remaining Target child within squared distance 0.02, about 0.14 units,
            // counts as the same spot.
            var img = dst.Find(t2 => (
                t2.position - pos
            ).sqrMagnitude <= 0.02f);
            if (img == null) {
                s.Kind = StepKind.Disable;
                s.TargetA = t;
            } else {
                s.Kind = StepKind.Replace;
                s.TargetA = t;
                s.TargetB = img;
                dst.Remove(img);
            }
        }
        // Target children left unmatched become Enable steps, played after all source steps.
        foreach (UnityEngine.Transform t in dst)
            Steps.Add(new Step { Kind = StepKind.Enable, TargetA = t });
	}
}

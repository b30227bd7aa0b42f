/*
 * Reveals a list of objects one after another with a pop animation and sound, then reports
 * completion. OnEnable hides every target, Show starts the coroutine, and after the last target
 * OnFinish receives this component. Reset fills Targets from the direct children.
 */
using System;
using System.Collections;

public class BatchShower : BatchAnimatorBase {
    public Action<BatchShower> OnFinish;

    public UnityEngine.GameObject[] Targets;
    public float Time = 0.2f;
    public int PausePer = 5;

    public override UnityEngine.GameObject[] GetTargets() { return Targets; }

    public override UnityEngine.Coroutine Show() { return StartCoroutine(Shower()); }

    private void OnEnable() {
        foreach (var t in Targets)
            t.SetActive(false);
    }
    private IEnumerator Shower() {
        // One wait object is reused for every pause, since Time is read once when the coroutine
        // starts.
        var wait = new UnityEngine.WaitForSeconds(Time);
        // Pauses Time seconds after every PausePer targets; with PausePer 5 and 12 targets, it
        // waits after the fifth and the tenth.
        for (int i = 0, p = 0; i < Targets.Length; i++) {
            var target = Targets[i];
            var bb = target.GetComponentInChildren<Billboard>();
            UnityEngine.GameObject go;
            bool b;
            UnityEngine.Vector3 original;
            // A Billboard child is scaled instead of the target, from Abs() of its own scale with
            // z kept at 1; otherwise the target scales from one in all three axes.
            if (bb != null) {
                b = true;
                go = bb.gameObject;
                original = go.transform.localScale.Abs();
            } else {
                b = false;
                go = target.transform.gameObject;
                original = UnityEngine.Vector3.one;
            }
            target.SetActive(true);
            if (!b)
                TweenScaleMulti.Begin(go, 0.3f, 
                    UnityEngine.Vector3.one, 
                    UnityEngine.Vector3.one * 0.2f, 
                    new UnityEngine.Vector3(1.1f, 0.8f, 1.1f), 
                    new UnityEngine.Vector3(0.95f, 1.1f, 0.95f), 
                    UnityEngine.Vector3.one
                );
            else TweenScaleMulti.Begin(go, 0.3f,
                original,
                new UnityEngine.Vector3(0.2f, 0.2f, 1),
                new UnityEngine.Vector3(1.1f, 0.8f, 1),
                new UnityEngine.Vector3(0.95f, 1.1f, 1),
                UnityEngine.Vector3.one
            );
            AudioController.Play("pop", target.transform.position);
            if (++p >= PausePer) {
                p = 0;
                yield return wait;
            }
        }
        Extensions.Execute(OnFinish, this);
    }

    private void Reset() {
        Targets = new UnityEngine.GameObject[transform.childCount];
        for (int i = transform.childCount-1; i >= 0; --i)
            Targets[i] = transform.GetChild(i).gameObject;
    }
}

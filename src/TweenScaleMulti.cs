using System;
using UnityEngine;

/// <summary>
/// Scales its object through a row of stages in the given time, each stage a multiple of the
/// original scale, e.g. a pop: 0.2, 1.1, 0.95, 1. It turns itself off when done, like the other
/// tweeners, so `enabled` tells whether it still runs.
/// </summary>
public class TweenScaleMulti : MonoBehaviour
{
    public Vector3[] Stages = { Vector3.one };
    public float duration = 1f;
    /// <summary>
    /// The scale the stages multiply.
    /// </summary>
    public Vector3 original = Vector3.one;

    private float factor;
    private Action onFinished;
    private Transform mTrans;

    public Transform cachedTransform
    {
        get
        {
            if (mTrans == null) mTrans = transform;
            return mTrans;
        }
    }

    /// <summary>
    /// Starts (or restarts) the tween of _go from the first stage to the last and returns it.
    /// </summary>
    public static TweenScaleMulti Begin(GameObject _go, float _duration, Vector3 _original, params Vector3[] _stages)
    {
        return Begin<TweenScaleMulti>(_go, _duration, _original, _stages);
    }

    /// <summary>
    /// Uses the tweener of exactly type T on _go, adding one when there is none.
    /// </summary>
    protected static T Begin<T>(GameObject _go, float _duration, Vector3 _original, Vector3[] _stages) where T : TweenScaleMulti
    {
        T tween = null;
        foreach (TweenScaleMulti t in _go.GetComponents<TweenScaleMulti>())
        {
            if (t.GetType() == typeof(T))
            {
                tween = (T)t;
                break;
            }
        }
        if (tween == null)
            tween = _go.AddComponent<T>();
        tween.duration = _duration;
        tween.original = _original;
        tween.Stages = _stages != null && _stages.Length > 0 ? _stages : new[] { Vector3.one };
        tween.onFinished = null;
        tween.ResetToBeginning();
        tween.PlayForward();
        return tween;
    }

    /// <summary>
    /// Called once when the tween reaches its last stage; replaces an earlier callback.
    /// </summary>
    public void SetOnFinished(Action _onFinished)
    {
        onFinished = _onFinished;
    }

    public void ResetToBeginning()
    {
        factor = 0f;
        Apply(0f);
    }

    public void PlayForward()
    {
        enabled = true;
    }

    protected virtual void Update()
    {
        factor = duration > 0f ? factor + Time.deltaTime / duration : 1f;
        if (factor < 1f)
        {
            Apply(factor);
            return;
        }
        Apply(1f);
        OnEnd();
    }

    /// <summary>
    /// The end of one run: the tween stops and tells its callback.
    /// </summary>
    protected virtual void OnEnd()
    {
        enabled = false;
        Action callback = onFinished;
        if (callback != null)
            callback();
    }

    /// <summary>
    /// The scale at _k (0..1) of the way: the stages are spread evenly over the time.
    /// </summary>
    protected void Apply(float _k)
    {
        int last = Stages.Length - 1;
        Vector3 stage;
        if (last <= 0)
        {
            stage = Stages.Length == 1 ? Stages[0] : Vector3.one;
        }
        else
        {
            float position = Mathf.Clamp01(_k) * last;
            int i = Mathf.Min((int)position, last - 1);
            stage = Vector3.Lerp(Stages[i], Stages[i + 1], position - i);
        }
        cachedTransform.localScale = Vector3.Scale(original, stage);
    }
}

using UnityEngine;

/// <summary>
/// A squash-and-stretch that loops through its stages until stopped, for buildings that wobble
/// while they wait for a tap.
/// </summary>
public class TweenScaleDisney : TweenScaleMulti
{
    public new static TweenScaleDisney Begin(GameObject _go, float _duration, Vector3 _original, params Vector3[] _stages)
    {
        return Begin<TweenScaleDisney>(_go, _duration, _original, _stages);
    }

    /// <summary>
    /// Stops the wobble of _go and puts back its original scale.
    /// </summary>
    public static void Stop(GameObject _go)
    {
        if (_go == null)
            return;
        TweenScaleDisney tween = _go.GetComponent<TweenScaleDisney>();
        if (tween == null || !tween.enabled)
            return;
        tween.enabled = false;
        tween.cachedTransform.localScale = tween.original;
    }

    /// <summary>
    /// Each run ends where the next begins.
    /// </summary>
    protected override void OnEnd()
    {
        ResetToBeginning();
    }
}

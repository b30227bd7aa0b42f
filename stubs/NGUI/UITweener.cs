// Stand-in for NGUI's UITweener (the tween base class of the NGUI UI toolkit): a behaviour that moves a
// factor from 0 to 1 (forward) or 1 to 0 (reverse) over `duration` seconds of the engine's time, after an
// optional `delay`, eases it by `method`, hands the value to the subclass, and when the end is reached
// disables itself and runs every delegate in `onFinished` (each time a play reaches its end).
using System.Collections.Generic;
using UnityEngine;

public abstract class UITweener : MonoBehaviour {
    public enum Method {
        Linear,
        EaseInOut,
        BounceIn,
    }

    public Method method = Method.Linear;
    public float duration = 1f;
    public float delay = 0f;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    float factor;
    bool forward = true;
    bool playStarted;
    float delayLeft;

    /// <summary>Forward while playing (or last played) towards 1, Reverse towards 0.</summary>
    public AnimationOrTween.Direction direction {
        get { return forward ? AnimationOrTween.Direction.Forward : AnimationOrTween.Direction.Reverse; }
    }

    public void PlayForward() {
        Play(true);
    }

    public void PlayReverse() {
        Play(false);
    }

    /// <summary>Plays on from the current factor towards the end of the given direction.</summary>
    public void Play(bool forward) {
        this.forward = forward;
        if (!enabled)
            playStarted = false;
        enabled = true;
    }

    /// <summary>Puts the tween back at the start of its current direction and applies that value; the delay
    /// counts again on the next play.</summary>
    public void ResetToBeginning() {
        playStarted = false;
        factor = forward ? 0f : 1f;
        Sample(factor, false);
    }

    /// <summary>Replaces every finished delegate with the one given.</summary>
    public void SetOnFinished(EventDelegate del) {
        if (onFinished == null)
            onFinished = new List<EventDelegate>();
        onFinished.Clear();
        onFinished.Add(del);
    }

    void Update() {
        var dt = Time.deltaTime;
        if (!playStarted) {
            playStarted = true;
            delayLeft = delay;
        }
        if (delayLeft > 0f) {
            delayLeft -= dt;
            if (delayLeft > 0f)
                return;
            dt = -delayLeft;
            delayLeft = 0f;
        }

        var step = duration > 0f ? dt / duration : 1f;
        factor += forward ? step : -step;
        var finished = forward ? factor >= 1f : factor <= 0f;
        factor = Mathf.Clamp01(factor);
        Sample(factor, finished);
        if (!finished)
            return;

        enabled = false;
        if (onFinished == null)
            return;
        // A delegate may replace the list or play the tween again, so the list as it was is run.
        foreach (var del in onFinished.ToArray()) {
            if (del != null)
                del.Execute();
        }
    }

    void Sample(float factor, bool isFinished) {
        OnUpdate(Ease(factor), isFinished);
    }

    float Ease(float t) {
        switch (method) {
            case Method.EaseInOut:
                return t * t * (3f - 2f * t);
            case Method.BounceIn:
                return 1f - BounceOut(1f - t);
            default:
                return t;
        }
    }

    /// <summary>A ball dropped from 1 that bounces three times, each bounce lower, and rests at 1 at t = 1.</summary>
    static float BounceOut(float t) {
        const float k = 7.5625f;
        if (t < 1f / 2.75f)
            return k * t * t;
        if (t < 2f / 2.75f) {
            t -= 1.5f / 2.75f;
            return k * t * t + 0.75f;
        }
        if (t < 2.5f / 2.75f) {
            t -= 2.25f / 2.75f;
            return k * t * t + 0.9375f;
        }
        t -= 2.625f / 2.75f;
        return k * t * t + 0.984375f;
    }

    /// <summary>Applies the eased factor (0 = from, 1 = to) to what the tween drives.</summary>
    protected abstract void OnUpdate(float factor, bool isFinished);
}

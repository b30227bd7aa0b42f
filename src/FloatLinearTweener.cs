using System;
using UnityEngine;

/// <summary>
/// Moves a float between from and to at a steady speed, one speed each way, telling a callback
/// each new value and another one when an end is reached.
/// </summary>
public class FloatLinearTweener : MonoBehaviour
{
    public float from;
    public float to = 1f;
    /// <summary>
    /// Units per second towards to and back towards from.
    /// </summary>
    public float speedForward = 1f;
    public float speedReverse = 1f;
    /// <summary>
    /// True while playing towards to.
    /// </summary>
    public bool direction = true;

    private float current;
    private Action<float> onUpdate;
    private Action<bool> onFinished;

    public float value
    {
        get { return current; }
        set
        {
            current = value;
            if (onUpdate != null)
                onUpdate(current);
        }
    }

    /// <summary>
    /// Sets the start value, the ends, the two speeds and the callbacks; the tweener rests until
    /// played. onFinished gets the direction that just ended.
    /// </summary>
    public void Set(float _value, float _from, float _to, float _speedForward, float _speedReverse, Action<float> _onUpdate, Action<bool> _onFinished)
    {
        from = _from;
        to = _to;
        speedForward = _speedForward;
        speedReverse = _speedReverse;
        onUpdate = _onUpdate;
        onFinished = _onFinished;
        value = _value;
        enabled = false;
    }

    public void ResetToBeginning()
    {
        direction = true;
        value = from;
    }

    public void PlayForward()
    {
        direction = true;
        enabled = true;
    }

    public void PlayReverse()
    {
        direction = false;
        enabled = true;
    }

    private void Update()
    {
        float target = direction ? to : from;
        float speed = direction ? speedForward : speedReverse;
        float step = speed * Time.deltaTime;
        value = Mathf.Abs(target - current) <= step ? target : current + Mathf.Sign(target - current) * step;
        if (current != target)
            return;
        enabled = false;
        if (onFinished != null)
            onFinished(direction);
    }
}

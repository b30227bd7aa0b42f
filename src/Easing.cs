using UnityEngine;

/// <summary>
/// Easing curves: each one goes from _start (at _value 0) to _end (at _value 1) with its own
/// shape.
/// </summary>
public static class Easing
{
    public delegate float EaseFunction(float _start, float _end, float _value);

    public static float easeOutCubic(float _start, float _end, float _value)
    {
        float c = _end - _start;
        _value -= 1f;
        return c * (_value * _value * _value + 1f) + _start;
    }

    public static float easeInOutCirc(float _start, float _end, float _value)
    {
        float c = _end - _start;
        _value *= 2f;
        if (_value < 1f)
            return -c * 0.5f * (Mathf.Sqrt(1f - _value * _value) - 1f) + _start;
        _value -= 2f;
        return c * 0.5f * (Mathf.Sqrt(1f - _value * _value) + 1f) + _start;
    }

    /// <summary>
    /// Goes a little past both ends before settling.
    /// </summary>
    public static float easeInOutBack(float _start, float _end, float _value)
    {
        const float overshoot = 1.70158f * 1.525f;
        float c = _end - _start;
        _value *= 2f;
        if (_value < 1f)
            return c * 0.5f * (_value * _value * ((overshoot + 1f) * _value - overshoot)) + _start;
        _value -= 2f;
        return c * 0.5f * (_value * _value * ((overshoot + 1f) * _value + overshoot) + 2f) + _start;
    }

    /// <summary>
    /// Reaches the end and bounces on it three times, lower each time.
    /// </summary>
    public static float easeOutBounce(float _start, float _end, float _value)
    {
        float c = _end - _start;
        if (_value < 1f / 2.75f)
            return c * (7.5625f * _value * _value) + _start;
        if (_value < 2f / 2.75f)
        {
            _value -= 1.5f / 2.75f;
            return c * (7.5625f * _value * _value + 0.75f) + _start;
        }
        if (_value < 2.5f / 2.75f)
        {
            _value -= 2.25f / 2.75f;
            return c * (7.5625f * _value * _value + 0.9375f) + _start;
        }
        _value -= 2.625f / 2.75f;
        return c * (7.5625f * _value * _value + 0.984375f) + _start;
    }

    /// <summary>
    /// Shoots past the end and swings around it with a fading spring.
    /// </summary>
    public static float easeOutElastic(float _start, float _end, float _value)
    {
        if (_value <= 0f) return _start;
        if (_value >= 1f) return _end;
        const float period = 0.3f;
        float c = _end - _start;
        return c * Mathf.Pow(2f, -10f * _value) * Mathf.Sin((_value - period / 4f) * (2f * Mathf.PI) / period) + c + _start;
    }

    /// <summary>
    /// A spring that winds up around the start and settles around the end.
    /// </summary>
    public static float easeInOutElastic(float _start, float _end, float _value)
    {
        if (_value <= 0f) return _start;
        if (_value >= 1f) return _end;
        const float period = 0.3f * 1.5f;
        float c = _end - _start;
        _value = _value * 2f - 1f;
        float wave = Mathf.Sin((_value - period / 4f) * (2f * Mathf.PI) / period);
        if (_value < 0f)
            return -0.5f * c * Mathf.Pow(2f, 10f * _value) * wave + _start;
        return 0.5f * c * Mathf.Pow(2f, -10f * _value) * wave + c + _start;
    }
}

using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A progress bar: the fill image shows value (0..1). SetAnimated slides to a new value.
/// </summary>
public class MainSlider : MonoBehaviour
{
    [SerializeField] private Image fill;

    private float current;
    private Coroutine slide;

    /// <summary>
    /// Setting the value stops a running slide.
    /// </summary>
    public float value
    {
        get { return current; }
        set
        {
            StopAnimation();
            Show(value);
        }
    }

    /// <summary>
    /// Slides from the value shown to _value in _time seconds along _ease. The value reads the
    /// target at once.
    /// </summary>
    public void SetAnimated(float _value, float _time, Easing.EaseFunction _ease)
    {
        StopAnimation();
        float start = fill != null ? fill.fillAmount : current;
        current = Mathf.Clamp01(_value);
        if (_time <= 0f || !gameObject.activeInHierarchy)
        {
            Show(_value);
            return;
        }
        slide = StartCoroutine(Slide(start, current, _time, _ease));
    }

    private IEnumerator Slide(float _from, float _to, float _time, Easing.EaseFunction _ease)
    {
        for (float t = 0f; t < _time; t += Time.deltaTime)
        {
            float k = t / _time;
            if (fill != null)
                fill.fillAmount = _ease != null ? _ease(_from, _to, k) : Mathf.Lerp(_from, _to, k);
            yield return null;
        }
        Show(_to);
        slide = null;
    }

    private void StopAnimation()
    {
        if (slide == null)
            return;
        StopCoroutine(slide);
        slide = null;
    }

    private void Show(float _value)
    {
        current = Mathf.Clamp01(_value);
        if (fill != null)
            fill.fillAmount = current;
    }
}

using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A dark frame around the screen that fades in behind popups such as the drop window.
/// </summary>
public class GUIVignette : MonoBehaviour
{
    private static GUIVignette instance;

    [SerializeField] private Image image;

    private float target;
    private float speed;

    private void Awake()
    {
        instance = this;
        SetAlpha(0f);
    }

    /// <summary>
    /// Fades in at _speed alpha per second.
    /// </summary>
    public static void Show(float _speed)
    {
        if (instance != null) instance.FadeTo(1f, _speed);
    }

    public static void Hide(float _speed)
    {
        if (instance != null) instance.FadeTo(0f, _speed);
    }

    private void FadeTo(float _target, float _speed)
    {
        target = _target;
        speed = _speed;
        if (_target > 0f) image.enabled = true;
    }

    private void Update()
    {
        float alpha = image.color.a;
        float step = speed * Time.deltaTime;
        SetAlpha(Mathf.Abs(target - alpha) <= step ? target : alpha + Mathf.Sign(target - alpha) * step);
    }

    private void SetAlpha(float _alpha)
    {
        Color color = image.color;
        color.a = _alpha;
        image.color = color;
        // A fully faded vignette is turned off so it does not take taps.
        image.enabled = _alpha > 0f || target > 0f;
    }
}

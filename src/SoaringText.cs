using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A short message that floats up over the screen and fades out, such as "level 5 needed". A new
/// message replaces the one shown.
/// </summary>
public class SoaringText : MonoBehaviour
{
    public static SoaringText instance;

    /// <summary>
    /// Raised when a message goes, by time, by Hide or by being replaced.
    /// </summary>
    public event Action hideMessage;

    [SerializeField] private Text label;
    [SerializeField] private float showTime = 2f;
    /// <summary>
    /// How far the label rises per second.
    /// </summary>
    [SerializeField] private float riseSpeed = 40f;

    private Vector3 startPosition;
    private Coroutine routine;

    private void Awake()
    {
        instance = this;
        startPosition = label.transform.localPosition;
        label.gameObject.SetActive(false);
    }

    public void Init(string _text)
    {
        Show(_text, showTime);
    }

    /// <summary>
    /// "Level N needed"; the message stays _extraTime seconds longer than a plain one.
    /// </summary>
    public void Init(int _level, float _extraTime = 0f)
    {
        Show(string.Format(Language.Get("Level_needed"), _level), showTime + _extraTime);
    }

    public void Hide()
    {
        if (routine == null)
            return;
        StopCoroutine(routine);
        Finish();
    }

    private void Show(string _text, float _time)
    {
        Hide();
        label.text = _text;
        label.transform.localPosition = startPosition;
        Color color = label.color;
        color.a = 1f;
        label.color = color;
        label.gameObject.SetActive(true);
        routine = StartCoroutine(Soar(_time));
    }

    private IEnumerator Soar(float _time)
    {
        // The last quarter of the time fades the label out.
        float fadeTime = _time * 0.25f;
        for (float t = 0f; t < _time; t += Time.deltaTime)
        {
            label.transform.localPosition = startPosition + Vector3.up * (riseSpeed * t);
            if (t > _time - fadeTime)
            {
                Color color = label.color;
                color.a = (_time - t) / fadeTime;
                label.color = color;
            }
            yield return null;
        }
        Finish();
    }

    private void Finish()
    {
        routine = null;
        label.gameObject.SetActive(false);
        if (hideMessage != null)
            hideMessage();
    }
}

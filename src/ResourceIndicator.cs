using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A counter of the interface showing how much of an item the current player has. It pulses when
/// the count changes and gives a bigger pulse when the flying drops reach it.
/// </summary>
public class ResourceIndicator : MonoBehaviour
{
    /// <summary>
    /// The item counted; below 0 the counter is driven only from outside.
    /// </summary>
    public int ItemId = -1;
    public Text label;
    [SerializeField] private float pulseScale = 1.15f;
    [SerializeField] private float pulseTime = 0.2f;
    [SerializeField] private float finalPulseScale = 1.3f;

    private int shown = int.MinValue;
    private Coroutine pulseRoutine;

    protected virtual void Update()
    {
        var player = Mimenia.SDK.Player.Current;
        if (ItemId < 0 || player == null)
            return;
        int count = player.Items.ItemCount(ItemId);
        if (count == shown)
            return;
        // The first value is shown without a pulse.
        bool changed = shown != int.MinValue;
        Show(count);
        if (changed)
            Pulse();
    }

    /// <summary>
    /// Shows a value now, as when the drops of a particle flight arrive.
    /// </summary>
    public void Show(int _value)
    {
        shown = _value;
        SetValue(_value);
    }

    protected virtual void SetValue(int value)
    {
        label.text = value.ToString();
    }

    public virtual void Pulse()
    {
        Play(PulseRoutine(pulseScale, pulseTime));
    }

    /// <summary>
    /// The end of a pulse; subclasses restore what they changed for it.
    /// </summary>
    public virtual void ColorTweenerOnFinished()
    {
    }

    public virtual void FinalPulse()
    {
        FinalPulse(pulseTime * 2f);
    }

    public void FinalPulse(float _time)
    {
        Play(PulseRoutine(finalPulseScale, _time));
    }

    /// <summary>
    /// _count big pulses one after another.
    /// </summary>
    public void FinalPulseAnimation(int _count)
    {
        Play(FinalPulses(_count));
    }

    private void Play(IEnumerator _routine)
    {
        if (!gameObject.activeInHierarchy)
            return;
        if (pulseRoutine != null)
        {
            StopCoroutine(pulseRoutine);
            transform.localScale = Vector3.one;
        }
        pulseRoutine = StartCoroutine(_routine);
    }

    private IEnumerator FinalPulses(int _count)
    {
        for (int i = 0; i < _count; i++)
            yield return PulseRoutine(finalPulseScale, pulseTime * 2f);
    }

    /// <summary>
    /// Grows to _scale in the first half of _time and shrinks back in the second.
    /// </summary>
    private IEnumerator PulseRoutine(float _scale, float _time)
    {
        for (float t = 0f; t < _time; t += Time.deltaTime)
        {
            float k = 1f - Mathf.Abs(t / _time * 2f - 1f);
            transform.localScale = Vector3.one * Mathf.Lerp(1f, _scale, k);
            yield return null;
        }
        transform.localScale = Vector3.one;
        ColorTweenerOnFinished();
    }
}

/*
 * Drives a progress bar by setting a RectTransform's width to a clamped fraction of the width
 * measured in Awake. The change is applied at once, or eased over about one second by a coroutine.
 */
using System.Collections;

using UnityEngine;

public class UIOrderRewardProgress : MonoBehaviour
{


    public RectTransform ProgressSlider;

    private float _currentValue;

    private float fullWidth;

    private float fullHeight;

    private void Awake()
    {
        fullWidth = ProgressSlider.rect.width;
        fullHeight = ProgressSlider.rect.height;
    }

    public void SetProgress(float _percentage)
    {
        _percentage = Mathf.Clamp01(_percentage);
        _currentValue = _percentage;
        ProgressSlider.sizeDelta = new Vector2(_percentage * fullWidth, fullHeight);
    }

    public Coroutine FillAnimated(float _from, float _to)
    {
        return StartCoroutine(RFillAnimated(_from, _to));
    }

    public Coroutine FillAnimated(float _to)
    {
        return FillAnimated(_currentValue, _to);
    }

    private IEnumerator RFillAnimated(float _from, float _to)
    {
        // i grows by frame time, so the tween lasts about one second; the final SetProgress then
        // lands exactly on _to.
        for (float i = 0f; i < 1f; i += Time.deltaTime)
        {
            SetProgress(Easing.easeOutCubic(_from, _to, i));
            yield return null;
        }
        SetProgress(_to);
    }
}

/*
 * Animates a number and its bar toward a target. Setting Value stops any running animation and
 * starts a coroutine that waits a frame and the optional timeout. It then steps cCount from its
 * current value to the target, calling SetValue each step and AnimationFinish at the end.
 * SetWithoutAnimation jumps straight to the value. Subclasses change the display through SetValue
 * and react to the end through AnimationFinish.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class UIValueSlider : MonoBehaviour
{
    [SerializeField]
    protected Text countText;
    [SerializeField]
    protected MainSlider slider;
    [SerializeField]
    private float timeout;
    [SerializeField]
    private float durationAddMultiplier;

    private const float UPDATE_DELTA_TIME = 0.015f;

    protected int newval;
    protected int cCount = 0;
    protected int maxValue;

    public bool showAsPercentage;

    protected virtual void AnimationFinish()
    {
        StopAllCoroutines();
    }

    public virtual int Value
    {
        get
        {
            return cCount;
        }
        set
        {
            newval = value;
            StopAllCoroutines();
            this.StartCoroutineSafe(UpdateAnimation());
        }
    }

    public void SetWithoutAnimation(int newCount, int maxValue)
    {
        StopAllCoroutines();
        this.maxValue = maxValue;
        cCount = newCount;
        SetValue(newCount);
    }

    private float AnimationDurationByCount(int countToUpdate)
    {
        if (countToUpdate < 1000) return 0.15f;
        else if (countToUpdate < 10000) return 0.25f;
        else return 0.5f;
    }
    IEnumerator UpdateAnimation()
    {
        float timer = 0;
        float start = cCount;
        float end = newval;
        // A change of 500 takes 0.15 s; with durationAddMultiplier 1 it takes 0.3 s.
        float animDuration = AnimationDurationByCount(Mathf.Abs(cCount - newval)) * (1 + durationAddMultiplier);

        yield return new WaitForEndOfFrame();

        if (timeout > 0)    yield return new WaitForSeconds(timeout);

        while (timer <= 1)
        {
            // At 0.3 s each step adds 0.05. Mathf.Lerp clamps the last overshoot past 1, so the
            // loop ends exactly on the target.
            timer += UPDATE_DELTA_TIME / animDuration;
            cCount = (int)Mathf.Lerp(start, end, timer);
            cCount = cCount >= 0 ? cCount : 0;
            SetValue(cCount);
            yield return new WaitForSeconds(UPDATE_DELTA_TIME);
        }

        AnimationFinish();
    }

    virtual protected void SetValue(int _value)
    {
        // A non-positive maximum shows a full bar with the bare number. With showAsPercentage,
        // 0.456 prints as 46%.
        if (maxValue > 0)
        {
            float barValue = Mathf.Clamp01((float)_value / (float)maxValue);
            slider.value = barValue;
            if(showAsPercentage)
                countText.text = (barValue*100f).ToString("##0") + "%";
            else
                countText.text = _value + "/" + maxValue;
        }
        else
        {
            slider.value = 1f;
            countText.text = _value.ToString();
        }
    }
}

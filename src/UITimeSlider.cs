using Mimenia.SDK.Tools;
using UnityEngine;

public class UITimeSlider : UIValueSlider
{
    protected override void SetValue(int _value)
    {
        // The bar shows elapsed time: maxValue 60 and _value 15 give (60 - 15) / 60 = 0.75.
        float barValue = Mathf.Clamp01((float)(maxValue - _value) / (float)maxValue);
        slider.value = barValue;
        countText.text = Clocks.SecToTime(_value);
    }
}

/*
 * Resource indicator that shows a value against the player's population, as in "12/20". It tints
 * the label with the bad color during pulses and restores white when the color tween finishes.
 */
using UnityEngine.UI;
using UnityEngine;
using Mimenia.SDK;

public class WorkPeopleIndicator : ResourceIndicator
{
    protected override void SetValue(int value)
    {
        label.text = value + "/" + Mimenia.SDK.Player.Current.Population.Value;
    }

    public override void Pulse()
    {
        label.color = GUIItem.BadColor;
        base.Pulse();
    }

    public override void ColorTweenerOnFinished()
    {
        label.color = Color.white;
        base.ColorTweenerOnFinished();
    }

    public override void FinalPulse()
    {
        label.color = GUIItem.BadColor;
        FinalPulse(0.3f);
    }
}

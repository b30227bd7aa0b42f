/*
 * Sets whether the owning tutorial counts as weak, meaning it does not block game saving, and then
 * completes at once.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSetWeak : TutorialAction
{
    public       bool IsWeak = true;
    public const string Name = "Misc/SetWeak";
    public const string Description = "Слабые туториалы не препятствуют сохранению игры.";


    protected override void Begin()
    {
        Owner.IsWeak = IsWeak;
        Complete();
    }
}

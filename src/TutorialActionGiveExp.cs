/*
 * Grants experience to the current player in one of five ways and can wait for the experience
 * counter animation before completing. Begin works out the amount and adds it as an item. It then
 * either completes or subscribes WaitForEnd to the static animation event, and End removes that
 * subscription.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionGiveExp : TutorialAction
{
    public enum Type
    {
        ExactValue,
        ToLevel,
        ToNextLevel,
        ToPercentage,
        ToExactValue
    }

    public const string Name = "Player/GiveEXP";
    public int GiveExp;
    public Type GiveType = Type.ToNextLevel;
    /// <summary>
    /// Only read by ToLevel.
    /// </summary>
    public int Level = -1;
    public bool WaitForAnim = true;

    #region Tutorial

    protected override void Begin()
    {
        int exp = 0;
        switch (GiveType)
        {
            case Type.ToLevel:
                exp = _PlayerExperience.ExpNeedToLevel(Player.Current, Level);
                break;
            case Type.ToNextLevel:
                exp = _PlayerExperience.ExpNeedToLevel(Player.Current);
                break;
            case Type.ToPercentage:
                // Aims at a percentage of the next level's total. With 300 still needed, 700 held
                // and GiveExp 50, round(1000*0.5)-700 = -200, so nothing is given.
                exp =
                    Mathf.RoundToInt((_PlayerExperience.ExpNeedToLevel(Player.Current) + (int) Player.Current.Items.Experience.Count)*
                                     (GiveExp/100f)) - (int) Player.Current.Items.Experience.Count;
                break;
            case Type.ToExactValue:
                // With 700 held and GiveExp 1000, this gives 300.
                exp = GiveExp - (int) Player.Current.Items.Experience.Count;
                break;
            default:
                exp += GiveExp;
                break;
        }

        // Zero or negative amounts give nothing and complete at once, without subscribing to the
        // animation.
        if (exp > 0)
        {
            Player.Current.Items.AddItem(ItemDatabase.instance.expId, exp, null, StatisticTag.TUTORIAL, ProcessMethod.Immediate, DisplayType.Normal);    
        }
        else
        {
            Complete();
            return;
        }

        if (WaitForAnim)
        {
            UIItemCountSlider.OnAnimationEnd += WaitForEnd;
        }
        else
            Complete();
    }

    /// <summary>
    /// Other item animations are ignored, and only the experience item's animation ends the step.
    /// </summary>
    private void WaitForEnd(Item _i)
    {
        if (_i.id == ItemDatabase.instance.expId)
        {
            Complete();
        }
    }

    protected override void End()
    {
        if (WaitForAnim)
        {
            UIItemCountSlider.OnAnimationEnd -= WaitForEnd;
        }
    }
    #endregion
}

/*
 * Sets Reverted on the UnitAppearance of every target to IsReversed, and targets without one are
 * left as they are.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionReverseUnit : TutorialAction
{
    public const string Name = "Visual/ReverseUnit";
    public bool IsReversed = true;

    #region Tutorial

    protected override void Begin()
    {
        foreach (Mimenia.SDK.Entities.EntityBase target in Owner.Targets)
        {
            // Null entity targets are skipped.
            if (target == null) continue;
            UnitAppearance appearance = target.GetViewComponent<UnitAppearance>();
            if (appearance != null)
            {
                appearance.Reverted = IsReversed;
            }
        }
        foreach (GameObject target in Owner.UITargets)
        {
            // UI targets are checked on the object itself only, while entities go through
            // GetViewComponent.
            UnitAppearance component = target.GetComponent<UnitAppearance>();
            if (component != null)
            {
                component.Reverted = IsReversed;
            }
        }

        Complete();
    }

    #endregion
}

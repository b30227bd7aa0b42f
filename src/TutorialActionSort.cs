/*
 * Re-sorts the existing entity and UI targets by one shared order, by default nearest to the
 * camera pivot first, and completes immediately.
 */
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionSort : TutorialAction
{
    public const string Name = "Targets/Sort";
    public TutorialActionSetTarget.OrderType Order = TutorialActionSetTarget.OrderType.CameraDistance;

    protected override void Begin()
    {
        TutorialActionSetTarget.SortTargets(Owner.Targets, Order);
        TutorialActionSetTarget.SortTargets(Owner.UITargets, Order);
        Complete();
    }
}

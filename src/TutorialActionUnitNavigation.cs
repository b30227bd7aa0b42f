/*
 * Sets MoveAroundWithNavigator on the TownUnit of each entity target and UI target, then completes
 * at once.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionUnitNavigation : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/UnitNavigationMode";

	public bool UseNavigator = true;

	protected override void Begin()
	{
		foreach (var target in this.Owner.Targets)
		{
			// Skips null entities and entities without a view object. UI targets get no null
			// check.
			if (target == null || target.ViewObject == null)
				continue;

			var unit = target.ViewObject.GetComponent<TownUnit>();
			if (unit != null)
				unit.MoveAroundWithNavigator = this.UseNavigator;
		}

		foreach (var target in this.Owner.UITargets)
		{
			var unit = target.GetComponent<TownUnit>();
			if (unit != null)
				unit.MoveAroundWithNavigator = this.UseNavigator;
		}

		this.Complete();
	}
}

/*
 * Sets Speed on the TownUnit of each entity target and UI target, then completes at once.
 */
using Mimenia.SDK.Entities;
using UnityEngine;

public class TutorialActionUnitSpeed : Mimenia.SDK.Tutorial.TutorialAction
{
	public const string Name = "Misc/UnitSetSpeed";

	public float Speed = 1;

	protected override void Begin()
	{
		foreach (var target in this.Owner.Targets)
		{
			if (target == null)
				continue;
			this.Apply(target.ViewGameObject);
		}

		foreach (var target in this.Owner.UITargets)
		{
			this.Apply(target);
		}

		this.Complete();
	}

	private void Apply(GameObject _object)
	{
		// Ignores null objects and objects without a TownUnit, so both loops can pass anything.
		var unit = _object == null ? null : _object.GetComponent<TownUnit>();
		
		if (unit == null)
			return;
		
		unit.Speed = this.Speed;
	}
}

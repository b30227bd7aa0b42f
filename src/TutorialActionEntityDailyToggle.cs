/*
 * Sets IsForcedHidden on each EntityDaily among the targets and skips other entities, then
 * completes immediately.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionEntityDailyToggle : TutorialAction
{
	public const string Name = "Behaviour/EntityDaily_Toggle";

	public bool IsHidden;

	protected override void Begin()
	{
		foreach(EntityBase entity in Owner.Targets)
		{
			EntityDaily daily = entity as EntityDaily;
			if (daily == null) continue;
			daily.IsForcedHidden = IsHidden;
		}
		Complete();
	}
}

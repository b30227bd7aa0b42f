/*
 * Writes NewState into CurrentEntityState of each non-null entity target, skipping nulls, then
 * completes at once.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;

public class TutorialActionChangeState : TutorialAction
{
	public const string Name = "Entities/ChangeState";

	public EntityState NewState;

	public TutorialActionChangeState()
	{
	}

	protected override void Begin()
	{
		foreach (EntityBase target in this.Owner.Targets)
		{
			if (target == null)
			{
				continue;
			}
			target.CurrentEntityState = this.NewState;
		}
		this.Complete();
	}
}

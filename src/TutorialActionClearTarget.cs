/*
 * Empties the owner's entity and UI target lists as the two flags select, then calls
 * GameCamera.UpdateRestrictions, as the other target-pruning actions do, and completes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionClearTarget : TutorialAction
{
	public const string Name = "Targets/Clear";

	public const string Description = "Сбрасывает список целей.";

	public bool ClearEntities = true;

	public bool ClearUIs = true;

	public TutorialActionClearTarget()
	{
	}

	protected override void Begin()
	{
		if (this.ClearEntities)
		{
			this.Owner.Targets.Clear();
		}
		if (this.ClearUIs)
		{
			this.Owner.UITargets.Clear();
		}
		GameCamera.UpdateRestrictions();
		this.Complete();
	}
}

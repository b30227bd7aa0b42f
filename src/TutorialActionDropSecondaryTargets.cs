/*
 * Keeps only the first entity target by removing from the end down to index 1, then updates camera
 * restrictions and completes.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionDropSecondaryTargets : TutorialAction
{
	public const string Name = "Targets/DropSecondary";

	public TutorialActionDropSecondaryTargets()
	{
	}

	protected override void Begin()
	{
		for (int i = this.Owner.Targets.Count - 1; i > 0; i--)
		{
			this.Owner.Targets.RemoveAt(i);
		}
		GameCamera.UpdateRestrictions();
		this.Complete();
	}
}

/*
 * Clears the completion flag of each premade quest listed in Data, then finishes the tutorial step
 * immediately.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionResetPremades : TutorialAction
{
	public const string Name = "Misc/ResetPremades";

	public TaskData Data;

	protected override void Begin() {
		foreach (var premade in Data.PremadeQuests) {
			Mimenia.SDK.Player.Current.Tasks.ResetCompletionFlag(premade.ComplexID);
		}
		Complete();
	}
}

/*
 * Defines a tutorial condition that finishes when a given quest completes. With no quest set it
 * finishes at once. If ExecuteIfAlreadyComplete is set and the quest is already done, it also
 * finishes at once. Otherwise, when ExecuteAfterComplete is set, it listens for quest completions
 * and finishes on the one whose owner quest matches.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;

[UsedImplicitly]
public class TutorialConditionQuestComplete : TutorialCondition
{
	public new const string Name = "Conditions/OnQuestComplete";
	public QuestData Quest;
	public bool ExecuteIfAlreadyComplete = true;

	public bool ExecuteAfterComplete = true;

	protected override string Autoname() {
		return base.Autoname() + (Quest != null ? ": " + Quest.name : string.Empty);
	}
		
	protected override void Begin() {
		if (Quest == null) {
			Complete();
			return;
		}

		if (ExecuteIfAlreadyComplete && Player.Current.Quests.IsComplete(Quest)) {
			Complete();
			return;
		}

		if (ExecuteAfterComplete) {
			CBQuestManager.OnQuestComplete += CheckComplete;
		}

	}

	/// <summary>
	/// Removing the handler is harmless even when Begin never added it.
	/// </summary>
	protected override void End() {
		CBQuestManager.OnQuestComplete -= CheckComplete;
	}

	private void CheckComplete(QuestActionsOrder _questActionsOrder) {
		if(_questActionsOrder.OwnerQuest == Quest) Complete();
	}
}

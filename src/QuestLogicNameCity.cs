/*
 * Defines a quest that completes once the city billboard no longer has its default name, checking
 * at start and then on each name change.
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;

public class QuestLogicNameCity : QuestLogic
{
	public const string Name = "Quests/NameCity";
	public const string Description = "Требуется переименовать город для засчитывания задания";

	protected override void OnStart() {
		if (IsConditionsComplete()) {
			Complete();
		}	else {
			CityBillboard.OnNameChanged += CheckNameChanged;
		}
	}

	protected override void OnEnd() {
		CityBillboard.OnNameChanged -= CheckNameChanged;
	}

	private bool IsConditionsComplete() {
		return !CityBillboard.IsDefaultName;
	}

	/// <summary>
	/// Notifies progress listeners on every rename, then completes if the name is no longer the
	/// default.
	/// </summary>
	private void CheckNameChanged(string _s) {
		onProgressUpdate.Execute();
		if (IsConditionsComplete()) {
			Complete();
		}
	}

	public override QuestActions.Objective GetObjectivesInfo() {
		return new QuestActions.Objective(this, "QuestNameCity".Localize(), IsConditionsComplete());
	}

	public override void Show() {
		ShowObject(Player.Current.Entities.GetEntity("Billboard"), true);
	}
}

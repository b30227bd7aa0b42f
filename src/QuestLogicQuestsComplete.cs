/*
 * Counts completions of quests of one QuestType through the global task-manager event, completing
 * when progress reaches Count and saving progress under "p".
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Quests;
using UnityEngine;

public class QuestLogicQuestsComplete : QuestLogic
{
	public const string Name = "Quests/CompleteQuests";
	public const string Description = "Завершить определенное количество квестов указанного вида";
	[SerializeField]
	private QuestType	Type = QuestType.Citizen;
	public int			Count = 5;

	protected int		progress;

	protected override string		Autoname()				{ return "CompleteQuests: " + Type + " x " + Count; }


	protected override void		OnQuestBegin()
	{
		base.OnQuestBegin();
		TaskManagerBasic.OnGlobalQuestComplete += CompleteCheck;
	}

	protected override void		OnStart()
	{
		if (progress >= Count)
			Complete();
	}

	protected override void 	OnEnd()
	{
		TaskManagerBasic.OnGlobalQuestComplete -= CompleteCheck;
	}

	private void				CompleteCheck(TaskManagerBasic _taskManagerBasic, QuestInfo _questInfo)
	{
		// Null quest info and other types are ignored; with Count 5 the fifth matching completion
		// completes the quest, and the progress callback runs after that.
		if (_questInfo == null || _questInfo.type != Type)
			return;
		// The pre-increment counts the current event before comparing.
		if (++progress >= Count)
			Complete();
		Extensions.Execute(onProgressUpdate);
	}

	public override QuestActions.Objective		GetObjectivesInfo()
	{
		return new QuestActions.Objective(
			this,
			Language.Get("QuestCompleteQuests") + ": " + Type.ToString().CapitalLocalize(),
			Language.Get("QuestCompleteQuests_hint"),
			Icons.citizen.GetSprite(),
							progress, Count);
	}

	public override void	Show()
	{
		TaskManagerBasic taskManager = null;
		// Boat quests show the port when one exists; without it the switch breaks with no task
		// manager and nothing is shown, while other types use the Tasks component's target.
		switch (Type)
		{
		case QuestType.Boat:
			{
				EntityPort ep = Player.Current.Entities.GetEntity<EntityPort>();
				if (ep != null)
				{
					ShowObject(ep, false);
					return;
				}
				break;
			}
		default:
			taskManager = Player.Current.GetComponent<Mimenia.SDK.Quests.Tasks>();
			break;
		}

		if (taskManager == null)
			return;
		ShowObject(taskManager.GetTarget());
	}

	public override JsonObject	Serialize()
	{
		JsonObject obj = base.Serialize();
		obj["p"] = progress;
		return obj;
	}

	public override void		Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		progress = JSONHelper.Get(_data, "p", 0);
	}
}

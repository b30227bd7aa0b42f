/*
 * Static map entity that holds one quest at a time from the first task generator in its filter.
 * Tapping it raises OnSelect for the attached view. MakeQuest adds quests and announces them
 * through the static OnQuestRemind. Completing a quest grants its rewards and immediately tries to
 * take the next while premade quests remain.
 */
using System;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Quests;
using UnityEngine;
using Mimenia.SDK;

public class EntityGrot : EntityStatic
{
	protected override void Init()
	{
		base.Init();

		ComponentFilterSettings settings = GetSettings<ComponentFilterSettings>();
		FilterDatabaseLocalData filter = settings.GetValue<FilterDatabaseLocalData>();

		if (filter == null)
		{
			Debug.LogError("EntityCustomer must have filter of type FilterDatabase");
			Generator = null;
		}
		else
		{
			Generator = filter.entries[0] as TaskData;
		}

		GetData<ComponentMapObjectData>().OnSelectFirst += OnTap;
	}

	public TaskData Generator;
	public QuestInfo Quest { get; protected set; }

	/// <summary>
	/// Returns true only when a select handler is attached.
	/// </summary>
	public bool OnTap(bool _b)
	{
		if (OnSelect != null)
		{
			OnSelect();
			return true;
		}

		return false;
	}

	protected bool CanTakeQuest()
	{
		if (Quest != null || !Player.Tasks.GotPremade(Generator))
		{ return false; }

		return true;
	}

	protected void TakeQuest()
	{
		if (!CanTakeQuest())
		{ return; }

		Quest = MakeQuest();
		if (Quest == null)
		{ return; }
	}

	/// <summary>
	/// With no argument, a quest is generated only when allowed. A supplied quest is stored without
	/// being added to the tasks.
	/// </summary>
	public void GiveQuest(QuestInfo _quest = null)
	{
		if (_quest == null)
		{
			if (CanTakeQuest())
			{ Quest = MakeQuest(); }
		}
		else
		{
			Quest = _quest;
		}
	}

	protected virtual QuestInfo MakeQuest()
	{
		QuestInfo questInfo = Player.Tasks.AddQuest(Generator);
		if (questInfo != null && OnQuestRemind != null)
		{ OnQuestRemind(this, questInfo); }

		return questInfo;
	}

	public System.Action OnSelect;
	public System.Action<bool> OnPlayResult;
	public static Action<EntityGrot, QuestInfo> OnQuestRemind;

	/// <summary>
	/// Reports true when at most one premade quest remains; for example, a count of 1 gives true.
	/// </summary>
	public void PlayComplete()
	{
		if (OnPlayResult != null)
		{ OnPlayResult(Player.Tasks.GetAvailiblePremadeCount(Generator) <= 1); }
	}

	/// <summary>
	/// Rewards are read from Quest, so it is cleared only after TakeReward, and then the next quest
	/// is tried.
	/// </summary>
	public void CompleteQuest()
	{
		Controller.Player.Tasks.QuestComplete(Quest);
		TakeReward();
		Quest = null;
		TakeQuest();
	}

	protected virtual void TakeReward()
	{
		foreach (QuestReward reward in Quest.rewards)
		{
			Player.Items.AddItem(reward.itemID, reward.itemCount, ViewGameObject, StatisticTag.TaskReward, _display: GetRewardVisibility(reward));
		}
	}

	/// <summary>
	/// Hidden rewards other than experience get display value 1, all others 2.
	/// </summary>
	protected virtual DisplayType GetRewardVisibility(QuestReward _reward)
	{
		return (DisplayType)(_reward.visibility == QuestRewardVisibility.Hidden && _reward.itemID != ItemDatabase.instance.expId ? 1 : 2);
	}

}

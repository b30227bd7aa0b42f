/*
 * Tracks an item objective in four modes: Collect and Spend count item changes in their own
 * progress counter, while Store and Bring read the player's current stock. ItemCheck reacts to
 * every update of the item, and in Bring mode OnClaim removes the required items when the owning
 * quest is claimed. Only the counter modes write progress, under "p".
 */
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Quests;
using Mimenia.SDK.Plugins;
using UnityEngine;

public class QuestLogicCollect : QuestLogic
{
	public enum Kind
	{
		Collect,
		Store,
		Bring,
		Spend,
	}

	public const string Name = "Quests/Collect";
	public const string Description = "Собрать указанное количество предметов. Разные варианты логики.";

	[Tooltip("Требуемые предметы")]
	public Item			Item;
	[Tooltip("Collect - Суммарно получить указанное количество предметов. Не обязательно иметь их на складе.\n" +
			"Store - Иметь на складе указанное количество предметов.\n" +
			"Bring - Набрать указанное количество предметов и отдать их квестодателю." +
			"Spend - Потратить указанное количество предметов")]
	public Kind			QuestKind;

	int		progress;
	EntityData[]	producer;

	protected override string Autoname() { return "Collect: " + ((Item != null && Item.Data != null) ? Item.Data.name : "null"); }

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();
		// Spend gathers every entity that uses the item, the other modes the single producer.
		producer = QuestKind == Kind.Spend ? EntityDatabase.instance.GetUsers(Item.id).ToArray() : new[] { EntityDatabase.instance.GetProducer(Item.id) };
		if (QuestKind == Kind.Bring)
			CBQuestManager.OnQuestClaimed += OnClaim;
		Player.Current.Items.ItemsUpdatedEvent += ItemCheck;
	}

	protected override void OnStart()
	{
		if (IsCompleted())
			Complete();
	}

	protected override void OnQuestEnd()
	{
		CBQuestManager.OnQuestClaimed -= OnClaim;
		Player.Current.Items.ItemsUpdatedEvent -= ItemCheck;
	}

	private void OnClaim(QuestData _questData, System.Collections.Generic.List<Item> _items)
	{
		QuestActions actions = Root as QuestActions;
		if (actions != null && _questData == actions.OwnerQuest)
		{
			// Takes the required amount once the parent quest is claimed, then unsubscribes so a
			// later claim removes nothing more.
			Player.Current.Items.RemoveItem(Item.id, (int)Item.Count, null, StatisticTag.Quest);
			CBQuestManager.OnQuestClaimed -= OnClaim;
		}
	}

	private bool IsCompleted()
	{
		return GetProgress() >= Item.Count;
	}

	private void ItemCheck(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		if (_pId != Item.id || _pCount == 0)
			return;
		// Spend reports removals as negative counts, so the sign flip lets the same positive check
		// count them: spending 3 arrives as -3, becomes 3 and adds 3. Negative changes in other
		// modes leave the counter alone.
		if (QuestKind == Kind.Spend)
			_pCount = -_pCount;
		if (_pCount > 0)
			progress += _pCount;
		// The progress callback runs on every nonzero change of this item, even when the counter
		// did not move.
		Extensions.Execute(onProgressUpdate);
		if (IsCompleted())
			Complete();
	}

	private int GetProgress()
	{
		switch (QuestKind)
		{
		case Kind.Collect:
		case Kind.Spend:
			return progress;
		default:
			// Store and Bring measure the stock held right now, so their progress can fall again.
			return Player.Current.Items.ItemCount(Item.id);
		}
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(
			this,
			Language.Get("Quest" + QuestKind) + ": " + Item.name.CapitalLocalize(),
			GetItemHint(Item.Data),
			Item.Data.icon,
			GetProgress(),
			(int)Item.Count);
	}

	public override void Show()
	{
		// Other modes point to where the item is produced; Spend searches each TaskManagerBasic
		// subtype on the player for a quest wanting the item, falling back to the general task
		// target.
		if (QuestKind != Kind.Spend)
			Item.Data.ShowProducerDefault(Extensions.ProducerType.Everything);
		else
		{
			ScriptInfo info = ScriptInfo.Get(typeof(Mimenia.SDK.Quests.TaskManagerBasic), false);
			foreach (System.Type t in info.Subtypes)
			{
				Mimenia.SDK.Quests.TaskManagerBasic taskManager = Player.Current.GetComponent(t) as Mimenia.SDK.Quests.TaskManagerBasic;

				if (taskManager == null)
					continue;
				QuestInfo questInfo = taskManager.FindQuest(Item.Data);
				
				if (questInfo != null && taskManager.GetTarget(questInfo) != null)
				{
					ShowObject(taskManager.GetTarget(questInfo), false);
					return;
				}
			}

			if (Player.Current.Tasks.GetTarget() != null)
			{
				ShowObject(Player.Current.Tasks.GetTarget(), false);
			}
		}
	}

	public override JsonObject	Serialize()
	{
		JsonObject obj = base.Serialize();
		switch (QuestKind)
		{
		case Kind.Collect:
		case Kind.Spend:
			obj["p"] = progress;
			break;
		}
		return obj;
	}

	public override void		Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		// Reads "p" in every mode, defaulting to 0, though Store and Bring never use the counter.
		progress = JSONHelper.Get(_data, "p", 0);
	}
}

/*
 * Implements two item-collection quests. QuestLogicGetDrop picks an item whose minimum level the
 * player has reached and sizes the required amount from the combined chance that the player's
 * basic-currency buildings drop it. It then watches inventory changes until the held count reaches
 * that amount, and removes the items when the owner ends. QuestLogicGetRandomDrop instead grants
 * its item itself, one unit at a time, by chance on producer collections while the quest runs.
 * Both measure progress as the player's current inventory count of the item, not as a count since
 * the quest began.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using JetBrains.Annotations;
using UnityEngine;
using Random = UnityEngine.Random;

[Serializable]
public class QuestLogicGetDrop_Objective : Objective
{
	/// <summary>
	/// Lazily defaults to one unit of the basic currency, so Target never returns null.
	/// </summary>
	private Item target;
	[NotNull]
	public Item Target {
		get {
			if (target == null) {
				target = new Item(ItemDatabase.instance.basicCurrencyId, 1);
			}

			return target;
		}
        set {
			target = value;
		}
    }

	[Tooltip("Множитель, из которого высчитывается количество необходимого для сбора дропа." +
	         "Koef = 23 при шансе дропа 10% будет означать, что игроку нужно собрать 2.3 -> 3 предмета.")]
	public float Koef = 30;

	/// <summary>
	/// For each dropper entity priced in the basic currency, counts the player's buildings of that
	/// type and merges their chances as independent tries: total = 1 - (1 - total) * (1 -
	/// chance)^buildings. Example: one type with chance 0.1 and two buildings gives 1 - 0.81 =
	/// 0.19; with Koef 30 that is 5.7, rounded up to 6 items. Types the player does not own leave
	/// the total unchanged, so with none owned the count is 0, which ShouldAbandon treats as a
	/// reason to drop the quest.
	/// </summary>
	public void Generate(ItemData _item) {
		if (_item == null) return;
		float totalChance = 0;
		int int_currency = ItemDatabase.instance.basicCurrencyId;
		var dropperInfo = ToolsDropper.GetDropperInfo(_item.id);
		foreach (var pair in dropperInfo.Info) {
			if (pair.Entity.Price().id != int_currency) continue;
			int possibleBuildings = 0;
			foreach (var entity in Player.Current.Entities.GetEntities()) {
				if (entity.EntityData == pair.Entity) {
					++possibleBuildings;
				}
			}
			totalChance = 1 - ((1 - totalChance) * (float) Math.Pow(1 - pair.Chance, possibleBuildings));
		}
		Target = new Item(_item, Mathf.CeilToInt(totalChance * Koef));
	}

	/// <summary>
	/// Persists the target item under key "i" alongside the base objective data.
	/// </summary>
	public override JsonObject Serialize() {
		var data = base.Serialize();
		data["i"] = Target.Serialize();
		return data;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		Target = new Item(JSONHelper.Get<JsonObject>(_data, "i", null));
	}
}


public class QuestLogicGetDrop : QuestLogic<QuestLogicGetDrop_Objective>
{
	public const string Name = "Quests/GetDrop";
	public const string Description = "Получить предмет определенного типа. " +
																"Количество генерируется относительно шанса случайного дропа с непремиум зданий.";

	[Serializable]
	public struct ItemLevelInfo
	{
		[Tooltip("Небходимый тип предмета")]
		public ItemData Item;
		[Tooltip("Минимальный уровень, после которого начинают появляться квесты на данный тип предмета")]
		public int MinLevel;

		public bool CheckCondition() {
			return Player.Current.level >= MinLevel;
		}
	}

	[Tooltip("Список возможных предметов для выдачи задания")]
	public ItemLevelInfo[] PossibleItems;

	public ItemFloat[] RewardPerItem;

	public override Item[] GetBonusReward() {
		return RewardPerItem.Convert((int) Obj.Target.Count);
	}

	/// <summary>
	/// Only items whose MinLevel the player has reached are candidates, and one of them is picked
	/// at random.
	/// </summary>
	protected override void OnGenerate() {
		var _items = new List<ItemData>(PossibleItems.Length);
		foreach (var item in PossibleItems) {
			if(item.CheckCondition()) _items.Add(item.Item);
		}
		Obj.Generate(_items.GetRandom());
	}

	public override bool ShouldAbandon() {
		return Obj.Target.Data == null || (int) Obj.Target.Count <= 0;
	}

	/// <summary>
	/// Completes straight away if the inventory already holds enough; only otherwise does it listen
	/// for item updates.
	/// </summary>
	protected override void OnStart() {
		if (CheckCondition()) {
			Complete();
		}	else {
			Player.Current.Items.ItemsUpdatedEvent += CheckItem;
		}
	}

	private bool CheckCondition() {
		return Player.Current.Items.ItemCount(Obj.Target.id) >= (int) Obj.Target.Count;
	}

	/// <summary>
	/// When the owner ends, the listener is removed and the target quantity is taken from the
	/// inventory as a quest spend.
	/// </summary>
	protected override void OnOwnerEnd() {
		Player.Current.Items.ItemsUpdatedEvent -= CheckItem;
		Player.Current.Items.RemoveItem(Obj.Target, null, StatisticTag.QuestSpend);
	}

	/// <summary>
	/// Ignores updates for other item ids; progress listeners are told before completion is
	/// checked.
	/// </summary>
	private void CheckItem(int _pId, int _pCount, StatisticTag pStatisticTag) {
		if (_pId != Obj.Target.id) return;
		onProgressUpdate.Execute();
		if (CheckCondition()) {
			Complete();
		}
	}

	/// <summary>
	/// The progress shown is the whole inventory count, which can exceed the target.
	/// </summary>
	public override QuestActions.Objective GetObjectivesInfo() {
		return new QuestActions.Objective(this,
			Language.Get("QuestGetDrop") + ": " + Obj.Target.name.CapitalLocalize(),
			Language.Get("QuestGetDrop_hint"),
			Player.Current.Items.ItemCount(Obj.Target.id),
			(int) Obj.Target.Count);
	}

	/// <summary>
	/// Walks the dropper types in order and points at the first one the player owns, with a
	/// floating hint. If none is owned, it opens the shop at the first dropper entity. It logs a
	/// warning and stops when the item has no droppers.
	/// </summary>
	public override void Show() {
		ToolsDropper.ItemKeys info = ToolsDropper.GetDropperInfo(Obj.Target.id);
		if (info.Entities.Length == 0) {
			Debug.LogWarning("Not dropper entities found!");
			return;
		}
		foreach (var _info in info.Info) {
			List<EntityBase> entities = Player.Current.Entities.GetEntities(_info.Entity);
			if (entities.Count > 0) {
				SoaringText.instance.Init(Language.Get("QuestGetDrop_show"));
				ShowObject(entities, false);
				return;
			}
		}
		Language.Get("QuestGetDrop_buy", info.Entities.First().name);
		ShopWindow.instance.Open();
		ShopWindow.instance.changeCategory(info.Entities.First());
	}
}

public class QuestLogicGetRandomDrop : QuestLogic
{
	public const string Name = "Quests/GetRandomDrop";
	public const string Description = "Требуется собрать определенное количество предметов, " +
		"которые становятся случайным дропом со зданий пока квест активен.";

	public Item ItemToGet;

	[UnityEngine.Range(0,1)]
	public float DropChance = 0.01f;

	protected override void OnStart() {
		// Completes at once if the inventory already holds the required amount.
		if (GetProgress() >= (int) ItemToGet.Count) {
			Complete();
		}
	}

	protected override void OnQuestBegin() {
		EntityProducer.OnCollect += OnCollect;
	}

	protected override void OnQuestEnd() {
		EntityProducer.OnCollect -= OnCollect;
	}

	/// <summary>
	/// Each producer collection grants one item with probability DropChance; for example, 0.01
	/// gives about one item per hundred collections. Nothing is granted once the inventory count
	/// reaches the target. Completion uses the incremented local count rather than reading the
	/// inventory again.
	/// </summary>
	private void OnCollect(EntityProducer _entityProducer) {
		int currentProgress = GetProgress();
		if (currentProgress >= (int) ItemToGet.Count || Random.value > DropChance) return;
		Player.Current.Items.AddItem(ItemToGet.id, 1, null, StatisticTag.Quest, ProcessMethod.AddBank);
		if (++currentProgress >= (int) ItemToGet.Count) Complete();
	}

	private int GetProgress() {
		return Player.Current.Items.ItemCount(ItemToGet.id);
	}

	public override QuestActions.Objective GetObjectivesInfo() {
		return new QuestActions.Objective(this,
			Language.Get("QuestGetRandomDrop") + ": " + ItemToGet.Data.name.Localize(),
			Language.Get("QuestGetRandomDrop_hint"),
			ItemToGet.Data.icon,
			GetProgress(),
			(int) ItemToGet.Count);
	}
	
	/// <summary>
	/// Points the camera at the nearest ready producer, falling back to the nearest of all
	/// producers; does nothing if the player has none.
	/// </summary>
	public override void Show() {
		List<EntityProducer> producers = Player.Current.Entities.GetEntities<EntityProducer>();
		if (producers.Count == 0) return;
		List<EntityProducer> readyForFarm = producers.FindAll(t => t.IsReady());
		GameCamera.instance.ShowObject(GameCamera.instance.FindNearest(readyForFarm.Count > 0 ? readyForFarm : producers).ViewObjectTransform);
	}
}

/*
 * Quest requiring the player to gain an amount of one item type. At generation the objective sums
 * the output count of each current producer's recipe for that item. It scales the sum by Koef and
 * rounds it up to a multiple of 100. The number of such producers scaled by Koef gives ClickCount,
 * which sets the cost and bonus reward. Progress grows with each positive change of the item
 * reported by the items update event.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

[Serializable]
public class ObjectiveMoney : Objective
{
	[NonSerialized]
	public int Progress;

	[Tooltip("Коэфициент для расчета необходимого количества денег. 1.0 означает ровно столько, сколько игрок получает дохода со всех своих зданий")]
	public float Koef = 1f;

	public int Required { get; private set; }

	public int ClickCount { get; private set; }

	public void Generate(ItemData _currencyType)
	{
		List<EntityProducer> producers = Player.Current.Entities.GetEntities<EntityProducer>();
		int income = 0;
		int producerCount = 0;
		foreach (EntityProducer producer in producers)
		{
			ItemCraftData recipe = producer.jobs.Settings.GetRecipe(_currencyType);
			if (recipe == null)
			{
				continue;
			}
			income += (int)recipe.Item.Count;
			producerCount++;
		}
		Progress = 0;
		// Example: income 250 with Koef 1 gives 2.5, rounded up to 3, so 300 is required. With no
		// matching producers both values are 0 and ShouldAbandon returns true.
		Required = Mathf.CeilToInt(income * Koef * 0.01f) * 100;
		ClickCount = Mathf.CeilToInt(producerCount * Koef);
	}

	public override JsonObject Serialize()
	{
		JsonObject jsonObject = base.Serialize();
		jsonObject["p"] = Progress;
		jsonObject["m"] = Required;
		jsonObject["c"] = ClickCount;
		return jsonObject;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		Required = JSONHelper.Get(_data, "m", 0);
		Progress = JSONHelper.Get(_data, "p", 0);
		ClickCount = JSONHelper.Get(_data, "c", -1);
		// Saves without a positive click count recompute it from the total number of producers,
		// regardless of recipe.
		if (ClickCount <= 0)
		{
			ClickCount = Mathf.CeilToInt(Player.Current.Entities.GetEntities<EntityProducer>().Count * Koef);
		}
	}
}

public class QuestLogicCollectMoney : QuestLogic<ObjectiveMoney>
{
	public const string Name = "Quests/CollectByRecipe";

	public const string Description = "Игрок должен иметь на счету определенное количество предметов чтобы завершить данный квест.";

	public ItemData ItemType;

	[SerializeField]
	protected ItemFloat[] RewardPerClick = new ItemFloat[0];

	protected override void OnGenerate()
	{
		Obj.Generate(ItemType);
	}

	public override bool ShouldAbandon()
	{
		return Obj.ClickCount <= 0;
	}

	protected override void OnStart()
	{
		// Subscribes only if the goal is not already met; OnEnd unsubscribes in every case.
		if (!CheckComplete())
		{
			Player.Current.Items.ItemsUpdatedEvent += CheckChanged;
		}
	}

	protected override void OnEnd()
	{
		Player.Current.Items.ItemsUpdatedEvent -= CheckChanged;
	}

	private void CheckChanged(int _pId, int _pCount, StatisticTag pStatisticTag)
	{
		// Negative counts are ignored, so progress adds up gains only and never falls.
		if (_pId != ItemType.id || _pCount < 0)
		{
			return;
		}
		Obj.Progress += _pCount;
		onProgressUpdate.Execute();
		CheckComplete();
	}

	private bool CheckComplete()
	{
		if (Obj.Progress >= Obj.Required)
		{
			Complete();
			return true;
		}
		return false;
	}

	public override int GetCost()
	{
		// Returns -100 without an objective or outside play mode.
		return (Obj != null && Application.isPlaying) ? Obj.ClickCount : (-100);
	}

	public override Item[] GetBonusReward()
	{
		if (Obj == null)
		{
			return null;
		}
		Item[] array = new Item[RewardPerClick.Length];
		for (int i = RewardPerClick.Length - 1; i >= 0; i--)
		{
			array[i] = (RewardPerClick[i] * (float)Obj.ClickCount).Round();
		}
		return array;
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		// Without an objective, the text and target show 500 and progress shows 0.
		return new QuestActions.Objective(this, Language.Get("QuestMoneyCollect", ItemType.name.CapitalLocalize(), ((Obj == null) ? 500 : Obj.Required).ToString()), Language.Get(ItemType.name + "_info"), ItemType.icon, (Obj == null) ? 0 : Obj.Progress, (Obj == null) ? 500 : Obj.Required);
	}

	/// <summary>
	/// Producers without a recipe for the item are dropped from the list. Of the rest, those where
	/// jobs.GotDrop() is true are shown. If none qualify, every matching producer is shown with a
	/// hint text, and if there are no matching producers the factory shop category opens.
	/// </summary>
	public override void Show()
	{
		if (!OwnerActions)
		{
			return;
		}
		var list = Player.Current.Entities.GetEntities(typeof(EntityProducer));
		var list2 = new System.Collections.Generic.List<EntityBase>(list.Count);
		for (int i = list.Count - 1; i >= 0; i--)
		{
			EntityProducer entityProducer = (EntityProducer)list[i];
			if (!entityProducer || !entityProducer.jobs.Settings.GotRecipe(ItemType.id))
			{
				list.RemoveAt(i);
			}
			else if (entityProducer.jobs.GotDrop())
			{
				list2.Add(entityProducer);
			}
		}
		if (list2.Count == 0)
		{
			if (list.Count > 0)
			{
				ShowObject(list);
				SoaringText.instance.Init(Language.Get("QuestMoneyNoTargets"));
			}
			else
			{
				ShopWindow.Show(EntityCategory.Factory);
			}
		}
		else
		{
			ShowObject(list2);
		}
	}
}

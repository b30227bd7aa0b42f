/*
 * Quest asking the player to remove a share of the clickable garbage on the map. When generated,
 * the objective counts clickable EntityGarbage, scales that by Koef and caps it at MaxAmount. The
 * quest abandons if the target is below MinAmount. Each EntityGarbage.OnRemoved event counts as
 * progress, and the quest completes once progress reaches the target. Progress and target are
 * saved under short JSON keys.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

[Serializable]
public class QuestLogicClearGarbage_Objective : Objective
{
	[Tooltip("Коэффициент, показывающий процент мусора, который необходимо удалить")]
	[Range(0f, 1f)]
	public float Koef;

	[NonSerialized]
	public int GarbageCount;

	[NonSerialized]
	public int Progress;

	[Tooltip("Мимимальное количество мусора, которое требуется расчистить для квеста. Если мусора с учётом коэфициента меньше данного числа - квест пропускается")]
	public int MinAmount = 3;

	[Tooltip("Максимальное количество мусора, которое требуется расчистить для квеста. Если мусора больше данного числа - значение ограничивается до указанного.")]
	public int MaxAmount = 100;

	public override void OnGenerate()
	{
		int clickableGarbage = 0;
		foreach (EntityBase entity in Player.Current.Entities.GetEntities())
		{
			if (entity is EntityGarbage && entity.GetData<ComponentMapObjectData>().IsClickable)
			{
				clickableGarbage++;
			}
		}
		// Example: Koef 0.5 with 30 clickable pieces gives 15, below MaxAmount 100, so the target
		// is 15.
		GarbageCount = Mathf.Min(MaxAmount, Mathf.RoundToInt(Koef * clickableGarbage));
	}

	public override JsonObject Serialize()
	{
		JsonObject jsonObject = base.Serialize();
		jsonObject["p"] = Progress;
		jsonObject["t"] = GarbageCount;
		return jsonObject;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		Progress = JSONHelper.Get(_data, "p", 0);
		// A missing target defaults to 1 rather than 0, so a loaded quest without it still needs
		// one removal.
		GarbageCount = JSONHelper.Get(_data, "t", 1);
	}
}

public class QuestLogicClearGarbage : QuestLogic<QuestLogicClearGarbage_Objective>
{
	public const string Name = "Quests/ClearGarbage";

	public const string Description = "Очистить определенный процент мусора на карте";

	public ItemFloat[] RewardPerClick;

	protected override void OnQuestBegin()
	{
		base.OnQuestBegin();
		EntityGarbage.OnRemoved += OnRemoved;
	}

	public override bool ShouldAbandon()
	{
		return Obj.GarbageCount < Obj.MinAmount;
	}

	protected override void OnStart()
	{
		// Covers a quest resumed with progress already at or past the target.
		if (Obj.Progress >= Obj.GarbageCount)
		{
			Complete();
		}
	}

	protected override void OnEnd()
	{
		EntityGarbage.OnRemoved -= OnRemoved;
	}

	/// <summary>
	/// Every removal counts, including garbage outside the clickable set the target was based on.
	/// </summary>
	private void OnRemoved(EntityGarbage _entityGarbage)
	{
		Obj.Progress++;
		onProgressUpdate.Execute();
		if (Obj.Progress >= Obj.GarbageCount)
		{
			Complete();
		}
	}

	public override int GetCost()
	{
		// Cost is twice the target, and the bonus reward scales RewardPerClick by that cost.
		return Obj.GarbageCount * 2;
	}

	public override Item[] GetBonusReward()
	{
		return ItemHelper.Convert(RewardPerClick, GetCost());
	}

	public override QuestActions.Objective GetObjectivesInfo()
	{
		return new QuestActions.Objective(this, Language.Get("QuestClearGarbage"), Language.Get("QuestClearGarbage_hint"), DefaultIcon, Obj.Progress, Obj.GarbageCount);
	}

	public override void Show()
	{
		ShowObject(Player.Current.Entities.GetEntities((EntityBase e) => e is EntityGarbage && e.GetData<ComponentMapObjectData>().IsClickable));
	}
}

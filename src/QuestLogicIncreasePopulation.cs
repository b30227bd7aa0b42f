/*
 * Defines a quest to raise population by a fraction of the gap between its current value and its
 * limit. The objective fixes the start and target values at generation and persists them under its
 * own JSON keys, because both fields are excluded from Unity serialization. The quest listens for
 * population changes from OnStart until its owner ends, and completes when the value reaches the
 * target. Its cost and reward scale with the number of new residents required.
 */
using System;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using UnityEngine;

[Serializable]
public class QuestLogicIncreasePopulation_Objective : Objective {
	[Tooltip("Процент от текущего значения населения и его максимумом. 1.0 - значит довести население до текущего максимума")]
	[Range(0,1)]
	public float Koef = 0.2f;
	[NonSerialized]
	public int StartPopulation;
	[NonSerialized]
	public int TargetPopulation = 50;

	/// <summary>
	/// Example: value 100, limit 150 and Koef 0.2 give 100 + ceil(50 * 0.2) = 110.
	/// </summary>
	public override void OnGenerate() {
		StartPopulation = Player.Current.Population.Value;
		TargetPopulation = StartPopulation + Mathf.CeilToInt((Player.Current.Population.Limit - StartPopulation) * Koef);
	}

	public override JsonObject Serialize() {
		var data = base.Serialize();
		data["t"] = TargetPopulation;
		data["s"] = StartPopulation;
		return data;
	}

	public override void Deserialize(JsonObject _data) {
		base.Deserialize(_data);
		StartPopulation = JSONHelper.Get(_data, "s", StartPopulation);
		TargetPopulation = JSONHelper.Get(_data, "t", TargetPopulation);
	}

}

public class QuestLogicIncreasePopulation : QuestLogic<QuestLogicIncreasePopulation_Objective>
{
	public const string Name = "Quests/IncreasePopulation";
	public const string Description = "Поднять население на определенный уровень относительно текущих значений";

	[Tooltip("Награда за квест за каждого нового жителя")]
	public ItemFloat[] RewardPerMan;

	[Tooltip("Если население тербуется поднять ниже, чем на данное значение - квест отменяется")]
	public int AbandonTreshold = 10;

	public override int GetCost() {
		return Obj.TargetPopulation - Obj.StartPopulation;
	}

	public override Item[] GetBonusReward() {
		return RewardPerMan.Convert(GetCost());
	}

	/// <summary>
	/// With the default threshold of 10, a gap of 10 keeps the quest, but a gap of 8 (limit 140 in
	/// the example above) abandons it.
	/// </summary>
	public override bool ShouldAbandon() {
		return Obj.TargetPopulation - Obj.StartPopulation < AbandonTreshold;
	}

	protected override void OnStart() {
		Player.Current.Population.OnValuesChanged += Check;
	}

	protected override void OnOwnerEnd() {
		Player.Current.Population.OnValuesChanged -= Check;
	}

	private void Check() {
		onProgressUpdate.Execute();
		if (Player.Current.Population.Value >= Obj.TargetPopulation) {
			Complete();
		}
	}

	/// <summary>
	/// Progress is clamped at zero so a falling population never shows negative progress.
	/// </summary>
	public override QuestActions.Objective GetObjectivesInfo() {
		return new QuestActions.Objective(this, 
				Language.Get("QuestIncreasePopulation", Obj.TargetPopulation.ToString()), 
				Language.Get("QuestIncreasePopulation_hint"), 
				Icons.people.GetSprite(),
				Mathf.Max(0, Player.Current.Population.Value - Obj.StartPopulation),
				Obj.TargetPopulation - Obj.StartPopulation);
	}
	
	public override void Show() {
		ShopWindow.Show(EntityCategory.House);
	}

}

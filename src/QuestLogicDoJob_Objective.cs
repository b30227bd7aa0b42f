/*
 * Objective data for a quest about actions on buildings: a target Count, its Progress, and
 * optionally the entity type concerned. Generation counts the player's entities of a category or
 * type and scales that by Koef. It then adds a random extra between MinAdd and MaxAdd, and never
 * returns less than 1. Count, Progress and the type id are saved under short JSON keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

[Serializable]
public class QuestLogicDoJob_Objective : Objective
{
	[Tooltip("\u041a\u043e\u044d\u0444\u0444\u0438\u0446\u0438\u0435\u043d\u0442, \u043f\u043e\u043a\u0430\u0437\u044b\u0432\u0430\u044e\u0449\u0438\u0439 \u043f\u0440\u043e\u0446\u0435\u043d\u0442 \u043e\u0442 \u0442\u0435\u043a\u0443\u0449\u0435\u0433\u043e \u043a\u043e\u043b\u0438\u0447\u0435\u0441\u0442\u0432\u0430 \u0437\u0434\u0430\u043d\u0438\u0439 \u043d\u0443\u0436\u043d\u043e\u0433\u043e \u0442\u0438\u043f\u0430 \u0441 \u043a\u043e\u0442\u043e\u0440\u044b\u043c\u0438 \u0442\u0440\u0435\u0431\u0443\u0435\u0442\u0441\u044f \u043f\u0440\u043e\u0432\u0435\u0441\u0442\u0438 \u0434\u0435\u0439\u0441\u0442\u0432\u0438\u044f.\u0422.\u0435. 1.0 - \u042d\u0442\u043e \u0437\u043d\u0430\u0447\u0438\u0442, \u0447\u0442\u043e \u0434\u0435\u0439\u0441\u0442\u0432\u0438\u0435 \u043d\u0443\u0436\u043d\u043e \u043f\u0440\u043e\u0438\u0437\u0432\u0435\u0441\u0442\u0438 1.0 * \u041a\u043e\u043b\u0438\u0447\u0435\u0441\u0442\u0432\u043e \u0437\u0434\u0430\u043d\u0438\u0439 \u0440\u0430\u0437.")]
	public float Koef;

	[NonSerialized]
	public int Count;

	[NonSerialized]
	public int Progress;

	[NonSerialized]
	public EntityData EntityType;

	[Tooltip("\u041c\u0438\u043d\u0438\u043c\u0430\u043b\u044c\u043d\u043e\u0435 \u043a\u043e\u043b\u0438\u0447\u0435\u0441\u0442\u043e \u0434\u043f\u043e\u043b\u043d\u0438\u0442\u0435\u043b\u044c\u043d\u043e \u0442\u0440\u0435\u0431\u0443\u0435\u043c\u044b\u0445 \u043a\u043b\u0438\u043a\u043e\u0432.")]
	public int MinAdd = 1;

	[Tooltip("\u041c\u0430\u043a\u0441\u0438\u043c\u0430\u043b\u044c\u043d\u043e\u0435 \u043a\u043e\u043b\u0438\u0447\u0435\u0441\u0442\u043e \u0434\u043f\u043e\u043b\u043d\u0438\u0442\u0435\u043b\u044c\u043d\u043e \u0442\u0440\u0435\u0431\u0443\u0435\u043c\u044b\u0445 \u043a\u043b\u0438\u043a\u043e\u0432.")]
	public int MaxAdd = 3;

	public void Generate(EntityCategory _category)
	{
		List<EntityBase> entities = Player.Current.Entities.GetEntities(_category);
		// The int overload of Random.Range excludes its upper bound, hence MaxAdd + 1. Example: 7
		// entities with Koef 0.5 gives ceil 3.5 = 4, plus 1 to 3, so Count is 5 to 7.
		Count = Mathf.Max(1, Mathf.CeilToInt((float)entities.Count * Koef) + UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
	}

	public void Generate(EntityData _type)
	{
		// A falsy type leaves EntityType and Count unchanged.
		if (!_type)
		{
			return;
		}
		EntityType = _type;
		// With Koef at 0 or below, the entity count is skipped and only the random extra is used.
		if (Koef > 0f)
		{
			List<EntityBase> entities = Player.Current.Entities.GetEntities(_type);
			Count = Mathf.Max(1, Mathf.CeilToInt((float)entities.Count * Koef) + UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
		}
		else
		{
			Count = Mathf.Max(1, UnityEngine.Random.Range(MinAdd, MaxAdd + 1));
		}
	}

	public override JsonObject Serialize()
	{
		JsonObject jsonObject = base.Serialize();
		jsonObject["c"] = Count;
		jsonObject["p"] = Progress;
		// The type id is written only when a type is set. On load a missing id reads as -1 and is
		// passed to the database indexer.
		if ((bool)EntityType)
		{
			jsonObject["e"] = EntityType.id;
		}
		return jsonObject;
	}

	public override void Deserialize(JsonObject _data)
	{
		base.Deserialize(_data);
		JSONHelper.Get(_data, "c", ref Count);
		JSONHelper.Get(_data, "p", ref Progress);
		EntityType = EntityDatabase.instance[JSONHelper.Get(_data, "e", -1)];
	}
}

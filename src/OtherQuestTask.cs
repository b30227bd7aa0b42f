/*
 * Represents one quest task: an item to deliver, its reward items, and a state of active, sbLoad
 * or done. It is stored as flat JSON keys, with indexed iR and cR pairs for the rewards. The state
 * is kept as the presence of a done or sbLoad key.
 */
using UnityEngine;
using Mimenia.SDK.Items;

[System.Serializable]
public class OtherQuestTask
{
	[System.NonSerialized]
	public OtherQuestInfo             Quest;

	public Item Item { get; private set; }
	public Item[] RewardItems { get; private set; }

	private OtherQuestState _state;
	public OtherQuestState State { get { return _state; } }

	public OtherQuestTask(OtherQuestInfo quest)
	{
		Quest = quest;
	}

	public OtherQuestTask(OtherQuestInfo quest, Item item, Item[] rewards)
	{
		Quest = quest;
		Item = item;
		RewardItems = rewards;
		_state = OtherQuestState.active;
	}

	protected internal Item[] SetQuestTaskDone() 
	{
        // Returning null for a task that is already done means its rewards are handed out only
        // once.
        if (_state == OtherQuestState.done)
            return null;
		_state = OtherQuestState.done;
		return RewardItems;
	}

	internal void SetQuestTaskSBLoad()
	{
		_state = OtherQuestState.sbLoad;
	}

	virtual public void Deserialize(JsonObject data)
	{
		if (data == null) return;
		int id = JSONHelper.Get(data, "i", 0);
		int count = JSONHelper.Get(data, "c", 0);
		Item = new Item(id, count);

		RewardItems = new Item[JSONHelper.Get(data, "rewCount", 0)];
		for (int i = 0; i < RewardItems.Length; i++)
		{
			id = JSONHelper.Get(data, "iR" + i, 0);
			count = JSONHelper.Get(data, "cR" + i, 0);
			RewardItems[i] = new Item(id, count);
		}

		// done takes priority over sbLoad, and with neither key the task is active.
		_state = (data.ContainsKey("done")
			? OtherQuestState.done 
			: data.ContainsKey("sbLoad") 
				? OtherQuestState.sbLoad 
				: OtherQuestState.active);
	}

	virtual public JsonObject Serialize()
	{
		var temp = new JsonObject();

		if (Item != null)
		{
			temp.Add("i", Item.id);
			temp.Add("c", (int)Item.Count);
		}
		else
			Debug.LogError("item is null in OtherQuestTask");

		if (RewardItems != null)
		{
			// For example, two rewards are written as rewCount 2 with iR0, cR0, iR1 and cR1; null
			// slots are written as id 0 and count 0.
			temp.Add("rewCount", RewardItems.Length);
			int pos = 0;
			foreach (Item item in RewardItems)
			{
				if (item != null)
				{
					temp.Add("iR" + pos, item.id);
					temp.Add("cR" + pos, (int)item.Count);
				}
				else
				{
					temp.Add("iR" + pos, 0);
					temp.Add("cR" + pos, 0);
					Debug.LogError("Reward item is null in OtherQuestTask");
				}
				pos ++;
			}
		}
		else
		{
			// No rewCount is written here, so Deserialize reads a count of 0 and builds an empty
			// reward array.
			temp.Add("iR", 0);
			temp.Add("cR", 0);
			Debug.LogError("Reward is null in OtherQuestTask");
		}

		temp.Add((_state == OtherQuestState.done) 
			? "done" 
			: _state == OtherQuestState.sbLoad 
				? "sbLoad" 
					: "active", 
			"active");
		
		return temp;
	}
}

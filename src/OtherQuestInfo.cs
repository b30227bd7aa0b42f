/*
 * Holds a quest as a set of tasks, its overall state, and the reward arrays collected as tasks are
 * completed. Completion goes through each task's SetQuestTaskDone, which returns rewards only
 * once. Deserialize rebuilds the tasks and rewards from JSON and links each task back to this
 * quest, and Serialize writes the same keys.
 */
using UnityEngine;
using System.Collections.Generic;
using Mimenia.SDK.Items;

[System.Serializable]
public class OtherQuestInfo
{
	public OtherQuestState state;
	protected JsonObject serialized;

	public OtherQuestTask[] tasks = { };
	public List<Item[]> rewards = new List<Item[]>();

	public OtherQuestInfo(OtherQuestTask[] tasks)
	{
		this.tasks = tasks;
		state = OtherQuestState.active;
	}

	public OtherQuestInfo() {}

	public List<Item[]> SetDone()
	{
		// Only unfinished tasks add rewards; the returned list also holds any rewards added
		// earlier.
		foreach(OtherQuestTask task in tasks)
		{
			if (task.State != OtherQuestState.done)
				rewards.Add(task.SetQuestTaskDone());
		}

		state = OtherQuestState.done;

		return rewards;
	}

	public bool CheckTasksDone()
	{
		// An empty task list counts as done, and the state becomes done only when every task is
		// done.
		foreach (OtherQuestTask task in tasks)
		{
			if (task.State != OtherQuestState.done)
				return false;
		}
		state = OtherQuestState.done;
		return true;
	}

	public void SetTaskDone(OtherQuestTask pTask)
	{
		// A task that is already done returns null, which is added as a null entry; Serialize
		// skips such entries.
		rewards.Add(pTask.SetQuestTaskDone());
	}

	public void SetTaskLoad(OtherQuestTask pTask)
	{
		if(pTask.State == OtherQuestState.active)
			pTask.SetQuestTaskSBLoad();
	}

	public List<Item> NeededItemQuest()
	{
		List<Item> items = new List<Item>();
		foreach (OtherQuestTask task in tasks)
		{
			// Tasks in the sbLoad state still count as needed.
			if (task.State != OtherQuestState.done)
				items.Add(task.Item);
		}

		return items;
	}

	virtual public void Deserialize(JsonObject data)
	{
		if (data == null)
			return;
		serialized = data;

		JsonArray jpTasks = JSONHelper.Get<JsonArray>(data, "tasks");
		// Tasks are replaced only when the key is present; otherwise the existing array is kept.
		if (jpTasks != null)
		{
			tasks = new OtherQuestTask[jpTasks.Count];
			for (int i = jpTasks.Count - 1; i >= 0; i--)
			{
				JsonObject taskData = (JsonObject)jpTasks[i]; 
				tasks[i] = new OtherQuestTask(this); 
				tasks[i].Deserialize(taskData);
			}	
		}

		JsonArray jPRewards = JSONHelper.Get<JsonArray>(data, "rew");
		if(jPRewards != null)
		{
			rewards = new List<Item[]>();
			for(int i = jPRewards.Count - 1; i >= 0; i--)
			{
				Item[] item; 
				// A reward entry may be a single object or an array of objects. Both become an
				// Item[] read from iR and cR, with 0 for missing keys.
				if (!(jPRewards[i] is JsonArray))
				{
					item = new Item[1];
					JsonObject temp = (JsonObject)jPRewards[i];
					var itemID = JSONHelper.Get(temp, "iR", 0);
					var itemCount = JSONHelper.Get(temp, "cR", 0);
					item[0] = new Item(itemID, itemCount);
				}
				else
				{
					JsonArray temp = (JsonArray)jPRewards[i];
					item = new Item[temp.Count];
					for(int j = temp.Count - 1; j >= 0; j--)
					{
						JsonObject subTemp = (JsonObject)temp[j];
						var itemID = JSONHelper.Get(subTemp, "iR", 0);
						var itemCount = JSONHelper.Get(subTemp, "cR", 0);
						item[j] = new Item(itemID, itemCount);
					}
				}
				rewards.Add(item);
			}
		}

        state = data.ContainsKey("done") ? OtherQuestState.done : OtherQuestState.active;
    }

	virtual public JsonObject Serialize()
	{
		var temp = new JsonObject();

		if (tasks != null)
		{
			JsonArray mTasks = new JsonArray();
			foreach (OtherQuestTask task in tasks)
			{
				if (task != null)
					mTasks.Add(task.Serialize());
			}
			temp.Add("tasks", mTasks);
			// Only the key matters, since Deserialize checks for done and the value is always the
			// string active. No state key is written when tasks is null.
			temp.Add((state == OtherQuestState.done) ? "done" : "active", "active");
		}
		else
			Debug.LogError("tasks is null in quest");

		if (rewards != null)
		{
			JsonArray rewardJsons = new JsonArray();

			foreach (Item[] reward in rewards)
			{
				if (reward == null)
					continue;
				JsonArray rew = new JsonArray();
				foreach (Item item in reward)
				{
					if (item == null)
						continue;

					JsonObject subRew = new JsonObject(); 
					subRew.Add("iR", item.id);
					subRew.Add("cR", (int)item.Count);
					rew.Add(subRew);
				}

				rewardJsons.Add(rew);
			}

			temp.Add("rew", rewardJsons);
		}
		else
			Debug.LogError("reward is null in quest");

		serialized = temp;
		return serialized;
	}

	public OtherQuestInfo Clone()
	{
		// Shallow copy: the clone shares the tasks array and the rewards list with this quest.
		OtherQuestInfo other = base.MemberwiseClone() as OtherQuestInfo;

		return other;
	}
}

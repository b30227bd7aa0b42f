/*
 * Extends a quest with a name and a special flag. It totals the experience and coin rewards across
 * its tasks and asks the player's inventory whether the quest's items can be handed in. It also
 * adds the name and flag to the JSON form.
 */
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using UnityEngine;

public class CarQuestInfo : OtherQuestInfo
{
    public CarQuestInfo()
    {
    }

    public CarQuestInfo(OtherQuestInfo quest)
    {
        // Shares the source quest's tasks array rather than copying it; rewards are not carried
        // over.
        tasks = quest.tasks;
        state = quest.state;
    }

    public string       Name{ get; set; }
    public bool         IsPremade{ get; set; }
    public bool         IsSpecialQuest{ get; set; }
    public int          Number{ get; set; }

    public int GetExpReward()
    {
        if (tasks == null)
            return 0;
        int res = 0;
        int expId = Player.Current.Items.Experience.id;
        // Sums the counts of reward items matching the experience id over every task; for example,
        // tasks rewarding 50 and 30 experience give 80.
        foreach(var item in tasks)
        {
            foreach(var rI in item.RewardItems)
            {
                if (rI.id == expId)
                    res += (int)rI.Count;
            }
        }
        return res;
    }

    public int GetCoinReward()
    {
        int res = 0;
        int goldId = Player.Current.Items.Coins.id;
        foreach (var item in tasks)
        {
            foreach (var rI in item.RewardItems)
            {
                if (rI.id == goldId)
                    res += (int)rI.Count;
            }
        }
        return res;
    }

    public bool IsReady()
    {
        List<Item> items = new List<Item>();
        foreach (var item in tasks)
        {
            if (item != null)
                items.Add(item.State == OtherQuestState.done ? new Item(item.Item.id, 0) : item.Item);
        }
        return Player.Current.Items.CanRemoveItems(items);
    }

    override public void Deserialize(JsonObject data)
    {
        base.Deserialize(data);

        if (data != null)
        {
            Name = JSONHelper.Get<string>(data, "qname");
            // The flag is read from the presence of the key, and Serialize writes the key only
            // when the flag is true.
            IsSpecialQuest = data.ContainsKey("spec");
        }
    }

    override public JsonObject Serialize()
    {
        var temp = base.Serialize();

        temp.Add("qname", Name);

        if (IsSpecialQuest)
            temp.Add("spec", IsSpecialQuest);

        serialized = temp;

        return serialized;
    }
}

/*
 * Quest task row for delivering an item. CheckEnough sets up the row from the quest state and the
 * amount the player holds. Done or loaded tasks show the full count. An active task the player can
 * cover is marked loaded at once. A short task shows a gem price for the missing amount and a buy
 * button. Init connects the buy and load buttons to payment calls that then update the quest and
 * call refresh.
 */
using Mimenia.SDK;
using UnityEngine;
using UnityEngine.UI;

public class LoadItemPrefab : BuyItemPrefab
{
    [SerializeField]
    protected Button loadItemButton;

    /// <summary>
    /// true shows the ok image and hides the load button; the buy button is hidden in both cases.
    /// </summary>
    public virtual bool LoadedItem
    {
        set
        {
            loadItemButton.gameObject.SetActive(!value);
            okImage.enabled = value;
            buyItemButton.gameObject.SetActive(false);
        }
    }

    protected override void CheckEnough()
    {
        if (myQuest.State != OtherQuestState.active)
        {
            countText.color = GUIItem.GoodColor;
            countText.text = string.Concat(myItem.Count, "/", myItem.Count);
            // Only a done task shows as fully loaded; other non-active states leave the load
            // button visible.
            LoadedItem = myQuest.State == OtherQuestState.done;
            return;
        }

        int count = (int)myItem.Count;
        int needCount = Player.Current.Items.ItemCount(myItem.id);

        bool loaded = count <= needCount;
        
        if (loaded)
        {
            myQuest.Quest.SetTaskLoad(myQuest);
            // Checks again after marking the task loaded. The repeat stops only when SetTaskLoad
            // moves the quest out of the active state.
            CheckEnough();
            return;
        }
        
        buyItemButton.gameObject.SetActive(true);
        loadItemButton.gameObject.SetActive(false);
        okImage.enabled = false;
        countText.color = GUIItem.BadColor;
        countText.text = string.Concat(needCount, "/", count);
        // Prices only the shortage, e.g. 10 needed and 4 held shows "4/10" and costs gems for 6.
        gemPrice = Payment.GetHardPrice(new Mimenia.SDK.Items.Item(myItem.id, count - needCount));
        price.text = gemPrice.ToString();
    }

    protected virtual void LoadItemClick()
    {
        myQuest.Quest.SetTaskDone(myQuest);
    }

    protected virtual void BuyItemClick()
    {
        myQuest.Quest.SetTaskLoad(myQuest);
    }

    private OtherQuestTask myQuest;

    public virtual void Init(OtherQuestTask quest, System.Action refresh)
    {
        myQuest = quest;
        myItem = quest.Item;
        image.sprite = quest.Item.Data.icon;
        CheckEnough();

        // Clearing the listeners first keeps repeated Init calls from stacking handlers.
        buyItemButton.onClick.RemoveAllListeners();
        loadItemButton.onClick.RemoveAllListeners();

        buyItemButton.onClick.AddListener(() =>
        {
            var items = new System.Collections.Generic.List<Mimenia.SDK.Items.Item>();
            items.Add(myItem);
            // After the shortage is bought, the task is marked loaded and the caller's refresh
            // runs.
            Payment.PurchaseShortage(items, Mimenia.SDK.Plugins.StatisticTag.QUEST, () =>
            {
                BuyItemClick();
                refresh.Execute();
            });
        });
        loadItemButton.onClick.AddListener(() =>
        {
            // Paying the item hands it in; the task is then marked done and refresh runs.
            Payment.Pay(myItem, Mimenia.SDK.Plugins.StatisticTag.QUEST, ()=>
            {
                LoadItemClick();
                refresh.Execute();
            });
        });
    }
}

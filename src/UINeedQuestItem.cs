/*
 * Shows a quest's tasks as loadable rows and builds a parallel item list. That list is passed to
 * the inherited CheckButtonActive to set the button state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Mimenia.SDK.Items;


public class UINeedQuestItem : UINeedBuyItem
{
    protected List<Item> items;

    protected virtual void SetItems(OtherQuestInfo questInfo)
    {
        if (!this.IsOpened)
        {
            this.Open();
        }
        int prefabIndex = 0;
        itemsList.Clear();
        var tasks = questInfo.tasks;
        items = new List<Item>();
        foreach (var elem in tasks)
        {
            // Each row's callback reruns this method with the same quest, rebuilding every row and
            // the item list.
            Action onBuy = () => SetItems(questInfo);
            ((LoadItemPrefab)itemsList.getElement(prefabIndex++))
                .Init(elem, onBuy);
            // An active task adds a new Item made from its item id and 0; any other state adds the
            // task's own item.
            items.Add(elem.State != OtherQuestState.active ? elem.Item :
                new Item( elem.Item.id,0));
        }
        CheckButtonActive(items);
    }
}

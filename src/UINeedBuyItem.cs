using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// The needed-items window whose rows can buy what is missing. OK is usable only when every item
/// is there.
/// </summary>
public class UINeedBuyItem : UINeedItem
{
    /// <summary>
    /// One BuyItemPrefab row per item; a purchase in a row redraws all of them.
    /// </summary>
    public override void SetItems(IList<Item> items, StatisticTag pTag, GameObject pObj)
    {
        myTag = pTag;
        myObj = pObj;
        List<Item> list = new List<Item>(items);
        int prefabIndex = 0;
        itemsList.Clear();
        foreach (Item item in list)
            ((BuyItemPrefab)itemsList.getElement(prefabIndex++)).Init(item, () => SetItems(list, pTag, pObj), pTag, pObj);
        CheckButtonActive(list);
    }

    /// <summary>
    /// OK works only when every item has a count (a zero one is not ready yet) and the player holds
    /// them all.
    /// </summary>
    protected void CheckButtonActive(List<Item> _items)
    {
        bool ready = true;
        foreach (Item item in _items)
        {
            if (item.Count <= 0)
                ready = false;
        }
        okButton.enabled = ready && Player.Current.Items.CanRemoveItems(_items);
    }
}

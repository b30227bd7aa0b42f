using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A needed item with "owned/needed", a tick when there is enough and otherwise a button that
/// buys the shortfall for gems.
/// </summary>
public class BuyItemPrefab : ClickableItemPrefab
{
    [SerializeField]
    protected Image okImage;
    [SerializeField]
    protected Button buyItemButton;
    /// <summary>
    /// The gem price of the shortfall.
    /// </summary>
    [SerializeField]
    protected Text price;

    protected Item myItem;
    protected int gemPrice;

    private Action refresh;
    private StatisticTag statisticTag;
    private GameObject payer;

    /// <summary>
    /// _refresh runs after a purchase, so the window can redraw every row.
    /// </summary>
    public virtual void Init(Item _item, Action _refresh, StatisticTag _tag, GameObject _object)
    {
        myItem = _item;
        myId = _item.id;
        showHint = true;
        refresh = _refresh;
        statisticTag = _tag;
        payer = _object;
        image.sprite = _item.Data != null ? _item.Data.icon : null;
        CheckEnough();

        buyItemButton.onClick.RemoveAllListeners();
        buyItemButton.onClick.AddListener(() =>
        {
            Payment.PurchaseShortage(new List<Item> { myItem }, statisticTag, () =>
            {
                CheckEnough();
                refresh.Execute();
            }, null, payer);
        });
    }

    protected virtual void CheckEnough()
    {
        int need = myItem.Count;
        int have = Player.Current.Items.ItemCount(myItem.id);
        bool enough = have >= need;

        okImage.enabled = enough;
        buyItemButton.gameObject.SetActive(!enough);
        countText.color = enough ? GUIItem.GoodColor : GUIItem.BadColor;
        countText.text = string.Concat(have, "/", need);
        if (!enough)
        {
            gemPrice = Payment.GetHardPrice(new Item(myItem.id, need - have));
            price.text = gemPrice.ToString();
        }
    }
}

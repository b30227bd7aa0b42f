using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.GUI;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using UnityEngine;

/// <summary>
/// Paying with the current player's items. Pay takes the items when the player has them all;
/// otherwise it offers (in UINeedResourcesInterface) to buy what is missing with gems and then
/// takes them. PurchaseShortage only buys what is missing. Gems themselves cannot be bought with
/// gems: a shortage of gems goes to the fail callback, or opens the gem bank when there is none.
/// </summary>
public static class Payment
{
    public delegate void EventHandler();

    /// <summary>
    /// True while a payment moves items, so item effects raised by it can be told apart.
    /// </summary>
    public static bool DidPaid { get; private set; }

    public static void Pay(Item _item, StatisticTag _tag, EventHandler _onPaid, EventHandler _onFail = null, GameObject _object = null)
    {
        Pay(_item == null ? null : new List<Item> { _item }, _tag, _onPaid, _onFail, _object);
    }

    /// <summary>
    /// Takes the items and calls _onPaid. When some are missing, the player is shown what is
    /// missing and its gem price: accepting buys it and pays (or, short of gems, fails as
    /// PurchaseShortage does); closing the window calls _onFail.
    /// </summary>
    public static void Pay(IList<Item> _items, StatisticTag _tag, EventHandler _onPaid, EventHandler _onFail = null, GameObject _object = null)
    {
        PlayerItems playerItems = Player.Current.Items;
        List<Item> missing = _items == null ? null : playerItems.NotEnought(_items);
        if (missing == null)
        {
            Take(_items, _tag, _object);
            if (_onPaid != null) _onPaid();
            return;
        }
        var window = GUIManager.Instance.GetWindow<UINeedResourcesInterface>();
        window.Open();
        window.Set(missing, GetHardPrice(missing), () =>
        {
            PurchaseShortage(_items, _tag, () =>
            {
                Take(_items, _tag, _object);
                if (_onPaid != null) _onPaid();
            }, _onFail, _object);
        }, _onFail, _tag, _object);
    }

    /// <summary>
    /// Buys with gems whatever of _items the player lacks (nothing is taken from the items
    /// themselves) and calls _onSuccess; with nothing missing it calls _onSuccess at once. When the
    /// gems do not suffice, or gems are what is missing, _onFail is called, or without it the gem
    /// bank opens.
    /// </summary>
    public static void PurchaseShortage(IList<Item> _items, StatisticTag _tag, EventHandler _onSuccess, EventHandler _onFail = null, GameObject _object = null)
    {
        PlayerItems playerItems = Player.Current.Items;
        List<Item> missing = _items == null ? null : playerItems.NotEnought(_items);
        if (missing == null)
        {
            if (_onSuccess != null) _onSuccess();
            return;
        }
        int price = GetHardPrice(missing);
        int gemsId = ItemDatabase.instance.bankCurrencyId;
        if (missing.Exists(_item => _item.id == gemsId) || !playerItems.CanRemoveItem(gemsId, price))
        {
            if (_onFail != null)
                _onFail();
            else
                UIBank.ShowGem(_tag);
            return;
        }
        DidPaid = true;
        try
        {
            playerItems.RemoveItem(gemsId, price, _object, _tag);
            playerItems.AddItems(missing, _object, _tag, ProcessMethod.NoCheck);
        }
        finally
        {
            DidPaid = false;
        }
        if (_onSuccess != null) _onSuccess();
    }

    /// <summary>
    /// The gem price of the stack: its worth in the basic currency (BasicPrice each) turned into
    /// gems, rounded up.
    /// </summary>
    public static int GetHardPrice(Item _item)
    {
        if (_item == null || _item.Data == null)
            return 0;
        return Mathf.CeilToInt(ItemDatabase.instance.SoftToHard * _item.Data.BasicPrice * (int) _item.Count);
    }

    private static int GetHardPrice(IList<Item> _items)
    {
        int price = 0;
        foreach (Item item in _items)
        {
            price += GetHardPrice(item);
        }
        return price;
    }

    private static void Take(IList<Item> _items, StatisticTag _tag, GameObject _object)
    {
        DidPaid = true;
        try
        {
            Player.Current.Items.RemoveItems(_items, _object, _tag);
        }
        finally
        {
            DidPaid = false;
        }
    }
}

using System;
using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using Mimenia.SDK.Items;
using Mimenia.SDK.Plugins;
using Mimenia.SDK.Tools;
using UnityEngine;

/// <summary>
/// A travelling trader (the festival stall). It sells a stock of goods, drawn from its job
/// queue's recipes (the good is the recipe's item, the price its first component, else twice the
/// good's basic price in coins) and renewed at the RestockHours of the day. It buys goods for
/// coins at their basic price: after a sale it is away for a while, and the coins wait for the
/// player when it is back. Stock and sale slots can be bought with gems.
/// </summary>
public class EntityTrader : EntityBase {
    /// <summary>
    /// A good in stock, marked once bought.
    /// </summary>
    public class ItemFlagged : Item {
        public bool IsBought;

        public ItemFlagged(int _id, int _count = 0) : base(_id, _count) {
        }

        public ItemFlagged(Item _item) : base(_item) {
        }
    }

    /// <summary>
    /// Hours of the day (device clock) at which the stock is renewed.
    /// </summary>
    public int[] RestockHours = { 5, 17 };

    private readonly List<ItemFlagged> items = new List<ItemFlagged>();
    private long lastRestock;
    private int stockSlotsBought;
    private int sellSlotsBought;
    private long nextAvailableTime;
    private int nextAvailableDuration;

    /// <summary>
    /// Coins earned by the last sale, waiting to be collected.
    /// </summary>
    public List<Item> Reward = new List<Item>();

    #region Designer values

    private int StockSlots {
        get { return FilterValues.GetValue(EntityData, "stockSlots", 3) + stockSlotsBought; }
    }

    private int SellSlots {
        get { return FilterValues.GetValue(EntityData, "sellSlots", 3) + sellSlotsBought; }
    }

    /// <summary>
    /// Seconds the trader is away per unit sold.
    /// </summary>
    private int SellTime {
        get { return FilterValues.GetValue(EntityData, "sellTime", 60); }
    }

    private List<ItemCraftData> Offers {
        get {
            var settings = EntityData.GetSettings<ComponentJobQueueSettings>();
            return settings == null ? new List<ItemCraftData>() : settings.RecipeList;
        }
    }

    #endregion

    #region Buying from the trader

    /// <summary>
    /// The stock, renewed first when a restock hour has passed since the last renewal.
    /// </summary>
    public List<ItemFlagged> Items {
        get {
            if (lastRestock < LastRestockTime()) {
                Restock();
            }
            return items;
        }
    }

    private ItemCraftData GetOffer(Item _item) {
        return _item == null ? null : Offers.Find(o => o != null && o.Item != null && o.Item.id == _item.id);
    }

    public Item GetBuyPrice(ItemFlagged _item) {
        var offer = GetOffer(_item);
        if (offer != null && offer.Components != null && offer.Components.Count > 0) {
            return new Item(offer.Components[0]);
        }
        int basic = _item == null || _item.Data == null ? 0 : _item.Data.BasicPrice;
        return new Item(Player.Items.Coins.id, basic * 2 * (_item == null ? 0 : (int)_item.Count));
    }

    /// <summary>
    /// Pays for a good in stock and hands it over. False when it is gone or not paid at once (a
    /// shortfall is offered for gems and the good handed over when that is paid).
    /// </summary>
    public bool Buy(ItemFlagged _item) {
        if (_item == null || _item.IsBought || !items.Contains(_item)) {
            return false;
        }
        var price = GetBuyPrice(_item);
        if (price.Count > 0 && !Player.Items.RemoveItem(price, ViewGameObject, StatisticTag.BUY)) {
            Payment.Pay(price, StatisticTag.BUY, () => Deliver(_item), null, ViewGameObject);
            return false;
        }
        Deliver(_item);
        return true;
    }

    private void Deliver(ItemFlagged _item) {
        _item.IsBought = true;
        Player.Items.AddItem(_item.id, (int)_item.Count, ViewGameObject, StatisticTag.BUY, ProcessMethod.NoCheck);
    }

    /// <summary>
    /// Gems to renew the stock now: the price of the time left until the next restock hour.
    /// </summary>
    public int BuySpeedupPrice() {
        return GamePricing.SpeedUpPrice(Math.Max(1L, NextRestockTime() - Clocks.time));
    }

    public void BuySpeedup() {
        if (Player.Items.RemoveItem(Player.Items.Gems.id, BuySpeedupPrice(), ViewGameObject, StatisticTag.SPEED_UP)) {
            Restock();
        }
    }

    public Item GetBuySlotPrice() {
        return new Item(Player.Items.Gems.id, 10 * (stockSlotsBought + 1));
    }

    public void BuyStockSlot() {
        var price = GetBuySlotPrice();
        if (Player.Items.RemoveItem(price, ViewGameObject, StatisticTag.SLOTBUY)) {
            stockSlotsBought++;
            AddOffer();
        }
    }

    private void Restock() {
        lastRestock = Clocks.time;
        items.Clear();
        for (int i = StockSlots; i > 0; i--) {
            AddOffer();
        }
    }

    private void AddOffer() {
        var offer = Offers.GetRandom();
        if (offer != null && offer.Item != null) {
            items.Add(new ItemFlagged(offer.Item));
        }
    }

    /// <summary>
    /// The latest restock hour not later than now, as a Clocks time.
    /// </summary>
    private long LastRestockTime() {
        DateTime now = DateTime.Now;
        DateTime latest = DateTime.MinValue;
        foreach (int hour in RestockHours) {
            DateTime today = now.Date.AddHours(hour);
            DateTime candidate = today <= now ? today : today.AddDays(-1);
            if (candidate > latest) {
                latest = candidate;
            }
        }
        return latest == DateTime.MinValue ? 0L : latest.ToTime();
    }

    private long NextRestockTime() {
        DateTime now = DateTime.Now;
        DateTime next = DateTime.MaxValue;
        foreach (int hour in RestockHours) {
            DateTime today = now.Date.AddHours(hour);
            DateTime candidate = today > now ? today : today.AddDays(1);
            if (candidate < next) {
                next = candidate;
            }
        }
        return next == DateTime.MaxValue ? Clocks.time : next.ToTime();
    }

    #endregion

    #region Selling to the trader

    /// <summary>
    /// Back from the last sale.
    /// </summary>
    public bool IsAvailable {
        get { return Clocks.time >= nextAvailableTime; }
    }

    public DateTime NextAvailable {
        get { return DateTime.Now.AddSeconds(nextAvailableTime - Clocks.time); }
    }

    /// <summary>
    /// How long the trader is away after the last sale, in seconds.
    /// </summary>
    public int NextAvailableDuration {
        get { return nextAvailableDuration; }
    }

    /// <summary>
    /// Sale slots, not counting the ones the waiting coins take.
    /// </summary>
    public int MaxSellItems {
        get { return SellSlots + Reward.Count; }
    }

    /// <summary>
    /// The most of a good one sale slot takes.
    /// </summary>
    public int GetMaxBuyCount(ItemData _item) {
        return FilterValues.GetValue(EntityData, "maxCount", 10);
    }

    public Item GetSellPrice(Item _item) {
        int basic = _item == null || _item.Data == null ? 0 : _item.Data.BasicPrice;
        return new Item(Player.Items.Coins.id, basic * (_item == null ? 0 : (int)_item.Count));
    }

    /// <summary>
    /// Seconds the trader is away to sell these goods.
    /// </summary>
    public long GetWaitTime(List<Item> _items) {
        long count = 0;
        foreach (var item in _items) {
            count += (int)item.Count;
        }
        return Math.Max(SellTime, count * SellTime);
    }

    /// <summary>
    /// Takes the goods and leaves to sell them; their coins wait in Reward. False when the trader
    /// is away or the player does not have the goods.
    /// </summary>
    public bool Sell(List<Item> _items) {
        if (!IsAvailable || _items == null || _items.Count == 0) {
            return false;
        }
        int coins = 0;
        foreach (var item in _items) {
            coins += (int)GetSellPrice(item).Count;
        }
        if (!Player.Items.RemoveItems(_items, ViewGameObject, StatisticTag.ItemSale)) {
            return false;
        }
        if (coins > 0) {
            Reward.Add(new Item(Player.Items.Coins.id, coins));
        }
        nextAvailableDuration = (int)GetWaitTime(_items);
        nextAvailableTime = Clocks.time + nextAvailableDuration;
        return true;
    }

    /// <summary>
    /// Gems to bring the trader back now.
    /// </summary>
    public int SellSpeedupPrice() {
        return GamePricing.SpeedUpPrice(Math.Max(1L, nextAvailableTime - Clocks.time));
    }

    public void SellSpeedup() {
        if (IsAvailable) {
            return;
        }
        if (Player.Items.RemoveItem(Player.Items.Gems.id, SellSpeedupPrice(), ViewGameObject, StatisticTag.SPEED_UP)) {
            nextAvailableTime = Clocks.time;
        }
    }

    /// <summary>
    /// Collects waiting coins.
    /// </summary>
    public void GetReward(Item _item) {
        if (_item == null || !Reward.Contains(_item)) {
            return;
        }
        if (Player.Items.AddItem(_item, ViewGameObject, StatisticTag.ItemSale, ProcessMethod.NoCheck)) {
            Reward.Remove(_item);
        }
    }

    public Item GetSellSlotPrice() {
        return new Item(Player.Items.Gems.id, 10 * (sellSlotsBought + 1));
    }

    public void BuySellSlot() {
        var price = GetSellSlotPrice();
        if (Player.Items.RemoveItem(price, ViewGameObject, StatisticTag.SLOTBUY)) {
            sellSlotsBought++;
        }
    }

    #endregion

    #region Serialization

    public override JsonObject Serialize() {
        var data = base.Serialize();
        var stock = new JsonArray(items.Count);
        foreach (var item in items) {
            var json = item.Serialize();
            if (item.IsBought) {
                json["b"] = true;
            }
            stock.Add(json);
        }
        data["it"] = stock;
        var reward = new JsonArray(Reward.Count);
        foreach (var item in Reward) {
            reward.Add(item.Serialize());
        }
        data["rw"] = reward;
        data["lr"] = lastRestock;
        data["ss"] = stockSlotsBought;
        data["sl"] = sellSlotsBought;
        data["na"] = nextAvailableTime;
        data["nd"] = nextAvailableDuration;
        return data;
    }

    public override void Deserialize(JsonObject _data) {
        base.Deserialize(_data);
        items.Clear();
        var stock = JSONHelper.Get<JsonArray>(_data, "it", null);
        if (stock != null) {
            foreach (JsonObject json in stock) {
                items.Add(new ItemFlagged(new Item(json)) { IsBought = JSONHelper.Get(json, "b", false) });
            }
        }
        Reward.Clear();
        var reward = JSONHelper.Get<JsonArray>(_data, "rw", null);
        if (reward != null) {
            foreach (JsonObject json in reward) {
                Reward.Add(new Item(json));
            }
        }
        lastRestock = JSONHelper.Get(_data, "lr", 0L);
        stockSlotsBought = JSONHelper.Get(_data, "ss", 0);
        sellSlotsBought = JSONHelper.Get(_data, "sl", 0);
        nextAvailableTime = JSONHelper.Get(_data, "na", 0L);
        nextAvailableDuration = JSONHelper.Get(_data, "nd", 0);
    }

    #endregion
}

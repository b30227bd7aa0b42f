/*
 * Extension methods that answer build, price, count and limit questions about an EntityData for
 * Mimenia.SDK.Player.Current, so callers need not pass a player. MinLevel is the one method here
 * that does not use the player.
 */
using Mimenia.SDK.Items;

internal static class EntityHelper {
    #region TIME
    public static int BuildTime(this EntityData _data) {
        return _data.GetBuildTime(Mimenia.SDK.Player.Current);
    }

    public static int BuildReward(this EntityData _data) {
        return _data.GetBuildReward(Mimenia.SDK.Player.Current);
    }
    #endregion

    #region PRICE
    public static Item Price(this EntityData _data) {
        // A null data gives an Item of the basic currency with amount 0, without calling into the
        // data.
        if (_data == null) {
            return new Item(ItemDatabase.instance.basicCurrency, 0);
        }

        return _data.GetPrice(Mimenia.SDK.Player.Current);
    }

    public static Item SellPrice(this EntityData _data) {
        return _data.SellPrice(Mimenia.SDK.Player.Current);
    }
    #endregion

    #region COUNT
    public static int Count(this EntityData _data) {
        // Counts the current player's entities built from this data, using the list the player's
        // entity controller returns.
        return Mimenia.SDK.Player.Current.Entities.GetEntities(_data).Count;
    }
    #endregion

    public static EntityData.CanBuyInfo Buyable(this EntityData _data) {
        return _data.CanBuy(Mimenia.SDK.Player.Current);
    }

    public static int MaxCount(this EntityData _data) {
        return _data.GetMaximum(Mimenia.SDK.Player.Current);
    }

    public static int MinLevel(this EntityData _data) {
        return _data.GetMinLevel();
    }
}

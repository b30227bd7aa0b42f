using Mimenia.SDK.Plugins;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// An item count changed: item id, the change (negative when taken) and where it came from.
    /// </summary>
    public delegate void PlayerItemsHandler(int _id, int _count, StatisticTag _statisticTag);
}

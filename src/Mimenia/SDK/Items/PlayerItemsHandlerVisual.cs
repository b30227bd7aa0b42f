using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// An item change to show: item id, the change, the object it came from (or null), how to show
    /// it, and whether the item was got for the first time since the load.
    /// </summary>
    public delegate void PlayerItemsHandlerVisual(int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem);
}

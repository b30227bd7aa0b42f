using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// PlayerItemsHandlerVisual for any player, with the player whose items changed.
    /// </summary>
    public delegate void PlayerItemsHandlerVisualGlobal(Player _player, int _id, int _count, GameObject _object, DisplayType _type, bool _isFirstItem);
}

using Mimenia.SDK.Plugins;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// A stack of items lying on the map, shown by its icon. A tap on it gives it to the current
    /// player and removes it; when the storage has no room it stays.
    /// </summary>
    public class ItemObject : MonoBehaviour, IClickable
    {
        public Item Item;

        /// <summary>
        /// Puts a copy of the stack at the world position.
        /// </summary>
        public static ItemObject Create(Item _item, Vector3 _position)
        {
            var gameObject = new GameObject("Item " + (_item.name ?? _item.id.ToString()));
            gameObject.layer = LayersManager.clickableLayer;
            gameObject.transform.position = _position;
            var itemObject = gameObject.AddComponent<ItemObject>();
            itemObject.Item = new Item(_item);
            var renderer = gameObject.AddComponent<SpriteRenderer>();
            renderer.sprite = _item.Data == null ? null : _item.Data.icon;
            gameObject.AddComponent<BoxCollider>();
            return itemObject;
        }

        public void OnTap()
        {
            if (Player.Current.Items.AddItem(Item, gameObject, StatisticTag.DROP, ProcessMethod.Reject, DisplayType.Drop))
                Destroy(gameObject);
        }
    }
}

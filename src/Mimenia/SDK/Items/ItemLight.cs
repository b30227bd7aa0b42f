/*
 * Serializable id-and-count record that builds its Item on first access and caches it, so later
 * conversions and Data lookups reuse that instance.
 */
namespace Mimenia.SDK.Items {
    
    [System.Serializable]
    public class ItemLight {
        private Item asItem;
        public int id;
        public int Count;

        /// <summary>
        /// Later edits to id or Count do not change the cached Item.
        /// </summary>
        public Item AsItem { get => asItem ?? (asItem = new Item(id, Count)); }

        public static implicit operator Item(ItemLight _item) => (_item == null) ? null : _item.AsItem;

        public ItemData Data => (AsItem ==null)? null : AsItem.Data;

        public static Item[] AsItems(System.Collections.Generic.IList<ItemLight> _items) {
            var _newList = new Item[_items.Count];
            for (int _i = _items.Count - 1; _i >= 0; --_i) {
                _newList[_i] = _items[_i].AsItem;
            }
            return _newList;
        }
    }
}

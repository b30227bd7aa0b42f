using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// A stack of one item: the item's id in the ItemDatabase and how many. Saved as {"i": id,
    /// "c": count}. Note that + and - change the stack on their left and return it, so
    /// "stack += 5" adds to the stack itself (as the inventory relies on).
    /// </summary>
    [Serializable]
    public class Item : ISerializable<JsonObject>
    {
        public int id = -1;
        public ProtectedValue Count;

        [NonSerialized]
        private ItemData data;

        public Item()
        {
        }

        public Item(int _id, int _count = 0)
        {
            id = _id;
            Count = _count;
        }

        public Item(ItemData _data, int _count = 0)
        {
            Data = _data;
            Count = _count;
        }

        /// <summary>
        /// A copy of the stack.
        /// </summary>
        public Item(Item _item)
        {
            id = _item.id;
            data = _item.data;
            Count = (int) _item.Count;
        }

        /// <summary>
        /// A stack as Serialize wrote it; null gives id -1 and count 0.
        /// </summary>
        public Item(JsonObject _data)
        {
            Deserialize(_data);
        }

        /// <summary>
        /// The item's entry in the ItemDatabase, or null for an unknown id. Setting it sets the id.
        /// </summary>
        public ItemData Data
        {
            get
            {
                if (data == null || data.id != id)
                    data = ItemDatabase.instance == null ? null : ItemDatabase.instance[id];
                return data;
            }
            set
            {
                data = value;
                id = value == null ? -1 : value.id;
            }
        }

        public string name
        {
            get { return Data == null ? null : Data.name; }
        }

        public ItemCategory Category
        {
            get { return Data.Category; }
        }

        /// <summary>
        /// Weightless items take no room in a storage.
        /// </summary>
        public bool IsWeightless
        {
            get { return Data != null && Data.Weightless; }
        }

        public Item Clone()
        {
            return new Item(this);
        }

        public JsonObject Serialize()
        {
            return new JsonObject { { "i", id }, { "c", (int) Count } };
        }

        public void Deserialize(JsonObject _data)
        {
            id = JSONHelper.Get(_data, "i", -1);
            Count = JSONHelper.Get(_data, "c", 0);
            data = null;
        }

        /// <summary>
        /// Multiplies every count by _multiplier, rounded to the nearest whole number, or up with
        /// _roundUp.
        /// </summary>
        public static void BoostItems(List<Item> _items, float _multiplier, bool _roundUp)
        {
            if (_items == null)
                return;
            foreach (Item item in _items)
            {
                if (item == null)
                    continue;
                float count = (int) item.Count * _multiplier;
                item.Count = _roundUp ? Mathf.CeilToInt(count) : Mathf.RoundToInt(count);
            }
        }

        public static Item operator +(Item _item, int _count)
        {
            _item.Count = (int) _item.Count + _count;
            return _item;
        }

        public static Item operator -(Item _item, int _count)
        {
            _item.Count = (int) _item.Count - _count;
            return _item;
        }

        /// <summary>
        /// Adds the count of _other (whatever its id) to _item.
        /// </summary>
        public static Item operator +(Item _item, Item _other)
        {
            if (!ReferenceEquals(_other, null))
                _item.Count = (int) _item.Count + (int) _other.Count;
            return _item;
        }

        /// <summary>
        /// Stacks are equal when they hold the same item, whatever the counts.
        /// </summary>
        public static bool operator ==(Item _a, Item _b)
        {
            if (ReferenceEquals(_a, _b))
                return true;
            if (ReferenceEquals(_a, null) || ReferenceEquals(_b, null))
                return false;
            return _a.id == _b.id;
        }

        public static bool operator !=(Item _a, Item _b)
        {
            return !(_a == _b);
        }
    }
}

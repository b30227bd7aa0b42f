using System;
using UnityEngine;

namespace Mimenia.SDK.Items
{
    /// <summary>
    /// An item with a fractional count, such as a reward per action that is multiplied before it is
    /// given; Round turns it into a whole stack.
    /// </summary>
    [Serializable]
    public class ItemFloat
    {
        public int id = -1;
        public float Count;

        public static ItemFloat operator *(ItemFloat _item, float _multiplier)
        {
            return new ItemFloat { id = _item.id, Count = _item.Count * _multiplier };
        }

        /// <summary>
        /// The stack with the count rounded to the nearest whole number.
        /// </summary>
        public Item Round()
        {
            return new Item(id, Mathf.RoundToInt(Count));
        }
    }
}

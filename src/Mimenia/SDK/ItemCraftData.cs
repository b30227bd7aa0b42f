using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.SDK
{
    /// <summary>
    /// A recipe: what it makes (Item, with the count made), what it takes (Components), how long
    /// it runs in seconds (Time; a negative time marks a recipe that is never produced) and the
    /// player level it needs.
    /// </summary>
    [Serializable]
    public class ItemCraftData
    {
        public Item Item = new Item();
        public List<Item> Components = new List<Item>();
        public int Time;
        public int Level;

        public ItemCraftData()
        {
        }

        /// <summary>
        /// A recipe that makes one of the item from nothing, at once.
        /// </summary>
        public ItemCraftData(ItemData _item)
        {
            Item = new Item(_item, 1);
        }
    }
}

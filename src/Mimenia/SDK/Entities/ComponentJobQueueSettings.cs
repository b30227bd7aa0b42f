using System;
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Designer settings of a production queue: the recipes the entity can make, how many jobs may
    /// wait in line, the price of extra slots and the optional bonus drop.
    /// </summary>
    public class ComponentJobQueueSettings : ScriptableObject, iComponentSettings {
        [Serializable]
        public class BonusItem {
            public ItemData Data;
            public int Count;
        }

        public List<ItemCraftData> RecipeList = new List<ItemCraftData>();

        /// <summary>
        /// Waiting slots owned from the start, and the most that can be bought. The running job
        /// does not take a slot.
        /// </summary>
        public byte queueSlotsBasic;
        public byte queueSlotsMax;

        /// <summary>
        /// Gem price of a slot; "i" is the slot's number above the basic count, from 1.
        /// </summary>
        [ExpressionArgument("i", 1, "Number of the slot bought above the basic count")]
        public Expression SlotPrice = new Expression("i * 10");

        /// <summary>
        /// With UseBonusTime every finished job adds Bonus to the drops, and the bonus ends
        /// BonusTime seconds after the last finish.
        /// </summary>
        public bool UseBonusTime;
        public int BonusTime;
        public BonusItem Bonus = new BonusItem();

        public Sprite CollectorImage;

        /// <summary>
        /// The recipe producing the given item, or null.
        /// </summary>
        public ItemCraftData GetRecipe(ItemData _item) {
            if (_item == null) {
                return null;
            }
            return RecipeList.Find(t => t != null && t.Item != null && t.Item.Data == _item);
        }

        /// <summary>
        /// The recipe producing the item with that id, or null.
        /// </summary>
        public ItemCraftData GetRecipe(int _itemId) {
            return RecipeList.Find(t => t != null && t.Item != null && t.Item.id == _itemId);
        }

        public bool GotRecipe(int _itemId) {
            return GetRecipe(_itemId) != null;
        }
    }
}

/*
 * Builds a drop from a recipe's item, a job or saved JSON, and writes ID and Count back under the
 * short keys that the JSON constructor reads.
 */
namespace Mimenia.SDK.Entities {
    /// <summary>
    /// A finished production waiting to be claimed: Count units of item ID.
    /// </summary>
    public class EntityDrop : EntityProduction {
        public EntityDrop(ItemCraftData _recipe) {
            // Without a recipe, item or item data, the drop is empty, with ID -1 and Count 0: the
            // same values a JSON object lacking its keys gives.
            bool hasItem = _recipe != null && _recipe.Item != null && _recipe.Item.Data != null;
            ID = hasItem ? _recipe.Item.id : -1;
            Count = hasItem ? (int)_recipe.Item.Count : 0;
        }

        public EntityDrop(EntityJob _job) {
            ID = _job.ID;
            Count = _job.Count;
        }

        public EntityDrop(JsonObject _data) {
            ID = JSONHelper.Get(_data, "i", -1);
            Count = JSONHelper.Get(_data, "c", 0);
        }

        public override JsonObject Serialize() {
            return new JsonObject {
                {"i", ID},
                {"c", Count},
            };
        }
    }
}

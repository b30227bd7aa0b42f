using Mimenia.SDK.Items;

namespace Mimenia.SDK.Entities {
    /// <summary>
    /// An amount of one item tied to a production queue: a job still running, or a drop waiting to
    /// be claimed.
    /// </summary>
    public abstract class EntityProduction {
        private ItemData asItem;

        /// <summary>
        /// Item id; below zero for a job that produces nothing.
        /// </summary>
        public int ID { get; protected set; }
        public int Count { get; set; }

        /// <summary>
        /// The catalogue item of ID, or null for a negative id.
        /// </summary>
        public ItemData AsItem {
            get {
                if (ID < 0) {
                    return null;
                }
                if (asItem == null || asItem.id != ID) {
                    asItem = ItemDatabase.instance[ID];
                }
                return asItem;
            }
        }

        /// <summary>
        /// Seconds left until the production is ready; 0 when it is.
        /// </summary>
        public virtual int Timer {
            get { return 0; }
        }

        /// <summary>
        /// Whole duration in seconds.
        /// </summary>
        public virtual int Length {
            get { return 0; }
        }

        public abstract JsonObject Serialize();

        public static implicit operator Item(EntityProduction _production) {
            return _production == null ? null : new Item(_production.ID, _production.Count);
        }
    }
}

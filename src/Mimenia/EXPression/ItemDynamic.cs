using System;
using System.Collections.Generic;
using Mimenia.SDK.Items;

namespace Mimenia.EXPression
{
    /// <summary>
    /// An item whose count is a formula, worked out when the stack is needed (e.g. a bonus that
    /// grows with the player's level "L").
    /// </summary>
    [Serializable]
    public class ItemDynamic
    {
        [Id(typeof(ItemDatabase))]
        public int id = -1;
        public Expression Count = new Expression("1");

        /// <summary>
        /// The stacks, one per entry in order, with the counts worked out (fraction dropped) from
        /// the arguments.
        /// </summary>
        public static Item[] AsItems(IList<ItemDynamic> _items, params Expression.Arg[] _arguments)
        {
            var result = new Item[_items.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = new Item(_items[i].id, _items[i].Count.EvaluateToInt(_arguments));
            }
            return result;
        }
    }
}

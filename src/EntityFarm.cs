/*
 * Adds farm rules on top of the producer. One is a check of whether a growable resource is used up
 * in the player's stock and on every farm. The other bundles item effects when a job starts.
 */
using Mimenia.SDK;
using Mimenia.SDK.Items;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

[RequireComponent(
    typeof(ComponentJobQueue),
    typeof(ComponentAnimator),
    typeof(ComponentMapObject))]
public class EntityFarm : EntityProducer {

    public EntityFarm () {
    }

    /// <summary>
    /// The int and Item overloads resolve to ItemData and defer to the last overload.
    /// </summary>
    public static bool IsAllSpent (int _itemsConsumedId, Player _player = null) {
        return EntityFarm.IsAllSpent(ItemDatabase.instance[_itemsConsumedId], _player);
    }
    public static bool IsAllSpent (Item _itemsConsumed, Player _player = null) {
        return EntityFarm.IsAllSpent(_itemsConsumed.Data, _player);
    }
    /// <summary>
    /// True only for a Resource tagged Growable that the player holds none of and that no farm is
    /// growing or holds as an unclaimed drop. For example, zero seeds with one farm growing them
    /// gives false. Any other item gives false even at zero count.
    /// </summary>
    public static bool IsAllSpent (ItemData _itemsConsumed, Player _player = null) {
        if (_itemsConsumed.Category == ItemCategory.Resource && _itemsConsumed.GotTag("Growable")) {
            if (_player == null) _player = Player.Current;
            if (_player.Items.ItemCount(_itemsConsumed.id) <= 0) {
                List<EntityFarm> farms = _player.Entities.GetEntities<EntityFarm>();
                foreach (var farm in farms) {
                    var job = farm.jobs.GetCurrentJob();
                    if (job != null && job.AsItem == _itemsConsumed) return false;
                    var drops = farm.jobs.GetDrop();
                    foreach (var drop in drops) {
                        if (drop.AsItem == _itemsConsumed) return false;
                    }
                }
                return true;
            }
        }
        return false;
    }

    public override bool StartJob (ItemCraftData _recipe) {
        Player.Items.EffectDelayBegin();
        bool started = base.StartJob(_recipe);
        var stack = Player.Items.EffectDelayEnd();
        // Effects raised by the base call are held back. If any were collected, one extra entry
        // with -1 for the recipe item is appended and all run together; otherwise nothing is
        // executed.
        if (stack.Stack.Count > 0) {
            stack.Stack.Add(new PlayerItems.OnItemUpdateStack(_recipe.Item.id, -1, ViewGameObject, DisplayType.Normal, false));
            Player.Items.EffectDelayExecute(stack);
        }
        // Returns the result of the base call.
        return started;
    }
}

/*
 * Returns the ScriptableObject components configured for a category, from the entity database
 * singleton or, for item categories, the item database singleton. Both overloads return a new
 * empty list when the database instance is null or no settings entry matches the category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Mimenia.SDK.Entities
{
    public static class EntityConnections
    {
        public static List<ScriptableObject> CategoryComponentList(EntityCategory category)
        {
            var entityDatabase = EntityDatabase.instance;
            if(entityDatabase == null)
            {
                Debug.LogError("EntityDatabase not found!");
                return new List<ScriptableObject>();
            }

            // Find returns the first entry whose category matches, or null when none does.
            var categorySettings = entityDatabase.categorySettings.Find(e => e.category == category);
            // Returns whatever the matched entry's Components yields.
            var response = categorySettings == null ? new List<ScriptableObject>() : categorySettings.Components;

            return response;
        }

        public static List<ScriptableObject> CategoryComponentList(Items.ItemCategory category)
        {
            var entityDatabase = ItemDatabase.instance;
            if(entityDatabase == null)
            {
                Debug.LogError("EntityDatabase not found!");
                return new List<ScriptableObject>();
            }

            // Same lookup as the entity overload, over the item database's category settings.
            var categorySettings = entityDatabase.categorySettings.Find(e => e.category == category);
            var response = categorySettings == null ? new List<ScriptableObject>() : categorySettings.Components;

            return response;
        }
    }
}

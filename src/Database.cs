using System;
using System.Collections.Generic;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// A list of entries reached by id (ItemDatabase, EntityDatabase, QuestDatabase, ...). An entry's
/// id is meant to be its index in the list; entries out of place are still found. Components holds
/// the shared component blocks the entries' categories use.
/// </summary>
public class Database : MonoBehaviour
{
    /// <summary>
    /// The shared component blocks (ScriptableObjects implementing iComponent), one per type.
    /// </summary>
    [Serializable]
    public class ComponentStorage
    {
        [SerializeField]
        private List<ScriptableObject> list = new List<ScriptableObject>();

        public List<iComponent> GetComponents()
        {
            var result = new List<iComponent>(list.Count);
            foreach (ScriptableObject component in list)
            {
                var block = component as iComponent;
                if (block != null)
                    result.Add(block);
            }
            return result;
        }

        /// <summary>
        /// The block of the type; one is made and kept when there is none yet.
        /// </summary>
        public iComponent RequestComponent(Type _type)
        {
            foreach (ScriptableObject component in list)
            {
                if (component != null && component.GetType() == _type)
                    return (iComponent) component;
            }
            ScriptableObject created = ScriptableObject.CreateInstance(_type);
            list.Add(created);
            return (iComponent) created;
        }
    }

    public List<DatabaseEntry> entries = new List<DatabaseEntry>();
    public ComponentStorage Components = new ComponentStorage();

    /// <summary>
    /// The highest id of an entry, -1 when there is none; arrays indexed by id are this plus one
    /// long.
    /// </summary>
    public int maxID
    {
        get
        {
            int max = -1;
            foreach (DatabaseEntry entry in entries)
            {
                if (entry != null && entry.id > max)
                    max = entry.id;
            }
            return max;
        }
    }

    /// <summary>
    /// The entry with the id, or null.
    /// </summary>
    public DatabaseEntry this[int _id]
    {
        get
        {
            if (_id >= 0 && _id < entries.Count && entries[_id] != null && entries[_id].id == _id)
                return entries[_id];
            return entries.Find(_entry => _entry != null && _entry.id == _id);
        }
    }

    /// <summary>
    /// The name of a category by its number; each database knows its own categories.
    /// </summary>
    public virtual string GetCategory(byte _index)
    {
        return _index.ToString();
    }
}

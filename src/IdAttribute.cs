using System;
using UnityEngine;

/// <summary>
/// Marks an int field (or list of ints) as ids of entries of a database, given by its type
/// (EntityDatabase, ItemDatabase, QuestDatabase, ...), so the inspector offers the entries by name.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class IdAttribute : PropertyAttribute
{
    public readonly Type Database;

    public IdAttribute(Type _database)
    {
        Database = _database;
    }
}

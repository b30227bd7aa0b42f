using System;
using UnityEngine;

/// <summary>
/// The inspector shows an id field as a choice among the entries of the database of type Database.
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TypeSwitchAttribute : PropertyAttribute
{
    public readonly Type Database;

    public TypeSwitchAttribute(Type _database)
    {
        Database = _database;
    }
}

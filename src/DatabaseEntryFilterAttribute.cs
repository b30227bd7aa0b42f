using System;
using UnityEngine;

/// <summary>
/// The inspector offers only the database entries whose category is Category (all entries when
/// none is given).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class DatabaseEntryFilterAttribute : PropertyAttribute
{
    public readonly string Category;

    public DatabaseEntryFilterAttribute(string _category = null)
    {
        Category = _category;
    }
}

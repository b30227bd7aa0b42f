using System;
using UnityEngine;

/// <summary>
/// The inspector shows the field only while the field named Field holds Value (as text, e.g.
/// "true" or an enum name).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class ConditionVisibleAttribute : PropertyAttribute
{
    public readonly string Field;
    public readonly string Value;

    public ConditionVisibleAttribute(string _field, string _value)
    {
        Field = _field;
        Value = _value;
    }
}

using System;
using UnityEngine;

/// <summary>
/// Names an argument an Expression field's formula may use, with the value the inspector tries it
/// with and what it means. One attribute per argument.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class ExpressionArgumentAttribute : PropertyAttribute
{
    public readonly string Name;
    public readonly double Default;
    public readonly string Description;

    public ExpressionArgumentAttribute(string _name, double _default, string _description)
    {
        Name = _name;
        Default = _default;
        Description = _description;
    }
}

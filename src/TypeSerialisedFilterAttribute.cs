using System;
using UnityEngine;

/// <summary>
/// The inspector offers, for a TypeSerialized field, the classes derived from BaseType (and the
/// base type itself when IncludeBase).
/// </summary>
[AttributeUsage(AttributeTargets.Field)]
public class TypeSerialisedFilterAttribute : PropertyAttribute
{
    public readonly Type BaseType;
    public readonly bool IncludeBase;

    public TypeSerialisedFilterAttribute(Type _baseType, bool _includeBase = true)
    {
        BaseType = _baseType;
        IncludeBase = _includeBase;
    }
}

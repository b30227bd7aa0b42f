using System;
using UnityEngine;

/// <summary>
/// A class chosen in the inspector, kept by its full name (e.g. "Mimenia.SDK.Quests.Tasks"; the
/// bare class name is also found). An empty or unknown name stands for no type, and then the value
/// equals null.
/// </summary>
[Serializable]
public class TypeSerialized
{
    [SerializeField]
    private string typeName;

    [NonSerialized]
    private Type type;
    [NonSerialized]
    private string resolvedName;

    private Type Type
    {
        get
        {
            if (resolvedName != typeName)
            {
                resolvedName = typeName;
                type = Find(typeName);
            }
            return type;
        }
    }

    private static Type Find(string _name)
    {
        if (string.IsNullOrEmpty(_name))
            return null;
        Type found = Type.GetType(_name);
        if (found != null)
            return found;
        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            found = assembly.GetType(_name);
            if (found != null)
                return found;
        }
        foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            foreach (Type candidate in assembly.GetTypes())
            {
                if (candidate.Name == _name)
                    return candidate;
            }
        }
        return null;
    }

    public static implicit operator Type(TypeSerialized _value)
    {
        return ReferenceEquals(_value, null) ? null : _value.Type;
    }

    /// <summary>
    /// Compares the type it stands for, so a value with no type equals null.
    /// </summary>
    public static bool operator ==(TypeSerialized _value, Type _type)
    {
        return (Type) _value == _type;
    }

    public static bool operator !=(TypeSerialized _value, Type _type)
    {
        return (Type) _value != _type;
    }
}

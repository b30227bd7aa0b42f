using System;
using System.Collections.Generic;

/// <summary>
/// What the game's code holds about a class: the classes derived from it, found once by reflection
/// and kept.
/// </summary>
public class ScriptInfo
{
    private static readonly Dictionary<Type, ScriptInfo> Cache = new Dictionary<Type, ScriptInfo>();
    private static readonly Dictionary<Type, ScriptInfo> CacheWithSelf = new Dictionary<Type, ScriptInfo>();

    /// <summary>
    /// Every class of the type's assembly that derives from it (abstract ones included), sorted by
    /// full name so the order is the same on every run; the type itself only with _includeSelf.
    /// </summary>
    public readonly List<Type> Subtypes = new List<Type>();

    private ScriptInfo(Type _type, bool _includeSelf)
    {
        foreach (Type type in _type.Assembly.GetTypes())
        {
            if (type.IsClass && _type.IsAssignableFrom(type) && (_includeSelf || type != _type))
                Subtypes.Add(type);
        }
        Subtypes.Sort((_a, _b) => string.CompareOrdinal(_a.FullName, _b.FullName));
    }

    public static ScriptInfo Get(Type _type, bool _includeSelf)
    {
        Dictionary<Type, ScriptInfo> cache = _includeSelf ? CacheWithSelf : Cache;
        ScriptInfo info;
        if (!cache.TryGetValue(_type, out info))
        {
            info = new ScriptInfo(_type, _includeSelf);
            cache.Add(_type, info);
        }
        return info;
    }
}

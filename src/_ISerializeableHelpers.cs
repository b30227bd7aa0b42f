using System.Collections.Generic;

/// <summary>
/// Lists of ISerializable&lt;JsonObject&gt; to and from a JsonArray.
/// </summary>
public static class _ISerializeableHelpers
{
    /// <summary>
    /// One entry per element, in order; a null element is written as null.
    /// </summary>
    public static JsonArray Serialize<T>(IList<T> _list) where T : ISerializable<JsonObject>
    {
        if (_list == null)
            return null;
        var result = new JsonArray(_list.Count);
        foreach (T element in _list)
        {
            result.Add(element == null ? null : element.Serialize());
        }
        return result;
    }

    /// <summary>
    /// The elements stored as an array under _key, each made with new T() and then Deserialize.
    /// A missing array gives an empty list; entries that are not objects are skipped.
    /// </summary>
    public static List<T> Deserialize<T>(JsonObject _data, string _key) where T : ISerializable<JsonObject>, new()
    {
        var result = new List<T>();
        JsonArray array = JSONHelper.Get(_data, _key, (JsonArray) null);
        if (array == null)
            return result;
        foreach (object entry in array)
        {
            var json = entry as JsonObject;
            if (json == null)
                continue;
            var element = new T();
            element.Deserialize(json);
            result.Add(element);
        }
        return result;
    }
}

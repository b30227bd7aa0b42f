using System.Collections.Generic;

/// <summary>
/// A JSON array of values, see JsonObject for the value kinds.
/// </summary>
public class JsonArray : List<object>
{
    public JsonArray()
    {
    }

    public JsonArray(int _capacity) : base(_capacity)
    {
    }

    /// <summary>
    /// Throws a FormatException on text that is not a JSON array.
    /// </summary>
    public static JsonArray FromJson(string _json)
    {
        return (JsonArray) JSONHelper.Parse(_json, typeof(JsonArray));
    }

    public string ToJson()
    {
        return JSONHelper.ToJson(this);
    }

    public override string ToString()
    {
        return ToJson();
    }
}

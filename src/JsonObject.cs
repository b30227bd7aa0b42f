using System.Collections.Generic;

/// <summary>
/// A JSON object: string keys to values (null, bool, long, double, string, JsonObject, JsonArray or
/// any value JSONHelper can write). Parsed numbers come back as long when whole, else double; read
/// them through JSONHelper.Get or Extensions.Cast, which convert to the asked type.
/// </summary>
public class JsonObject : Dictionary<string, object>
{
    /// <summary>
    /// Throws a FormatException on text that is not a JSON object.
    /// </summary>
    public static JsonObject FromJson(string _json)
    {
        return (JsonObject) JSONHelper.Parse(_json, typeof(JsonObject));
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

using System;
using UnityEngine;

/// <summary>
/// Localized texts by tag. Each language has a table in Resources, "Language/&lt;code&gt;" (a JSON
/// object of tag to text, read as a TextAsset). A tag missing from the table shows as the tag
/// itself. The chosen language is kept in PlayerPrefs.
/// </summary>
public static class Language
{
    private const string PrefKey = "language";
    private const string TablePath = "Language/";

    private static JsonObject table;
    private static LanguageCode current = LanguageCode.EN;
    private static bool loaded;

    public static LanguageCode CurrentLanguage
    {
        get
        {
            Load();
            return current;
        }
    }

    /// <summary>
    /// The text of the tag in the current language, or the tag when it has none.
    /// </summary>
    public static string Get(string _tag)
    {
        Load();
        if (_tag == null)
            return null;
        object text;
        return table != null && table.TryGetValue(_tag, out text) && text is string ? (string) text : _tag;
    }

    /// <summary>
    /// The text used as a format string for _args ({0}, {1}, ...).
    /// </summary>
    public static string Get(string _tag, params object[] _args)
    {
        string text = Get(_tag);
        return _args == null || _args.Length == 0 ? text : string.Format(text, _args);
    }

    /// <summary>
    /// A text with a variant: when _modified, the tag's "_mod" text is used if the table has one,
    /// else the plain one; then formatted with _args.
    /// </summary>
    public static string GetMod(string _tag, bool _modified, params object[] _args)
    {
        Load();
        string tag = _modified && table != null && table.ContainsKey(_tag + "_mod") ? _tag + "_mod" : _tag;
        return Get(tag, _args);
    }

    /// <summary>
    /// Makes _code current (kept for later starts), loads its table and tells every enabled
    /// LanguageReciever.
    /// </summary>
    public static void SwitchLanguage(LanguageCode _code)
    {
        loaded = true;
        current = _code;
        PlayerPrefs.SetString(PrefKey, _code.ToString());
        table = LoadTable(_code);
        LanguageReciever.OnChangedLanguage(_code);
    }

    private static void Load()
    {
        if (loaded)
            return;
        loaded = true;
        if (!Enum.TryParse(PlayerPrefs.GetString(PrefKey, LanguageCode.EN.ToString()), out current))
            current = LanguageCode.EN;
        table = LoadTable(current);
    }

    private static JsonObject LoadTable(LanguageCode _code)
    {
        var asset = Resources.Load<TextAsset>(TablePath + _code);
        if (asset == null)
        {
            Debug.LogWarning("No texts for language " + _code);
            return null;
        }
        return JsonObject.FromJson(asset.text);
    }
}

using System;

/// <summary>
/// Text helpers.
/// </summary>
public static class StringUtils
{
    /// <summary>
    /// The text escaped for use inside a URL (spaces as %20, line breaks as %0D%0A).
    /// </summary>
    public static string EscapeURL(string _text)
    {
        return _text == null ? null : Uri.EscapeDataString(_text);
    }
}

/*
 * Serializable holder for a localization tag whose Text resolves the tag through Language.Get.
 * Strings convert to and from it implicitly, with a string taken as a tag.
 */
using System;
using UnityEngine;

[Serializable]
public class StringLocale
{
    [SerializeField]
    private string tag;

    public StringLocale(string _tag)
    {
        tag = _tag;
    }

    public string Tag
    {
        get { return tag; }
        set { tag = value; }
    }

    public string Text
    {
        get { return tag == null ? null : Language.Get(tag); }
        // Assigning Text stores a tag, not translated text.
        set { tag = value; }
    }

    public static implicit operator string(StringLocale _text)
    {
        return _text == null ? null : _text.Text;
    }

    public static implicit operator StringLocale(string _text)
    {
        return new StringLocale(_text);
    }

    public override string ToString()
    {
        return Text;
    }
}

public static class _StringLocale
{
    /// <summary>
    /// True only for a non-null wrapper with a non-empty tag.
    /// </summary>
    public static bool IsAssigned(this StringLocale _str)
    {
        return _str != null && !string.IsNullOrEmpty(_str.Tag);
    }
}

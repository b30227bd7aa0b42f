/*
 * Writes localized text into a TextMesh on this object, or else its first TextMesh child, cached
 * once found. It rewrites when enabled, when the language changes, or when Localize or UpdateData
 * supply new values. The tag is looked up through Language.Get and formatted with the stored
 * arguments when present.
 */
using UnityEngine;


/// <summary>
/// Use this command to localize string. It will search TextMesh in same object or its childs and localize it.
/// </summary>
public class TextMeshLocale : LanguageReciever
{
    [SerializeField]
    private string _tag;
    [SerializeField]
    private object[] data;
    private TextMesh _text;

    /// <summary>
    /// This property is read-only, so Localize is the only way to change the tag at run time.
    /// </summary>
    public string LocaleTag
    {
        get
        {
            return _tag;
        }
    }

    public override void ChangedLanguage(LanguageCode language)
    {
        reWrite();
    }

    private void reWrite()
    {
        if (string.IsNullOrEmpty(_tag))
            return;

        if (_text == null)
            _text = GetComponent<TextMesh>();

        if (_text == null)
        {
            TextMesh[] texts = GetComponentsInChildren<TextMesh>();
            if (texts != null && texts.Length > 0)
                _text = texts[0];
        }

        if (_text != null)
        {
            if(data != null)
                _text.text = string.Format(Language.Get(_tag), data);
            else
                _text.text = Language.Get(_tag);
        }
    }

    public void Localize(string pTag, params object[] data)
    {
        _tag = pTag;
        this.data = data;
        reWrite();
    }

    public void UpdateData(params object[] data)
    {
        this.data = data;
        reWrite();
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        reWrite();
    }
}

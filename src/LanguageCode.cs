/// <summary>
/// The languages the game has texts for. The name is also the file name of the language's table,
/// Assets/Resources/Language/&lt;name&gt;.json.
/// </summary>
public enum LanguageCode
{
    EN,
    RU,
    ES,
    DE,
    KO,
    FR,
    JA,
    PT,
    ZH,
    IT,
    TH,
    NL,
}

/*
 * Keeps a player-chosen city name in a static field, saved through PlayerData under "cityname",
 * and draws it on a TextMesh billboard. When no name is set, the localized "city_name" text is
 * shown instead. Awake subscribes the serializers, loads the stored name, draws it and registers
 * the instance. SetCityName and language changes redraw the text, and the OnNameChanged and
 * OnNameLoad callbacks pass the name on.
 */
using System;
using Mimenia.SDK;
using UnityEngine;

public class CityBillboard : LanguageReciever
{
	[SerializeField]
	private TextMesh text;

    public static CityBillboard Instance;

    public static Action<string> OnNameLoad;
	public static Action<string> OnNameChanged;

    public string CityName
    {
        get
        {
            return _cityName.Length <= 0 ? Language.Get("city_name") : _cityName;
        }
    }

    public static bool IsDefaultName {  get { return _cityName.Length == 0; } }

    public void SetCityName(string name)
    {
        // Stripping spaces first rejects empty and space-only names, but the name is stored
        // unstripped.
        string n = name.Replace(" ", string.Empty);

        if (n.Length < 1) return;

        _cityName = name;

		Extensions.Execute(OnNameChanged, _cityName);

        SetNameForBillboard(CityName);
    }

    /// <summary>
    /// Greedy word wrap: a word joins the current line while the line's count (each word plus one
    /// space) stays within max, and otherwise a CRLF starts a new line. Each word keeps a trailing
    /// space, and a first word longer than max still begins with a line break.
    /// </summary>
    private static string SplitString(string[] split, int max)
    {
        string result = string.Empty;
        int charCount = 0;

        for (int i = 0; i < split.Length; i++)
        {
            if (charCount + split[i].Length <= max)
            {
                result += split[i] + " ";
                charCount += split[i].Length + 1;
            }
            else
            {
                charCount = split[i].Length + 1;
                result += "\r\n" + split[i] + " ";
            }
        }

        return result;
    }

    public float DefaultCharacterSize = 0.12f;
    public float MaxCharacterSize = 0.25f;

    private void SetNameForBillboard(string input)
    {
        // Names longer than seven characters that contain a space get the default size: two words
        // go on two lines, and more words wrap at eight characters. Otherwise the size is 2
        // divided by the length, capped at MaxCharacterSize; a 10-letter name gets 0.2, and eight
        // letters or fewer get 0.25.
        if (input.Length > 7 && input.Contains(" "))
        {
            text.characterSize = DefaultCharacterSize;

            var split = input.Split(' ');

            text.text = (split.Length == 2) ? input.Replace(" ", "\r\n") : SplitString(split, 8);
        }
        else
        {
            float fs = 2f / input.Length;

            text.characterSize = fs < MaxCharacterSize ? fs : MaxCharacterSize;
            text.text = input;
        }

        Extensions.Execute(OnNameLoad, CityName);
    }

    private static string _cityName = string.Empty;

    private JsonObject Serialize(Player arg1)
    {
        JsonObject jsonObject = new JsonObject();

        jsonObject["cityname"] = _cityName;

        return jsonObject;
    }

    private void Deserialize(Player arg1, JsonObject _jsonObject)
    {
        _cityName = _jsonObject.Get("cityname", string.Empty);
    }

    private void Awake()
    {
        PlayerData.SerializationSubscribe<JsonObject>("cityname", Serialize, Deserialize);

        Deserialize(Player.Active, PlayerData.Get<JsonObject>("cityname", false, Player.Active));

        SetNameForBillboard(CityName);

        Instance = this;
    }

    public override void ChangedLanguage(LanguageCode _code)
    {
        // Only the default name is localized, so a custom name needs no redraw.
        if(IsDefaultName)
            SetNameForBillboard(CityName);
    }
}

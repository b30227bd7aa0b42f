namespace Mimenia.SDK.Items
{
    /// <summary>
    /// How an item change is shown: Normal (counter effect), NONE (nothing), Drop (flying drop),
    /// Hidden, DoNotShow. Code casts 1 and 2 for NONE and Drop.
    /// </summary>
    public enum DisplayType
    {
        Normal,
        NONE,
        Drop,
        Hidden,
        DoNotShow,
    }
}

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// What a downloaded file holds.
    /// </summary>
    public enum FileType
    {
        SETTINGS,
        PICTURE,
    }
}

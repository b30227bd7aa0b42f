namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// Values kept with a downloaded file: its text, its weight in percent and the level-for-time
    /// setting.
    /// </summary>
    public enum FileParam
    {
        TEXT,
        PERCENT,
        IS_LEVELFORTIME,
    }
}

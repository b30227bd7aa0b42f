namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// Names of the fields a request carries (sent in lower case).
    /// </summary>
    public enum StoreParamName
    {
        PLAYER_ID,
        DATA,
    }
}

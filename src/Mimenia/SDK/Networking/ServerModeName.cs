namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// What a request to the game server asks for (sent as the "mode" field).
    /// </summary>
    public enum ServerModeName
    {
        SIGNED_IN,
        SAVE,
        LOAD_STATE,
    }
}

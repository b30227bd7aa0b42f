namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// The game server's address (on this machine) and its scripts.
    /// </summary>
    public static class ServerConfig
    {
        public const string uServer = "http://127.0.0.1/";
        public const string uProfile = "profile.php";
    }
}

namespace Mimenia.SDK.Networking
{
    /// <summary>
    /// The game server's address (a setting: env GAME_SERVER, by default this machine) and its scripts.
    /// </summary>
    public static class ServerConfig
    {
        public static string uServer
        {
            get { return System.Environment.GetEnvironmentVariable("GAME_SERVER") ?? "http://127.0.0.1:8642/"; }
        }
        public const string uProfile = "profile.php";
    }
}

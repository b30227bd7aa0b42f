namespace Mimenia.SDK.Config
{
    /// <summary>
    /// Where the banner router asks for its banners and settings (a server on this machine).
    /// </summary>
    public static class BannerRouterConfig
    {
        public const string serverURL = "http://127.0.0.1/banners/";
    }
}

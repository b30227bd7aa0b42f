namespace Mimenia.SDK.BannerRouter
{
    /// <summary>
    /// Events reported to the banner router (sent as their byte value).
    /// </summary>
    public enum RouterEvent : byte
    {
        NONE,
        FIRST,
        LOGIN,
        CLICK,
        SHOWB,
        REMCONF,
        SEX,
        BDATE,
    }
}

namespace Mimenia.SDK.SocialPlatforms
{
    /// <summary>
    /// Where a gift request between friends stands.
    /// </summary>
    public enum RequestState
    {
        None,
        Request,
        Sent,
    }
}

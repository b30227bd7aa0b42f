namespace Mimenia.SDK.SocialPlatforms
{
    /// <summary>
    /// What happened to a friend's shared data.
    /// </summary>
    public enum ChangeState
    {
        Add,
        Remove,
        Change,
        Loaded,
    }
}

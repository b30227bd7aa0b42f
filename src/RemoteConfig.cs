/// <summary>
/// The remote configuration group this player was put in for A/B tests. No remote configuration
/// reaches this build, so it stays empty.
/// </summary>
public static class RemoteConfig
{
    public static string groupID = string.Empty;
}

namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// The game event an achievement counts (see AchievementManager.SetupAchievement).
    /// </summary>
    public enum AchievementType
    {
        Collect,
        Fulfill,
        Destroy,
        Build,
        CollectFrom,
        BuyEntity,
        BuyArea,
        DayCount,
        Friend,
    }
}

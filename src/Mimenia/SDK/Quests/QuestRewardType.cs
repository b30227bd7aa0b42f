namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// What a reward gives. Saved as a byte.
    /// </summary>
    public enum QuestRewardType : byte
    {
        Items,
    }
}

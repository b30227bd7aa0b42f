namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// Whether a reward is shown to the player before the task is done. Saved as a byte.
    /// </summary>
    public enum QuestRewardVisibility : byte
    {
        Normal,
        Hidden,
    }
}

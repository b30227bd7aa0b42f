namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// What a task asks for. Saved as a byte.
    /// </summary>
    public enum QuestTaskType : byte
    {
        /// <summary>
        /// Hold a number of an item; the progress is the player's stock.
        /// </summary>
        Items_Get,
    }
}

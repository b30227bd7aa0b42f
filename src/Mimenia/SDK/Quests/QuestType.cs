namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// Who gives a task: the town's residents, bonus givers or the boat. Saved as a byte.
    /// </summary>
    public enum QuestType : byte
    {
        Citizen,
        Bonus,
        Boat,
    }
}

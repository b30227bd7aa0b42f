namespace Mimenia.SDK.Quests
{
    /// <summary>
    /// How a task was made: generated from its TaskData's formulas, or one of the premade quests.
    /// </summary>
    public enum QuestComplexity
    {
        Generated,
        Premade,
    }
}

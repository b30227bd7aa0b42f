/// <summary>
/// The list of the quest manager a quest belongs to. Stored as a byte (QuestData.GetCategoryID),
/// and used as the index of CBQuestManager's category priorities.
/// </summary>
public enum QuestCategory : byte
{
    Generic,
    Story,
    Character,
    Special,
}

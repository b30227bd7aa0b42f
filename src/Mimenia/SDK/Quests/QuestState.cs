/*
 * The three states a quest can be in.
 */
namespace Mimenia.SDK.Quests
{
    public enum QuestState
    {
        None,
        Active,
        Complete,
    }
}

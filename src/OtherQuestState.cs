/// <summary>
/// State of a train or side quest and of each of its tasks.
/// </summary>
public enum OtherQuestState
{
    active,
    done,
    sbLoad,
}

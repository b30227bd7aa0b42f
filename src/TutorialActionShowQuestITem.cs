/*
 * Adds the first active quest button as a UI target after setting it up with the orders of the
 * stage's quest. The action still completes when no quest panel or no entry exists.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionShowQuestITem : TutorialAction
{
    public const string Name = "CB/ShowQuestItem";

    protected override void Begin()
    {
        UIActiveQuest uiActiveQuest = UIActiveQuest.instance;
        if (uiActiveQuest == null)
        {
            Complete();
            return;
        }
        // When the list is empty the action completes without adding a target.
        if (uiActiveQuest.QuestGuiList.entries.Count < 1)
        {
            Complete();
            return;
        }
        ((UiActiveQuestButton) uiActiveQuest.QuestGuiList.getElement(0, true)).Init((Root as QuestActions).Orders, false);
        Owner.UITargets.Add(uiActiveQuest.QuestGuiList.entries[0].gameObject);
        GameCamera.UpdateRestrictions();
        Complete();
    }
}

/*
 * Clears the quest of every citizen or bigfoot among the targets by giving it null, and other
 * entities are skipped.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionNPCResetQuest : TutorialAction
{
    public const string Name = "Misc/NPCResetQuest";

    #region Tutorial

    protected override void Begin()
    {
        foreach (var _targ in Owner.Targets)
        {
            EntityCitizen entityCitizen = _targ as EntityCitizen;
            if (entityCitizen != null)
            {
                entityCitizen.GiveQuest(null);
                // A citizen is already handled, so it is not tested as a bigfoot.
                continue;
            }
            EntityBigfoot bigfoot = _targ as EntityBigfoot;
            if (bigfoot != null)
            {
                bigfoot.GiveQuest(null);
            }
        }

        Complete();
    }

    #endregion
}

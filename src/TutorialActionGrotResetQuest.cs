/*
 * Clears the quest of every EntityGrot among the targets by giving it null, skipping other
 * entities, then completes at once.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionGrotResetQuest : TutorialAction
{
    public const string Name = "Misc/GrotResetQuest";

    #region Tutorial

    protected override void Begin()
    {
        foreach (var _targ in Owner.Targets)
        {
            EntityGrot entityCitizen = _targ as EntityGrot;
            if (entityCitizen == null) continue;

            entityCitizen.GiveQuest(null);
        }

        Complete();
    }

    #endregion
}

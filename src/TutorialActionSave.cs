/*
 * Saves the current player with Save(true) and completes immediately.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionSave : TutorialAction
{
    public const string Name = "Misc/SaveGame";

    #region Tutorial

    protected override void Begin()
    {
        Mimenia.SDK.Player.Current.Save(true);
        Complete();
    }
    #endregion
}

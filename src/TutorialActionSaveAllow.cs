/*
 * Blocks or allows saving until the root tutorial stops, by adding a static veto to
 * Player.CanSave.
 */
using Mimenia.SDK;
using Mimenia.SDK.Tutorial;

public class TutorialActionSaveAllow : TutorialAction
{
    public const string Name = "Misc/SaveAllow";
    public bool IsAllowed;

    #region Tutorial

    protected override void Begin()
    {
        // Removing the veto first keeps at most one in place, and with IsAllowed set this step
        // only lifts it.
        Player.CanSave -= BlockSave;
        if (!IsAllowed)
        {
            Player.CanSave += BlockSave;
        }
        Root.OnStopEvent += OnRootComplete;
        Complete();
    }

    /// <summary>
    /// When the root stops, the veto is lifted whatever this action set.
    /// </summary>
    private void OnRootComplete(ITutorialStageController _tutorialStageController)
    {
        Player.CanSave -= BlockSave;
        Root.OnStopEvent -= OnRootComplete;
    }

    private static void BlockSave(ref bool _canSave)
    {
        _canSave = false;
    }
    #endregion
}

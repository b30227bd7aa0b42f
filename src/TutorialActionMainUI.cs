/*
 * Shows or hides the main interface according to Show, then completes immediately.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionMainUI : TutorialAction
{
    public const string Name = "Windows/ShowHideMainUI";
    public bool Show;

    #region Tutorial

    protected override void Begin()
    {
        UIEventManager.SetUIHidden(!Show);

        Complete();
    }

    #endregion
}

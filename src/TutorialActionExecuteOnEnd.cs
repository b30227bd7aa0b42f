/*
 * Runs another tutorial when the root tutorial raises its stop event. Begin stores Actions for
 * Root in a static table and hooks a static stop handler. That handler later takes the entry out
 * of the table and begins it.
 */
using System;
using System.Collections.Generic;
using Mimenia.SDK.Tutorial;

public class TutorialActionExecuteOnEnd : TutorialAction
{
    public const string Name = "Misc/ExecuteOnEnd";
    public const string Description = "Выполняет указанный туториал по завершении данного. Особенность в том, что выполнение происходит даже если туториал прерывается на полпути, позволяя очистить какие-то временные изменения";
    public Tutorial Actions;

    #region Type

    protected override void Begin()
    {
        // Removing the static handler before adding it keeps a single subscription per root.
        Root.OnStopEvent -= ExecuteOnStop;
        Root.OnStopEvent += ExecuteOnStop;
        // A second action on the same root overwrites this entry, so only the last registered
        // tutorial runs.
        Registered[Root] = Actions;

        Complete();
    }

    private static Dictionary<ITutorialStageController, Tutorial> Registered = new Dictionary<ITutorialStageController, Tutorial>();

    private static void ExecuteOnStop(ITutorialStageController _tutorialStageController)
    {
        // The handler unhooks itself first, so one stop runs the stored tutorial at most once.
        _tutorialStageController.OnStopEvent -= ExecuteOnStop;
        Tutorial tutorial;
        if (Registered.TryGetValue(_tutorialStageController, out tutorial))
        {
            Registered.Remove(_tutorialStageController);
            tutorial.Begin();
        }
        else
            Registered.Remove(_tutorialStageController);
    }
    #endregion
}

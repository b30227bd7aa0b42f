namespace Mimenia.SDK.Tutorial
{
    /// <summary>
    /// A tutorial step that does something (moves the camera, gives items, shows a dialog...). An
    /// action that does nothing in Begin holds its owner until something completes it or the owner
    /// goes on by itself (TutorialActionPause).
    /// </summary>
    public abstract class TutorialAction : TutorialStage
    {
        protected override void Begin()
        {
        }
    }
}

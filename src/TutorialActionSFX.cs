/*
 * Plays Sound through AudioController and completes without waiting for it to finish.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionSFX : TutorialAction
{
    public const string Name = "Misc/SFX";
    public string Sound = string.Empty;

    #region Tutorial

    protected override void Begin()
    {
        AudioController.Play(Sound);
        Complete();
    }

    #endregion
}

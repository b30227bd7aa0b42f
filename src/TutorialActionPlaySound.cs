/*
 * Plays SoundName through AudioController and completes immediately, and Autoname labels the step
 * with the sound name.
 */
using Mimenia.SDK.Tutorial;

public class TutorialActionPlaySound : TutorialAction
{
    public const string Name = "Visual/PlaySound";
    public string SoundName = "Exp";

    #region Tutorial

    protected override string Autoname()
    {
        return "PlaySound: " + SoundName;
    }

    protected override void Begin()
    {
        AudioController.Play(SoundName);
        Complete();
    }

    #endregion
}

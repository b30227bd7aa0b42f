/*
 * Jumps the tutorial to the Target stage through its owner's StateChange, and Begin never calls
 * Complete itself.
 */
using Mimenia.SDK.Tutorial;
using JetBrains.Annotations;

public class TutorialActionGoTo : TutorialAction
{
    public const string Name = "Misc/GoTo";
    [UsedImplicitly] public TutorialStage Target;

    #region Tutorial

    protected override void Begin()
    {
        Target.Owner.StateChange(Target);
    }

    #endregion
}

using Mimenia.SDK.Tutorial;

/// <summary>
/// A standalone tutorial placed in the scene: a root that runs its stages in order when something
/// calls Begin (a trigger, or another tutorial's ExecuteOnEnd).
/// </summary>
public class Tutorial : TutorialBase
{
}

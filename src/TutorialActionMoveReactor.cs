/// <summary>
/// An entity that must know when a tutorial moves its unit, so it can pause and resume its own
/// walking (see TutorialActionMove).
/// </summary>
public interface TutorialActionMoveReactor
{
    void TutorialMoveBegin();

    void TutorialMoveEnd();
}

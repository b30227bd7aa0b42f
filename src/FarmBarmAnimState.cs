/// <summary>
/// What a farm plot or farm animal is showing: at rest, growing (or fed and wandering), ready to
/// harvest, or being harvested.
/// </summary>
public enum FarmBarmAnimState
{
    idle,
    grow,
    ready,
    harvest,
}

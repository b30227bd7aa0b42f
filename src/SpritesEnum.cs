/// <summary>
/// The small pictures drawn next to prices and values in the shop.
/// </summary>
public enum SpritesEnum
{
    People,
    Timer,
    MaxPeople,
}

/// <summary>
/// The icons of the bubbles and hints. The value is the index into Bubbles.Icons, so that list
/// holds the sprites in this order.
/// </summary>
public enum Icons
{
    noone,
    flip,
    coinIcon,
    Drag,
    hand,
    handPoint,
    area,
    people,
    citizen,
}

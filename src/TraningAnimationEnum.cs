/// <summary>
/// The training animations UITraningAnimation plays; a value is the index of its entry in the
/// window's animator list.
/// </summary>
public enum TraningAnimationEnum : byte
{
    SowFields,
}

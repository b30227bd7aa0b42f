namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// The type of an entity object; none is set yet.
    /// </summary>
    public enum EntityType
    {
        Undefined,
    }
}

namespace Mimenia.SDK.Entities
{
    /// <summary>
    /// The kind of an entity (building, field, decoration, unit...); it picks the entity's settings
    /// and components in the EntityDatabase.
    /// </summary>
    public enum EntityCategory
    {
        None,
        Default,
        House,
        Factory,
        Farm,
        Plant,
        Animal,
        Yard,
        Fence,
        Road,
        Decoration,
        Administration,
        Shop,
        Clicker,
        Garbage,
    }
}

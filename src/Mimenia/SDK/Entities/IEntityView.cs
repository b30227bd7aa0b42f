namespace Mimenia.SDK.Entities {
    /// <summary>
    /// A part of an entity's view that sets itself up for the entity once the view exists. The
    /// entity may be null for a preview of the catalogue entry.
    /// </summary>
    public interface IEntityView {
        void Init(EntityBase _base, EntityData _data);
    }
}

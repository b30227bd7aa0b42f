namespace Mimenia.SDK.Entities {
    /// <summary>
    /// Marks the per-entry designer settings of a component, read through
    /// DatabaseEntry.GetSettings and EntityBase.GetSettings.
    /// </summary>
    public interface iComponentSettings {
    }
}

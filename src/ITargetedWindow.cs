using Mimenia.SDK.Entities;

/// <summary>
/// A window that shows or acts on entities of the map.
/// </summary>
public interface ITargetedWindow
{
    /// <summary>
    /// The entities the window is open for, or null.
    /// </summary>
    EntityBase[] GetTargets();
}

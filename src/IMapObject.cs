using UnityEngine;

/// <summary>
/// Something standing on the map's cells that a tap can find there (MapSimple).
/// </summary>
public interface IMapObject {
    /// <summary>
    /// Footprint in cells (x, z) and height (y).
    /// </summary>
    Vector3 Size { get; }
    bool IsClickable { get; }
    /// <summary>
    /// Moving objects are not entered in the map's cells.
    /// </summary>
    bool IsDynamic { get; }
    GameObject gameObject { get; }
    Transform transform { get; }
}

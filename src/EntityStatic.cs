using Mimenia.SDK.Entities;

/// <summary>
/// A building that just stands on the map; Map is its map data, set in Init.
/// </summary>
public class EntityStatic : EntityBase {
    public ComponentMapObjectData Map { get; protected set; }

    protected override void Init() {
        base.Init();
        Map = GetData<ComponentMapObjectData>();
    }
}

using System.Collections.Generic;
using Mimenia.SDK;
using Mimenia.SDK.Entities;
using UnityEngine;

/// <summary>
/// A pen for animals of one kind (the entry's "animal" value), up to MaxUnits of them (its
/// "maxUnits" value). The animals live inside it: their views hang under the yard's view, walk
/// its UnitPath and rest on its resting spots.
/// </summary>
public class EntityYard : EntityBase {
    public readonly List<EntityAnimal> Units = new List<EntityAnimal>();

    public EntityData UnitType {
        get { return FilterValues.GetValue<EntityData>(EntityData, "animal", null); }
    }

    public int MaxUnits {
        get { return FilterValues.GetValue(EntityData, "maxUnits", 4); }
    }

    /// <summary>
    /// The yard's walking route, carried by a UnitPathMono in its view; null without a view.
    /// </summary>
    public UnitPath PathData {
        get {
            var mono = GetViewComponentInChildren<UnitPathMono>();
            return mono == null ? null : mono.Path;
        }
    }

    public UnitPath GetPath() {
        return PathData;
    }

    /// <summary>
    /// The yard's footprint in cells, x by z.
    /// </summary>
    public Vector2 YardSize {
        get {
            var map = GetData<ComponentMapObjectData>();
            return map == null ? Vector2.one : new Vector2(map.MapSize.x, map.MapSize.z);
        }
    }

    /// <summary>
    /// Takes the animal in; with _moveInside its view is moved under the yard's.
    /// </summary>
    public void UnitAdd(EntityAnimal _animal, bool _moveInside) {
        if (_animal == null) {
            return;
        }
        if (!Units.Contains(_animal)) {
            Units.Add(_animal);
            _animal.OnThisEntityDestroy += _b => UnitRemove(_animal);
        }
        if (_moveInside) {
            _animal.Parent = this;
        }
        if (_animal.Yard != this) {
            _animal.Yard = this;
        }
    }

    private void UnitRemove(EntityAnimal _animal) {
        Units.Remove(_animal);
        if (_animal.idlePosition != null) {
            _animal.idlePosition.IsOccupied = false;
            _animal.idlePosition = null;
        }
    }

    /// <summary>
    /// A free resting spot for the animal (world space), which it then holds; without one, a
    /// point of the route or the yard's centre.
    /// </summary>
    public Vector3 GetYardPosition(EntityAnimal _animal) {
        var path = PathData;
        if (path == null) {
            return ViewObjectWorldPosition;
        }
        UnitPathPosition spot = null;
        if (_animal != null && _animal.idlePosition != null) {
            spot = _animal.idlePosition;
        }
        else {
            var free = path.DefaultPositions.FindAll(p => !p.IsOccupied);
            spot = free.GetRandom();
            if (spot != null && _animal != null) {
                spot.IsOccupied = true;
                _animal.idlePosition = spot;
            }
        }
        if (spot == null) {
            spot = path.GetRandom();
        }
        return spot == null ? ViewObjectWorldPosition : spot.GetRandomPoint(false, null);
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A walking route of linked waypoints for units inside an object (animals in a yard), plus the
/// spots where they rest. Positions are relative to Owner, the transform carrying the path.
/// </summary>
[Serializable]
public class UnitPath {
    public List<UnitPathPosition> Positions = new List<UnitPathPosition>();
    /// <summary>
    /// Resting spots handed out one per unit.
    /// </summary>
    public List<UnitPathPosition> DefaultPositions = new List<UnitPathPosition>();

    private Transform owner;

    public Transform Owner {
        get { return owner; }
        set {
            owner = value;
            foreach (var position in Positions) {
                position.Path = this;
            }
            foreach (var position in DefaultPositions) {
                position.Path = this;
            }
        }
    }

    public UnitPathPosition GetRandom() {
        return Positions.GetRandom();
    }

    /// <summary>
    /// The waypoint nearest to a world point, or null for an empty path.
    /// </summary>
    public UnitPathPosition GetNearest(Vector3 _worldPoint) {
        UnitPathPosition best = null;
        float bestDistance = float.MaxValue;
        foreach (var position in Positions) {
            float distance = (position.WorldPosition - _worldPoint).sqrMagnitude;
            if (distance < bestDistance) {
                bestDistance = distance;
                best = position;
            }
        }
        return best;
    }

    /// <summary>
    /// A waypoint linked from _current, avoiding the one just left when there is a choice; a
    /// waypoint without links leads to any other one.
    /// </summary>
    public UnitPathPosition GetNext(UnitPathPosition _current, UnitPathPosition _previous) {
        var candidates = new List<UnitPathPosition>();
        if (_current != null) {
            foreach (int index in _current.Links) {
                if (Positions.IsInRange(index)) {
                    candidates.Add(Positions[index]);
                }
            }
        }
        if (candidates.Count == 0) {
            foreach (var position in Positions) {
                if (position != _current) {
                    candidates.Add(position);
                }
            }
        }
        if (candidates.Count > 1 && _previous != null) {
            candidates.Remove(_previous);
        }
        return candidates.Count > 0 ? candidates.GetRandom() : _current;
    }
}

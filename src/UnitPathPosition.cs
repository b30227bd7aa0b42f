using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A waypoint of a UnitPath: a spot (Position, relative to the path's owner) of some Radius that
/// units pick points in, the waypoints it leads to, and how long a unit rests there.
/// </summary>
[Serializable]
public class UnitPathPosition {
    [Serializable]
    public struct Range {
        public float Left;
        public float Right;

        public Range(float _left, float _right) {
            Left = _left;
            Right = _right;
        }
    }

    public Vector3 Position;
    public float Radius = 0.5f;
    /// <summary>
    /// Seconds a unit rests after reaching the spot, from Left to Right.
    /// </summary>
    public Range Wait = new Range(2f, 4f);
    /// <summary>
    /// Indexes (in the path's Positions) of the waypoints this one leads to.
    /// </summary>
    public List<int> Links = new List<int>();

    /// <summary>
    /// Taken by a resting unit.
    /// </summary>
    [NonSerialized] public bool IsOccupied;
    [NonSerialized] internal UnitPath Path;

    /// <summary>
    /// The spot's position, or with _random a point within its radius, in the space of _space
    /// (world space without one).
    /// </summary>
    public Vector3 GetRandomPoint(bool _random, Transform _space) {
        Vector3 local = Position;
        if (_random && Radius > 0f) {
            local += new Vector3(UnityEngine.Random.Range(-Radius, Radius), 0f, UnityEngine.Random.Range(-Radius, Radius));
        }
        Vector3 world = Path != null && Path.Owner != null ? Path.Owner.TransformPoint(local) : local;
        return _space != null ? _space.InverseTransformPoint(world) : world;
    }

    /// <summary>
    /// The spot's position in world space.
    /// </summary>
    internal Vector3 WorldPosition {
        get { return GetRandomPoint(false, null); }
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An animal walking inside its yard: it moves in the yard's space and keeps clear of the other
/// animals of the same yard.
/// </summary>
public class YardUnit : Unit {
    /// <summary>
    /// Puts the unit at a random spot of a _width by _depth area around _center (in the yard's
    /// space).
    /// </summary>
    public void Set(Vector3 _center, float _width, float _depth) {
        if (Trans == null) {
            Trans = transform;
        }
        float halfWidth = Mathf.Max(0f, _width) * 0.5f;
        float halfDepth = Mathf.Max(0f, _depth) * 0.5f;
        Trans.localPosition = _center + new Vector3(Random.Range(-halfWidth, halfWidth), 0f, Random.Range(-halfDepth, halfDepth));
    }

    protected override List<Unit> GetOthers() {
        var animal = View == null ? null : View.Entity as EntityAnimal;
        if (animal == null || animal.Yard == null) {
            return null;
        }
        var others = new List<Unit>(animal.Yard.Units.Count);
        foreach (var unit in animal.Yard.Units) {
            if (unit != null && unit != animal && unit.unit != null) {
                others.Add(unit.unit);
            }
        }
        return others;
    }
}

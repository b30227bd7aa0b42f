/*
 * Offsets the object once at Awake and then removes this component; the gizmo box spans
 * ±MaxOffset.
 */
using UnityEngine;

public class RandomOffset : MonoBehaviour {
    public Vector3 MaxOffset;

    void Awake()
    {
        transform.position += MaxOffset.RandomXYZ();
        Destroy(this);
    }

    void OnDrawGizmosSelected()
    {
        Gizmos.DrawWireCube(transform.position, MaxOffset * 2);
    }
}

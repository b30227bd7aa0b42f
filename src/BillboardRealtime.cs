/*
 * Reapplies a billboard rotation toward the main camera every frame, passing NullifyZ through.
 */
using UnityEngine;

public class BillboardRealtime : MonoBehaviour {
    public bool NullifyZ = true;

    void Update () {
        Billboard.ApplyBillboardRotation(transform, Camera.main, false, false, NullifyZ);
	}
}

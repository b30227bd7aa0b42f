using UnityEngine;

/// <summary>
/// Carries a UnitPath on an object, so the path moves with it.
/// </summary>
public class UnitPathMono : MonoBehaviour {
    public UnitPath Path = new UnitPath();

    private void Awake() {
        if (Path != null) {
            Path.Owner = transform;
        }
    }
}

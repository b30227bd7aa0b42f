using UnityEngine;

/// <summary>
/// Turns a flat sprite to face the camera when enabled. MapObject treats an enabled Billboard as
/// the root of a 2D object.
/// </summary>
public class Billboard : MonoBehaviour {
    private void OnEnable() {
        ApplyBillboardRotation(transform, Camera.main);
    }

    /// <summary>
    /// Gives the transform the camera's rotation, so its plane is parallel to the screen.
    /// _flipX turns it to show its back (mirrored left to right), _flipY tilts it the other way
    /// round the horizontal axis, _nullifyZ drops the camera's roll so it stays upright.
    /// </summary>
    public static void ApplyBillboardRotation(Transform _transform, Camera _camera, bool _flipX = false, bool _flipY = false, bool _nullifyZ = true) {
        if (_transform == null || _camera == null) {
            return;
        }
        Vector3 euler = _camera.transform.rotation.eulerAngles;
        if (_nullifyZ) {
            euler.z = 0f;
        }
        if (_flipX) {
            euler.y += 180f;
        }
        if (_flipY) {
            euler.x = -euler.x;
        }
        _transform.rotation = Quaternion.Euler(euler);
    }
}

using UnityEngine;

/// <summary>
/// Where dropped items fly to on the screen.
/// </summary>
public static class DropContainer {
    /// <summary>
    /// The screen point of the target: a UI element's position is already in screen pixels, a
    /// world object is seen through the map camera.
    /// </summary>
    public static Vector3 GetScreenPoint(Transform _target) {
        if (_target == null) {
            return new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 0f);
        }
        if (_target is RectTransform) {
            return _target.position;
        }
        Camera camera = GameCamera.CameraActive;
        return camera == null ? _target.position : camera.WorldToScreenPoint(_target.position);
    }
}

using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pointer drawn over the screen (an arrow or the tutorial hand) that follows targets in the
/// world or in the interface. CurrentTarget is a position along Targets: 1.5 is half way from the
/// second target to the third, moved along the third target's ease.
/// </summary>
public class FloatingElement : MonoBehaviour
{
    public class Target
    {
        public Transform Transform;
        /// <summary>
        /// The ease of the way to this target; null is linear.
        /// </summary>
        public Easing.EaseFunction Ease;
        /// <summary>
        /// From the target: world units for a world target, multiples of uiOffsetScale pixels for
        /// an interface one.
        /// </summary>
        public Vector3 Offset;

        public Target(Transform _transform, Easing.EaseFunction _ease, Vector3 _offset)
        {
            Transform = _transform;
            Ease = _ease;
            Offset = _offset;
        }
    }

    public readonly List<Target> Targets = new List<Target>();
    public float CurrentTarget;

    [SerializeField] private float uiOffsetScale = 100f;

    protected virtual void OnEnable()
    {
        Place();
    }

    protected virtual void OnDisable()
    {
    }

    /// <summary>
    /// Hooks for elements that animate while shown.
    /// </summary>
    protected virtual void OnShow()
    {
    }

    protected virtual void OnHide()
    {
    }

    protected virtual void LateUpdate()
    {
        Place();
    }

    private void Place()
    {
        if (Targets.Count == 0)
            return;
        float position = Mathf.Clamp(CurrentTarget, 0f, Targets.Count - 1);
        int i = (int)position;
        Vector3 from = ScreenPoint(Targets[i]);
        if (i + 1 >= Targets.Count)
        {
            transform.position = from;
            return;
        }
        Target next = Targets[i + 1];
        float k = position - i;
        float eased = next.Ease != null ? next.Ease(0f, 1f, k) : k;
        transform.position = from + (ScreenPoint(next) - from) * eased;
    }

    private Vector3 ScreenPoint(Target _target)
    {
        if (_target.Transform == null)
            return transform.position;
        if (_target.Transform is RectTransform)
            return _target.Transform.position + _target.Offset * uiOffsetScale;
        Vector3 world = _target.Transform.position + _target.Offset;
        Camera camera = Camera.main;
        return camera != null ? camera.WorldToScreenPoint(world) : world;
    }
}

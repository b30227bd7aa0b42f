/*
 * Base for sprite pieces placed along zone borders. Reset caches the transform and a child
 * SpriteRenderer, adding one if none is found. Subclasses implement Init to set themselves up for
 * a side and return a float.
 */
using UnityEngine;

public abstract class ZoneBorderElement : MonoBehaviour
{
    public enum Arrange
    {
        NotChanged,
        Stretch,
        Fit
    }

    public enum Side
    {
        BackLeft, BackRight,
        FrontRight, FrontLeft
    }

    [SerializeField,HideInInspector]
    protected Transform Trans;

    [SerializeField,HideInInspector]
    public SpriteRenderer Renderer;

    public Arrange ArrangeType = Arrange.NotChanged;

    protected virtual void Reset()
    {
        Trans       = transform;
        Renderer    = GetComponentInChildren<SpriteRenderer>() ?? gameObject.AddComponent<SpriteRenderer>();
    }

    public abstract float Init(Side _side);

    protected T Choose<T>(params T[] _values)
    {
        return _values.GetRandom();
    }
}

/*
 * A base component for bubbles, holding the group that owns it and a rotation hook.
 */
using UnityEngine;

public class Bubble : MonoBehaviour
{
    /// <summary>
    /// Does nothing here, so a subclass must override it to react to rotation.
    /// </summary>
    public virtual void SetRotation(float _angleDegrees) { }

    public BubbleGroup Owner { get; set; }
}

using UnityEngine;

/// <summary>
/// Base of the components that animate a batch of objects one after another.
/// </summary>
public abstract class BatchAnimatorBase : MonoBehaviour
{
    /// <summary>
    /// The objects the batch animates.
    /// </summary>
    public abstract GameObject[] GetTargets();

    /// <summary>
    /// Starts the animation; the coroutine ends with it.
    /// </summary>
    public abstract Coroutine Show();
}

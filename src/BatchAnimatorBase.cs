using UnityEngine;

/// <summary>
/// Base of the components that animate a batch of objects one after another.
/// </summary>
public abstract class BatchAnimatorBase : MonoBehaviour
{
    /// <summary>
    /// The objects the batch animates; by default the direct children.
    /// </summary>
    public virtual GameObject[] GetTargets()
    {
        GameObject[] targets = new GameObject[transform.childCount];
        for (int i = 0; i < targets.Length; i++)
            targets[i] = transform.GetChild(i).gameObject;
        return targets;
    }

    /// <summary>
    /// Starts the animation; the coroutine ends with it.
    /// </summary>
    public abstract Coroutine Show();
}

using UnityEngine;

/// <summary>
/// A short-lived scene object (effects, particles) that removes itself when done.
/// </summary>
public class SpawnableProp : MonoBehaviour {
    protected virtual void Awake() {
    }

    /// <summary>
    /// Takes the prop out of the scene.
    /// </summary>
    public virtual void Despawn() {
        Destroy(gameObject);
    }
}

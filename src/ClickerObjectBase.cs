using UnityEngine;

/// <summary>
/// Base of the map's tappable props (clickers, vehicles), with the effect they vanish or land in.
/// </summary>
public class ClickerObjectBase : MonoBehaviour {
    /// <summary>
    /// Plays the named effect of the "particles" pool at the point, returned to the pool after four
    /// seconds. Nothing plays when there is no such pool.
    /// </summary>
    public static void PlayPuff(Vector3 _position, string _effectName) {
        SpawnPool particles;
        if (!PoolManager.Pools.TryGetValue("particles", out particles) || particles == null) {
            return;
        }
        Transform effect = particles.Spawn(_effectName);
        if (effect == null) {
            return;
        }
        effect.position = _position;
        foreach (var system in effect.GetComponentsInChildren<ParticleSystem>(true)) {
            system.Play();
        }
        particles.Despawn(effect, 4f);
    }
}

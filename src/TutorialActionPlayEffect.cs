/*
 * Spawns a pooled particle effect at the first target's view position, plays it, and returns it to
 * the pool after four seconds.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPlayEffect : TutorialAction
{
    public const string Name = "Visual/PlayEffect";
    public string EffectName = "Puff";

    #region Tutorial

    protected override string Autoname()
    {
        return "PlayEffect: " + EffectName;
    }

    protected override void Begin()
    {
        PlayEffect(Owner.Targets.First().ViewObjectPosition);
        Complete();
    }

    private void PlayEffect(Vector3 _position)
    {
        SpawnPool particles = PoolManager.Pools["particles"];
        Transform t = particles.Spawn(EffectName);
        t.transform.position = _position;
        // Passing true also finds particle systems on inactive children.
        foreach (var ps in t.GetComponentsInChildren<ParticleSystem>(true))
        {
            ps.Play();
        }
        particles.Despawn(t, 4f);
    }
    #endregion
}

/*
 * An Animator-driven car that scales its playback speed with the distance per move and plays
 * forward or back clips depending on whether it faces down.
 */
using UnityEngine;

[ExecuteInEditMode]
public class UnitAppearance2DCarMechanim : UnitAppearance2DCar
{
    public override void TriggerState(int _animNameHash)
    {
        // Speed is reset to 1 because OnMove may have slowed the Animator.
        Animator.speed = 1;
        base.TriggerState(_animNameHash);
    }

    public override void TriggerState(string _stateName)
    {
        Animator.speed = 1;
        base.TriggerState(_stateName);
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        if (!IsAnimatorReady) return;

        float horSpeed = (position - trans.position).magnitude;
        // For example, a step of 0.05 at speed 6 gives 60 × 0.05 / 6 = 0.5. Results are capped at
        // 1, and a speed of zero or below uses 3 instead.
        Animator.speed = Mathf.Min(1f, (60 * horSpeed) / (speed > 0 ? speed : 3));

        TurnToward(position);
        Animator.Play(IsDown ? AnimFwdMove.Hash : AnimBackMove.Hash);
    }

    public override void OnStop()
    {
        if (!IsAnimatorReady) return;

        Animator.speed = 1;
        Animator.Play(IsDown ? AnimFwdIdle.Hash : AnimBackIdle.Hash);
    }
}

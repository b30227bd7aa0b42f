/*
 * A Spine-driven car that sets skeleton animation names instead of animator states. It picks the
 * forward or back move and idle clips from the IsDown value that TurnToward computes.
 */
using UnityEngine;

[ RequireComponent(typeof(Billboard)), ExecuteInEditMode]
public class UnitAppearance2DCarSpine : UnitAppearance2DCar
{
    public SkeletonAnimation Skeleton;

    private void Reset()
    {
        Skeleton = GetComponentInChildren<SkeletonAnimation>(true);
    }

    /// <summary>
    /// Repeats the base setup without calling it, so no Animator is looked up. Both camera axes are
    /// cached for TurnToward.
    /// </summary>
    protected override void Awake()
    {
        if(Skeleton == null)
            Skeleton = GetComponentInChildren<SkeletonAnimation>(true);

        trans = transform;
        if (!ScalingNode) ScalingNode = trans;

        Right = Camera.main.transform.right;
        Up = Camera.main.transform.up;
    }

    public override void TriggerState(int activeStateID)
    {
        // Hashes cannot name Spine animations, so this overload only logs a warning. Only the
        // string overload plays anything.
        Debug.LogWarning("Can't play animation by hash while using Spine. Object: " + name);
    }

    public override void TriggerState(string _animName)
    {
        if (Skeleton != null)
        {
            Skeleton.AnimationName = _animName;
        }
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        // TurnToward runs first so that IsDown is current when the clip is chosen.
        TurnToward(position);
        Skeleton.AnimationName = IsDown ? AnimFwdMove.Value : AnimBackMove.Value;
    }

    public override void OnStop()
    {
        Skeleton.AnimationName = IsDown ? AnimFwdIdle.Value : AnimBackIdle.Value;
    }
}

/*
 * A Spine-driven 2D unit that mirrors left and right through the base and sets skeleton animation
 * names for walking, random idles and the pause clip.
 */
using UnityEngine;

public class UnitAppearance2DSpine : UnitAppearance2D
{
    [HideInInspector]
    public SkeletonAnimation Skeleton;

    /// <summary>
    /// Prefers a SkeletonAnimation on this object and falls back to one on a child, even an
    /// inactive one. The base Awake is skipped, so no Animator is looked up.
    /// </summary>
    protected override void Awake()
    {
        Skeleton = GetComponent<SkeletonAnimation>();
        if (!Skeleton) Skeleton = GetComponentInChildren<SkeletonAnimation>(true);

        trans = transform;
        if (!ScalingNode) ScalingNode = trans;
        Right = Camera.main.transform.right;
    }

    public override void TriggerState(int activeStateID)
    {
        // Hash-based playback is unsupported here, so this only logs a warning.
        Debug.LogWarning("Can't play animation by hash while using Spine. Object: " + name);
    }

    public override void TriggerState(string _animName)
    {
        if (Skeleton) {
            Skeleton.AnimationName = _animName;
        }
    }

    public override void OnMove(Vector3 position, float speed = 1)
    {
        TurnToward(position);
        // Always plays the clip named "walk", whatever the speed is.
        Skeleton.AnimationName = "walk";
    }

    public override void OnStop()
    {
        // Picks one idle name at random without starting the random parameter updater. If the idle
        // list is empty, the current animation is left as it is.
        if (IdleAnimationStates.Count > 0)
        {
            Skeleton.AnimationName = IdleAnimationStates.GetRandom().Value;
        }
    }

    public override void OnPause()
    {
        // The pause clip is applied only when a name is set; otherwise nothing changes.
        if (!string.IsNullOrEmpty(OnPauseAnimation.Value))
        {
            Skeleton.AnimationName = OnPauseAnimation.Value;
        }
    }
}

/*
 * Drives an animation on every target's view object and on UI targets, using an Animator if
 * present and Spine otherwise. For an Animator, the name is hashed and used, according to
 * UsageMode, to play a state, fire a trigger, or set a bool.
 */
using Mimenia.SDK.Entities;
using Mimenia.SDK.Tutorial;
using UnityEngine;

public class TutorialActionPlayAnim : TutorialAction
{
    public const string Name = "Visual/PlayAnim";
    public enum Mode
    {
        Animation,
        Trigger,
        Bool
    }

    public Mode UsageMode;
    public string AnimationName = "idle";
    /// <summary>
    /// Value written to the bool parameter, read only in Bool mode.
    /// </summary>
    [ConditionVisible("UsageMode", "Bool")]
    public bool IsEnabled = true;

    #region Type

    /// <summary>
    /// Labels the step with the animation name.
    /// </summary>
    protected override string Autoname()
    {
        return "PlayAnim: " + AnimationName;
    }

    protected override void Begin()
    {
        foreach (EntityBase target in Owner.Targets)
        {
            if (target == null) continue;
            PlayOn(target.ViewGameObject);
        }
        foreach (GameObject target in Owner.UITargets)
        {
            PlayOn(target);
        }

        Complete();
    }

    void PlayOn(GameObject _target)
    {
        if (_target == null) return;
        Animator animator = _target.GetComponentInChildren<Animator>();
        int hash;
        if (animator != null)
        {
            hash = Animator.StringToHash(AnimationName);
            switch (UsageMode)
            {
                case Mode.Animation:
                    // Play mode checks layer 0 only, and a missing state logs a warning instead of
                    // playing.
                    if (animator.HasState(0, hash))
                    {
                        animator.Play(hash);
                    }
                    else
                    {
                        Debug.LogWarning("Object " + _target.name + " does not have animaion with name " + AnimationName);
                    }
                    break;
                case Mode.Trigger:
                    animator.SetTrigger(hash);
                    break;
                case Mode.Bool:
                    animator.SetBool(hash, IsEnabled);
                    break;
            }
            // An Animator takes precedence, and Spine is tried only when none is found.
            return;
        }
        SkeletonAnimation spineAnim = _target.GetComponentInChildren<SkeletonAnimation>();
        if (spineAnim != null)
        {
            // Spine gets the name as its current animation, and UsageMode and IsEnabled do not
            // apply.
            spineAnim.AnimationName = AnimationName;
            return;
        }
        Debug.LogWarning("Object " + _target.name + " does not have MechAnim/Spine animator components!");
    }

    #endregion
}

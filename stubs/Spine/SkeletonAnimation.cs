// Stand-in for Spine's SkeletonAnimation (spine-unity runtime), plain: it holds the skeleton data asset and the
// animation playing on track 0, whose time runs on the engine's time while the component is enabled. It draws
// nothing. The game names it bare (old spine-unity) and under `using Spine.Unity` (newer); this one global class
// serves both, since a global type is found before a using's.
using UnityEngine;

public class SkeletonAnimation : MonoBehaviour {
    public Spine.Unity.SkeletonDataAsset skeletonDataAsset;

    Spine.AnimationState animationState;

    /// <summary>The animation state (tracks) of this skeleton.</summary>
    public Spine.AnimationState state {
        get {
            if (animationState == null)
                animationState = new Spine.AnimationState(this);
            return animationState;
        }
    }

    /// <summary>The animation looping on track 0. Setting the one already playing changes nothing; null clears the track.</summary>
    public string AnimationName {
        get {
            var entry = state.GetCurrent(0);
            return entry == null ? null : entry.Animation;
        }
        set {
            if (value == AnimationName)
                return;
            if (value == null)
                state.ClearTrack(0);
            else
                state.SetAnimation(0, value);
        }
    }

    /// <summary>Rebuilds the skeleton from skeletonDataAsset: the tracks are cleared.</summary>
    public void Reset() {
        animationState = null;
    }

    void Update() {
        state.Update(Time.deltaTime);
    }
}

// Stand-in for Spine's SkeletonDataAsset (spine-unity runtime): the skeleton's data, of which the stand-in keeps only
// each animation's name and length in seconds (from the asset's JSON: "animations": [{"name":"walk","duration":1.2}]).
using System;
using UnityEngine;

namespace Spine.Unity {
    public class SkeletonDataAsset : ScriptableObject {
        [Serializable]
        public class AnimationInfo {
            public string name;
            public float duration;
        }

        public AnimationInfo[] animations = new AnimationInfo[0];

        /// <summary>The length of the named animation; 0 for one the asset does not list.</summary>
        internal float Duration(string animationName) {
            if (animations != null) {
                foreach (var animation in animations) {
                    if (animation != null && animation.name == animationName)
                        return animation.duration;
                }
            }
            return 0f;
        }
    }
}

// Stand-in for Spine's AnimationState and TrackEntry (spine-unity runtime), plain: per track, the animation set on
// it (looping, as SkeletonAnimation.AnimationName sets it) and how far it has played.
using System.Collections.Generic;

namespace Spine {
    public class AnimationState {
        readonly SkeletonAnimation owner;
        readonly List<TrackEntry> tracks = new List<TrackEntry>();

        internal AnimationState(SkeletonAnimation owner) {
            this.owner = owner;
        }

        /// <summary>The entry playing on that track, or null.</summary>
        public TrackEntry GetCurrent(int trackIndex) {
            return trackIndex < tracks.Count ? tracks[trackIndex] : null;
        }

        internal TrackEntry SetAnimation(int trackIndex, string animationName) {
            while (tracks.Count <= trackIndex)
                tracks.Add(null);
            var data = owner.skeletonDataAsset;
            var entry = new TrackEntry(animationName, data == null ? 0f : data.Duration(animationName));
            tracks[trackIndex] = entry;
            return entry;
        }

        internal void ClearTrack(int trackIndex) {
            if (trackIndex < tracks.Count)
                tracks[trackIndex] = null;
        }

        internal void Update(float delta) {
            foreach (var entry in tracks) {
                if (entry != null)
                    entry.Time += delta;
            }
        }
    }

    public class TrackEntry {
        internal readonly string Animation;

        internal TrackEntry(string animation, float duration) {
            Animation = animation;
            EndTime = duration;
        }

        /// <summary>Seconds this entry has played.</summary>
        public float Time { get; internal set; }

        /// <summary>The animation's length in seconds.</summary>
        public float EndTime { get; private set; }
    }
}

// Stand-in for UnityEngine.AnimationState (Unity engine): one clip's play state in a legacy Animation.
namespace UnityEngine
{
    public class AnimationState
    {
        private readonly AnimationClip clip;
        private float startTime;

        /// <summary>True while the state plays.</summary>
        public bool enabled;

        internal AnimationState(AnimationClip clip)
        {
            this.clip = clip;
        }

        internal void Start()
        {
            enabled = true;
            startTime = Time.time;
        }

        /// <summary>Enabled and its clip's length has not yet passed.</summary>
        internal bool IsRunning
        {
            get
            {
                if (!enabled) return false;
                float length = clip != null ? clip.Length : 0f;
                if (Time.time - startTime < length) return true;
                enabled = false;
                return false;
            }
        }
    }
}

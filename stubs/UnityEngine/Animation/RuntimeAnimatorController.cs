// Stand-in for UnityEngine.RuntimeAnimatorController (Unity engine): an animator controller asset; here its clips,
// which the stand-in Animator takes as its states (by clip name).
namespace UnityEngine
{
    public class RuntimeAnimatorController : Object
    {
        [SerializeField] private AnimationClip[] m_AnimationClips = new AnimationClip[0];

        public AnimationClip[] animationClips
        {
            get { return m_AnimationClips ?? new AnimationClip[0]; }
        }
    }
}

// Stand-in for UnityEngine.AnimationClip (Unity engine): a named clip of a length in seconds; no curves.
namespace UnityEngine
{
    public class AnimationClip : Object
    {
        [SerializeField] private float m_Length = 1f;

        /// <summary>Seconds; the animators' state length.</summary>
        internal float Length
        {
            get { return m_Length; }
        }
    }
}

// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): a snapshot of an animator layer's current state.
namespace UnityEngine
{
    /// <summary>
    /// Built by a public constructor, which Unity's lacks, and holds only hash, time and length.
    /// </summary>
    public struct AnimatorStateInfo
    {
        private readonly int m_Hash;
        private readonly float m_NormalizedTime;
        private readonly float m_Length;

        public AnimatorStateInfo(int shortNameHash, float normalizedTime, float length)
        {
            m_Hash = shortNameHash;
            m_NormalizedTime = normalizedTime;
            m_Length = length;
        }

        public int shortNameHash { get { return m_Hash; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return m_Length; } }
    }
}

// Stand-in for UnityEngine.AnimatorControllerParameter (Unity engine): one animator parameter's hash and type.
namespace UnityEngine
{
    /// <summary>
    /// Unlike Unity's, this has no name or default values, and its type is read-only.
    /// </summary>
    public class AnimatorControllerParameter
    {
        private readonly int m_NameHash;
        private readonly AnimatorControllerParameterType m_Type;

        public AnimatorControllerParameter(int nameHash, AnimatorControllerParameterType type)
        {
            m_NameHash = nameHash;
            m_Type = type;
        }

        public int nameHash { get { return m_NameHash; } }
        public AnimatorControllerParameterType type { get { return m_Type; } }
    }
}

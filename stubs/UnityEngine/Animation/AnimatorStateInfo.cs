// Stands in for the Unity engine (UnityEngine.AnimatorStateInfo, AnimatorTransitionInfo): the answers the Animator stand-in gives about the state it remembers; no state machine runs.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return 1f; } }
        public int tagHash { get { return 0; } }

        public bool IsName(string name)
        {
            int hash = AnimatorHash.Crc32(name);
            return m_FullPath != 0 && (hash == m_FullPath || hash == m_Name);
        }

        // No tags are declared on any state.
        public bool IsTag(string tag)
        {
            return false;
        }
    }

    public struct AnimatorTransitionInfo
    {
        internal float m_NormalizedTime;

        public float normalizedTime { get { return m_NormalizedTime; } }
    }
}

// Stands in for the Unity engine (UnityEngine.AnimatorStateInfo, AnimatorTransitionInfo, AnimatorClipInfo): the
// answers the Animator stand-in gives about the state it remembers; no state machine runs.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal int m_FullPath;
        internal int m_Name;
        internal float m_NormalizedTime;
        internal float m_Speed;
        internal bool m_Loop;

        public int fullPathHash { get { return m_FullPath; } }
        public int shortNameHash { get { return m_Name; } }
        public int nameHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float length { get { return 1f; } }
        public float speed { get { return m_Speed; } }
        public bool loop { get { return m_Loop; } }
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
        internal int m_FullPath;
        internal float m_NormalizedTime;
        internal float m_Duration;

        public int fullPathHash { get { return m_FullPath; } }
        public float normalizedTime { get { return m_NormalizedTime; } }
        public float duration { get { return m_Duration; } }
    }

    public struct AnimatorClipInfo
    {
        internal AnimationClip m_Clip;
        internal float m_Weight;

        public AnimationClip clip { get { return m_Clip; } }
        public float weight { get { return m_Weight; } }
    }
}

// Stands in for the Unity engine: the parameter store shared by Animator and AnimatorControllerPlayable. Parameters
// are kept by name hash, in the order they were first set; a trigger stays set until it is reset.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class AnimatorParameters
    {
        sealed class Entry
        {
            public AnimatorControllerParameter info;
            public float floatValue;
            public int intValue;
            public bool boolValue;
        }

        readonly List<Entry> m_Order = new List<Entry>();
        readonly Dictionary<int, Entry> m_ByHash = new Dictionary<int, Entry>();

        internal int Count { get { return m_Order.Count; } }

        internal AnimatorControllerParameter GetInfo(int index)
        {
            return index >= 0 && index < m_Order.Count ? m_Order[index].info : null;
        }

        internal AnimatorControllerParameter[] GetAll()
        {
            var result = new AnimatorControllerParameter[m_Order.Count];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = m_Order[i].info;
            }
            return result;
        }

        Entry Find(int hash)
        {
            Entry e;
            return m_ByHash.TryGetValue(hash, out e) ? e : null;
        }

        /// <summary>
        /// An unknown hash is added here as a new parameter; Unity instead logs that the parameter
        /// does not exist.
        /// </summary>
        Entry FindOrAdd(int hash, AnimatorControllerParameterType type)
        {
            Entry e = Find(hash);
            if (e == null)
            {
                e = new Entry { info = new AnimatorControllerParameter { name = AnimatorHash.NameOf(hash), type = type } };
                m_ByHash[hash] = e;
                m_Order.Add(e);
            }
            return e;
        }

        // The parameters a controller declares, added where missing, at their defaults.
        internal void Declare(List<AnimatorControllerParameter> declared)
        {
            foreach (AnimatorControllerParameter p in declared)
            {
                FindOrAdd(p.nameHash, p.type);
            }
        }

        internal float GetFloat(int hash)
        {
            Entry e = Find(hash);
            if (e == null)
            {
                return 0f;
            }
            switch (e.info.type)
            {
                case AnimatorControllerParameterType.Float: return e.floatValue;
                case AnimatorControllerParameterType.Int: return e.intValue;
                default: return e.boolValue ? 1f : 0f;
            }
        }

        internal int GetInt(int hash)
        {
            Entry e = Find(hash);
            if (e == null)
            {
                return 0;
            }
            switch (e.info.type)
            {
                case AnimatorControllerParameterType.Int: return e.intValue;
                case AnimatorControllerParameterType.Float: return (int)e.floatValue;
                default: return e.boolValue ? 1 : 0;
            }
        }

        internal bool GetBool(int hash)
        {
            Entry e = Find(hash);
            if (e == null)
            {
                return false;
            }
            switch (e.info.type)
            {
                case AnimatorControllerParameterType.Float: return e.floatValue != 0f;
                case AnimatorControllerParameterType.Int: return e.intValue != 0;
                default: return e.boolValue;
            }
        }

        internal void SetFloat(int hash, float value)
        {
            Entry e = FindOrAdd(hash, AnimatorControllerParameterType.Float);
            e.floatValue = value;
            e.intValue = (int)value;
            e.boolValue = value != 0f;
        }

        internal void SetInt(int hash, int value)
        {
            Entry e = FindOrAdd(hash, AnimatorControllerParameterType.Int);
            e.intValue = value;
            e.floatValue = value;
            e.boolValue = value != 0;
        }

        internal void SetBool(int hash, bool value, AnimatorControllerParameterType typeIfNew)
        {
            Entry e = FindOrAdd(hash, typeIfNew);
            e.boolValue = value;
            e.intValue = value ? 1 : 0;
            e.floatValue = value ? 1f : 0f;
        }
    }
}

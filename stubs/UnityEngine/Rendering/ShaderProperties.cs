// Helper of the rendering stand-ins (no Unity type): the named values kept by Material, MaterialPropertyBlock
// and Shader's global properties, keyed by Shader.PropertyToID.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class ShaderProperties
    {
        private readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();

        public int Count { get { return m_Values.Count; } }
        public IEnumerable<KeyValuePair<int, object>> All { get { return m_Values; } }

        public void Set(int id, object value) { m_Values[id] = value; }
        public bool Has(int id) { return m_Values.ContainsKey(id); }
        public void Clear() { m_Values.Clear(); }

        public T Get<T>(int id)
        {
            object v;
            if (m_Values.TryGetValue(id, out v) && v is T)
            {
                return (T)v;
            }
            return default(T);
        }

        public float GetFloat(int id)
        {
            object v;
            if (!m_Values.TryGetValue(id, out v)) return 0f;
            if (v is float) return (float)v;
            if (v is int) return (int)v;
            return 0f;
        }

        public void CopyFrom(ShaderProperties other)
        {
            m_Values.Clear();
            foreach (KeyValuePair<int, object> kv in other.m_Values)
            {
                m_Values[kv.Key] = CopyValue(kv.Value);
            }
        }

        private static object CopyValue(object v)
        {
            if (v is Vector4[]) return ((Vector4[])v).Clone();
            if (v is float[]) return ((float[])v).Clone();
            return v;
        }
    }
}

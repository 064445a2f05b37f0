// Stands in for the Unity engine (UnityEngine.Material): nothing is drawn; the shader and every property set by
// name or id are kept and read back (unset properties read as zero/null, as Unity answers for missing ones).
namespace UnityEngine
{
    public class Material : Object
    {
        /// <summary>
        /// These names are fixed in this stub. Unity uses a shader's [MainColor] and [MainTexture]
        /// properties when they are marked, and these names otherwise.
        /// </summary>
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        internal readonly ShaderProperties properties = new ShaderProperties();
        private readonly System.Collections.Generic.Dictionary<int, Vector4> m_TextureST = new System.Collections.Generic.Dictionary<int, Vector4>();

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
        }

        /// <summary>A copy of the source's shader and property values.</summary>
        public Material(Material source)
        {
            if (source == null) return;
            shader = source.shader;
            name = source.name;
            properties.CopyFrom(source.properties);
            foreach (System.Collections.Generic.KeyValuePair<int, Vector4> kv in source.m_TextureST)
            {
                m_TextureST[kv.Key] = kv.Value;
            }
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor(s_Color); }
            set { SetColor(s_Color, value); }
        }

        public Texture mainTexture
        {
            get { return properties.Get<Texture>(s_MainTex); }
            set { SetTexture(s_MainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { Vector4 st = GetST(s_MainTex); return new Vector2(st.z, st.w); }
            set { SetOffset(s_MainTex, value); }
        }

        public void SetFloat(string name, float value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { properties.Set(nameID, value); }
        public float GetFloat(string name) { return properties.GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return properties.GetFloat(nameID); }

        public void SetInt(string name, int value) { properties.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { properties.Set(nameID, (float)value); }
        public int GetInt(string name) { return (int)properties.GetFloat(Shader.PropertyToID(name)); }
        public int GetInt(int nameID) { return (int)properties.GetFloat(nameID); }

        public void SetColor(string name, Color value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { properties.Set(nameID, value); }
        public Color GetColor(string name) { return GetColor(Shader.PropertyToID(name)); }
        public Color GetColor(int nameID)
        {
            object v = properties.Get<object>(nameID);
            if (v is Vector4)
            {
                Vector4 c = (Vector4)v;
                return new Color(c.x, c.y, c.z, c.w);
            }
            return properties.Get<Color>(nameID);
        }

        public void SetVector(string name, Vector4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { properties.Set(nameID, value); }
        public Vector4 GetVector(string name) { return GetVector(Shader.PropertyToID(name)); }
        public Vector4 GetVector(int nameID)
        {
            object v = properties.Get<object>(nameID);
            if (v is Color)
            {
                Color c = (Color)v;
                return new Vector4(c.r, c.g, c.b, c.a);
            }
            return properties.Get<Vector4>(nameID);
        }

        public void SetTexture(string name, Texture value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { properties.Set(nameID, value); }
        public Texture GetTexture(string name) { return properties.Get<Texture>(Shader.PropertyToID(name)); }

        public void SetBuffer(string name, ComputeBuffer value) { properties.Set(Shader.PropertyToID(name), value); }

        public void SetTextureOffset(string name, Vector2 value) { SetOffset(Shader.PropertyToID(name), value); }
        public Vector2 GetTextureOffset(string name) { Vector4 st = GetST(Shader.PropertyToID(name)); return new Vector2(st.z, st.w); }

        public void SetTextureScale(string name, Vector2 value)
        {
            int id = Shader.PropertyToID(name);
            Vector4 st = GetST(id);
            m_TextureST[id] = new Vector4(value.x, value.y, st.z, st.w);
        }
        public Vector2 GetTextureScale(string name) { Vector4 st = GetST(Shader.PropertyToID(name)); return new Vector2(st.x, st.y); }

        /// <summary>Nothing is drawn; the pass counts as set.</summary>
        public bool SetPass(int pass) { return true; }

        /// <summary>Every float and colour value of this material becomes the blend of start's and end's at t.</summary>
        public void Lerp(Material start, Material end, float t)
        {
            if (start == null || end == null) return;
            t = t < 0f ? 0f : t > 1f ? 1f : t;
            System.Collections.Generic.HashSet<int> ids = new System.Collections.Generic.HashSet<int>();
            foreach (System.Collections.Generic.KeyValuePair<int, object> kv in start.properties.All) ids.Add(kv.Key);
            foreach (System.Collections.Generic.KeyValuePair<int, object> kv in end.properties.All) ids.Add(kv.Key);
            foreach (int id in ids)
            {
                object a = start.properties.Has(id) ? start.properties.Get<object>(id) : end.properties.Get<object>(id);
                object b = end.properties.Has(id) ? end.properties.Get<object>(id) : a;
                if (a is float && b is float)
                {
                    float fa = (float)a, fb = (float)b;
                    properties.Set(id, fa + (fb - fa) * t);
                }
                else if (a is Color && b is Color)
                {
                    Color ca = (Color)a, cb = (Color)b;
                    properties.Set(id, new Color(ca.r + (cb.r - ca.r) * t, ca.g + (cb.g - ca.g) * t, ca.b + (cb.b - ca.b) * t, ca.a + (cb.a - ca.a) * t));
                }
            }
        }

        private void SetOffset(int nameID, Vector2 value)
        {
            Vector4 st = GetST(nameID);
            m_TextureST[nameID] = new Vector4(st.x, st.y, value.x, value.y);
        }

        private Vector4 GetST(int nameID)
        {
            Vector4 st;
            return m_TextureST.TryGetValue(nameID, out st) ? st : new Vector4(1f, 1f, 0f, 0f);
        }
    }
}

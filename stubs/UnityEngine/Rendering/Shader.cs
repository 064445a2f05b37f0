// Stands in for the Unity engine (UnityEngine.Shader, UnityEngine.Rendering.ShaderPropertyType): nothing is
// compiled; PropertyToID gives a stable id per name, Find a shared Shader per name, global values are kept.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        private static readonly ShaderProperties s_Globals = new ShaderProperties();

        private Shader(string shaderName) { name = shaderName; }

        public static int PropertyToID(string name)
        {
            if (name == null) name = string.Empty;
            lock (s_Ids)
            {
                int id;
                if (!s_Ids.TryGetValue(name, out id))
                {
                    id = s_Ids.Count + 1;
                    s_Ids[name] = id;
                }
                return id;
            }
        }

        /// <summary>The shader of that name (one object per name); no shader is compiled.</summary>
        public static Shader Find(string name)
        {
            if (name == null) return null;
            Shader s;
            // Any name gives a shader here, unlike Unity, whose Find gives null for a shader it
            // does not have.
            if (!s_Shaders.TryGetValue(name, out s))
            {
                s = new Shader(name);
                s_Shaders[name] = s;
            }
            return s;
        }

        // No properties are declared by these shaders: nothing is compiled.
        public int GetPropertyCount() { return 0; }
        public string GetPropertyName(int propertyIndex) { return string.Empty; }
        public Rendering.ShaderPropertyType GetPropertyType(int propertyIndex) { return Rendering.ShaderPropertyType.Float; }

        public static void SetGlobalFloat(string name, float value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalInt(string name, int value) { s_Globals.Set(PropertyToID(name), (float)value); }
        public static void SetGlobalVector(string name, Vector4 value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalVector(int nameID, Vector4 value) { s_Globals.Set(nameID, value); }
        public static void SetGlobalColor(string name, Color value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalTexture(string name, Texture value) { s_Globals.Set(PropertyToID(name), value); }
        public static void SetGlobalFloatArray(string name, float[] values) { s_Globals.Set(PropertyToID(name), values == null ? null : (float[])values.Clone()); }
        public static void SetGlobalMatrixArray(string name, Matrix4x4[] values) { s_Globals.Set(PropertyToID(name), values == null ? null : (Matrix4x4[])values.Clone()); }
        public static void SetGlobalVectorArray(string name, Vector4[] values) { s_Globals.Set(PropertyToID(name), values == null ? null : (Vector4[])values.Clone()); }
        public static void SetGlobalBuffer(string name, ComputeBuffer value) { s_Globals.Set(PropertyToID(name), value); }

        public static Vector4 GetGlobalVector(string name) { return GetGlobalVector(PropertyToID(name)); }
        public static Vector4 GetGlobalVector(int nameID)
        {
            if (s_Globals.Has(nameID) && s_Globals.Get<object>(nameID) is Color)
            {
                Color c = s_Globals.Get<Color>(nameID);
                return new Vector4(c.r, c.g, c.b, c.a);
            }
            return s_Globals.Get<Vector4>(nameID);
        }
        public static Texture GetGlobalTexture(string name) { return s_Globals.Get<Texture>(PropertyToID(name)); }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShaderPropertyType
    {
        Color = 0,
        Vector = 1,
        Float = 2,
        Range = 3,
        Texture = 4,
        Int = 5
    }
}

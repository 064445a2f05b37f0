// Stands in for the Unity engine (UnityEngine.MaterialPropertyBlock): the per-renderer overrides are kept and
// read back; nothing is drawn with them.
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties properties = new ShaderProperties();

        public bool isEmpty { get { return properties.Count == 0; } }
        public void Clear() { properties.Clear(); }

        public void SetFloat(string name, float value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { properties.Set(nameID, value); }
        public float GetFloat(string name) { return properties.GetFloat(Shader.PropertyToID(name)); }
        public float GetFloat(int nameID) { return properties.GetFloat(nameID); }
        public void SetInt(string name, int value) { properties.Set(Shader.PropertyToID(name), (float)value); }
        public void SetInt(int nameID, int value) { properties.Set(nameID, (float)value); }
        public void SetColor(string name, Color value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetColor(int nameID, Color value) { properties.Set(nameID, value); }
        public void SetVector(string name, Vector4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetVector(int nameID, Vector4 value) { properties.Set(nameID, value); }
        public void SetTexture(string name, Texture value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(int nameID, Texture value) { properties.Set(nameID, value); }
        public void SetMatrix(string name, Matrix4x4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(int nameID, Matrix4x4 value) { properties.Set(nameID, value); }
        public void SetBuffer(string name, ComputeBuffer value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetBuffer(int nameID, ComputeBuffer value) { properties.Set(nameID, value); }
        public void SetVectorArray(string name, Vector4[] values) { properties.Set(Shader.PropertyToID(name), values == null ? null : (Vector4[])values.Clone()); }
        public void SetVectorArray(int nameID, Vector4[] values) { properties.Set(nameID, values == null ? null : (Vector4[])values.Clone()); }
        public void SetVectorArray(string name, List<Vector4> values) { properties.Set(Shader.PropertyToID(name), values == null ? null : values.ToArray()); }

        internal void CopyFrom(MaterialPropertyBlock other) { properties.CopyFrom(other.properties); }
    }
}

// Stands in for the Unity engine (UnityEngine.MaterialPropertyBlock): the per-renderer overrides are kept and
// read back; nothing is drawn with them.
namespace UnityEngine
{
    public sealed class MaterialPropertyBlock
    {
        internal readonly ShaderProperties properties = new ShaderProperties();

        public void Clear() { properties.Clear(); }

        public void SetFloat(string name, float value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetFloat(int nameID, float value) { properties.Set(nameID, value); }
        public float GetFloat(string name) { return properties.GetFloat(Shader.PropertyToID(name)); }
        public void SetInt(string name, int value) { properties.Set(Shader.PropertyToID(name), (float)value); }
        public void SetColor(string name, Color value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetVector(string name, Vector4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetTexture(string name, Texture value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetMatrix(string name, Matrix4x4 value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetBuffer(string name, ComputeBuffer value) { properties.Set(Shader.PropertyToID(name), value); }
        public void SetVectorArray(string name, Vector4[] values) { properties.Set(Shader.PropertyToID(name), values == null ? null : (Vector4[])values.Clone()); }

        internal void CopyFrom(MaterialPropertyBlock other) { properties.CopyFrom(other.properties); }
    }
}

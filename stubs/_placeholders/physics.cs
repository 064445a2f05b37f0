// Temporary placeholders of types owned by other parts; removed at merge.
using System;

namespace UnityEngine
{
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;
        public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; this.direction = direction; }
    }

    public struct Color32
    {
        public byte r, g, b, a;
        public Color32(byte r, byte g, byte b, byte a) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static implicit operator Color32(Color c) { return new Color32((byte)(c.r * 255), (byte)(c.g * 255), (byte)(c.b * 255), (byte)(c.a * 255)); }
    }

    public class Mesh : Object
    {
        public Bounds bounds { get; set; }
    }
    public class Texture : Object { }
    public class Texture2D : Texture { }
    public class Material : Object { }
    public class MaterialPropertyBlock { }
    public class Renderer : Component
    {
        public Material material { get; set; }
        public void GetPropertyBlock(MaterialPropertyBlock properties) { }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { }
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { }
    public class Shader : Object
    {
        public static int PropertyToID(string name) { return name == null ? 0 : name.GetHashCode(); }
    }
}

namespace Unity.Collections
{
    public enum Allocator { Temp = 2, Persistent = 4 }
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;
        public NativeArray(int length, Allocator allocator) { items = new T[length]; }
        public int Length { get { return items == null ? 0 : items.Length; } }
        public bool IsCreated { get { return items != null; } }
        public T this[int index] { get { return items[index]; } set { items[index] = value; } }
        public void Dispose() { items = null; }
    }
}

namespace Unity.Jobs
{
    public struct JobHandle
    {
        public void Complete() { }
    }
}

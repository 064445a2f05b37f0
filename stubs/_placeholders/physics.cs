// Temporary placeholders of types owned by other parts; removed at merge.
using System;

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

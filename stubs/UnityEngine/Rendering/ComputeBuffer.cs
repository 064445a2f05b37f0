// Stands in for the Unity engine (UnityEngine.ComputeBuffer, ComputeBufferType, ComputeBufferMode): a buffer of
// count*stride bytes kept in memory; SetData writes it, GetData reads it back. No GPU work ever touches it.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Unity.Collections;

namespace UnityEngine
{
    [Flags]
    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Counter = 4,
        Constant = 8,
        Structured = 16,
        IndirectArguments = 256
    }

    public enum ComputeBufferMode
    {
        Immutable = 0,
        Dynamic = 1,
        SubUpdates = 3
    }

    public sealed class ComputeBuffer : IDisposable
    {
        private byte[] m_Data;
        private readonly int m_Count;
        private uint m_Counter;

        public ComputeBuffer(int count, int stride) : this(count, stride, ComputeBufferType.Default, ComputeBufferMode.Immutable) { }
        public ComputeBuffer(int count, int stride, ComputeBufferType type) : this(count, stride, type, ComputeBufferMode.Immutable) { }

        public ComputeBuffer(int count, int stride, ComputeBufferType type, ComputeBufferMode usage)
        {
            if (count <= 0 || stride <= 0) throw new ArgumentException("ComputeBuffer count and stride must be positive");
            m_Count = count;
            m_Data = new byte[(long)count * stride];
        }

        public int count { get { return m_Count; } }

        public void Release() { m_Data = null; }
        public void Dispose() { m_Data = null; }

        public void SetCounterValue(uint counterValue) { m_Counter = counterValue; }

        /// <summary>Writes the append counter of src as a uint at dstOffsetBytes of dst.</summary>
        public static void CopyCount(ComputeBuffer src, ComputeBuffer dst, int dstOffsetBytes)
        {
            // This stub takes any source buffer and writes the value from SetCounterValue. Unity
            // needs an Append or Counter buffer and writes its live GPU count.
            if (src == null || dst == null || dst.m_Data == null || dstOffsetBytes < 0 || dstOffsetBytes + 4 > dst.m_Data.Length) return;
            BitConverter.TryWriteBytes(dst.m_Data.AsSpan(dstOffsetBytes, 4), src.m_Counter);
        }

        /// <summary>Copies the array's bytes in; an array of a type with references (not blittable) is ignored.</summary>
        public void SetData(Array data)
        {
            Copy(data, true);
        }

        public void SetData<T>(List<T> data) where T : struct
        {
            if (data != null) SetData(data.ToArray());
        }

        public void SetData<T>(NativeArray<T> data) where T : struct
        {
            T[] a = new T[data.Length];
            for (int i = 0; i < a.Length; i++) a[i] = data[i];
            SetData(a);
        }

        public void GetData(Array data)
        {
            Copy(data, false);
        }

        private void Copy(Array data, bool toBuffer)
        {
            if (data == null || m_Data == null) return;
            GCHandle h;
            try
            {
                h = GCHandle.Alloc(data, GCHandleType.Pinned);
            }
            catch (ArgumentException)
            {
                return;
            }
            try
            {
                int elem = Marshal.SizeOf(data.GetType().GetElementType());
                int n = (int)Math.Min((long)data.Length * elem, m_Data.LongLength);
                if (toBuffer) Marshal.Copy(h.AddrOfPinnedObject(), m_Data, 0, n);
                else Marshal.Copy(m_Data, 0, h.AddrOfPinnedObject(), n);
            }
            finally
            {
                h.Free();
            }
        }
    }
}

// Stands in for the Unity Collections package (Unity.Collections.NativeList<T>): a growable list over a managed
// array. Copies of the struct share one list, as copies of a native list do; AsArray is a view of the elements
// now in it, which a later growth of the list leaves behind, as in Unity.
using System;

namespace Unity.Collections
{
    public struct NativeList<T> : IDisposable where T : unmanaged
    {
        private sealed class ListData
        {
            public T[] buffer;
            public int length;
        }

        private ListData m_Data;

        public NativeList(int initialCapacity, Allocator allocator)
        {
            if (initialCapacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(initialCapacity), "Capacity must be >= 0");
            }
            m_Data = new ListData { buffer = new T[Math.Max(initialCapacity, 1)], length = 0 };
        }

        public bool IsCreated
        {
            get { return m_Data != null && m_Data.buffer != null; }
        }

        public int Length
        {
            get { return Data.length; }
        }

        public T this[int index]
        {
            get
            {
                CheckIndex(index);
                return m_Data.buffer[index];
            }
            set
            {
                CheckIndex(index);
                m_Data.buffer[index] = value;
            }
        }

        public void Add(in T value)
        {
            ListData data = Data;
            if (data.length == data.buffer.Length)
            {
                Resize(data, Math.Max(data.buffer.Length * 2, 1));
            }
            data.buffer[data.length] = value;
            data.length++;
        }

        public void Clear()
        {
            ListData data = Data;
            Array.Clear(data.buffer, 0, data.length);
            data.length = 0;
        }

        /// <summary>Capacity below the length drops the elements past it.</summary>
        public void SetCapacity(int capacity)
        {
            ListData data = Data;
            if (capacity < 0)
            {
                throw new ArgumentOutOfRangeException(nameof(capacity), "Capacity must be >= 0");
            }
            if (capacity < data.length)
            {
                data.length = capacity;
            }
            Resize(data, Math.Max(capacity, 1));
        }

        public void RemoveAt(int index)
        {
            CheckIndex(index);
            ListData data = Data;
            Array.Copy(data.buffer, index + 1, data.buffer, index, data.length - index - 1);
            data.length--;
            data.buffer[data.length] = default(T);
        }

        public void RemoveAtSwapBack(int index)
        {
            CheckIndex(index);
            ListData data = Data;
            data.length--;
            data.buffer[index] = data.buffer[data.length];
            data.buffer[data.length] = default(T);
        }

        public NativeArray<T> AsArray()
        {
            ListData data = Data;
            return new NativeArray<T>(data.buffer, 0, data.length);
        }

        public NativeArray<T>.Enumerator GetEnumerator()
        {
            return new NativeArray<T>.Enumerator(AsArray());
        }

        public void Dispose()
        {
            if (m_Data == null || m_Data.buffer == null)
            {
                throw new ObjectDisposedException("The NativeList has already been disposed or was never allocated.");
            }
            m_Data.buffer = null;
            m_Data.length = 0;
            m_Data = null;
        }

        public static implicit operator NativeArray<T>(NativeList<T> nativeList)
        {
            return nativeList.AsArray();
        }

        private ListData Data
        {
            get
            {
                if (m_Data == null || m_Data.buffer == null)
                {
                    throw new ObjectDisposedException("The NativeList has been disposed or was never allocated.");
                }
                return m_Data;
            }
        }

        private void CheckIndex(int index)
        {
            if ((uint)index >= (uint)Data.length)
            {
                throw new IndexOutOfRangeException("Index " + index + " is out of range in NativeList of '" + Data.length + "' Length.");
            }
        }

        private static void Resize(ListData data, int capacity)
        {
            T[] buffer = new T[capacity];
            Array.Copy(data.buffer, buffer, data.length);
            data.buffer = buffer;
        }
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Brivatia
{
    /// <summary>
    /// A serialisable list that scripts subclass to add their own list logic (Unity does not
    /// serialise subclasses of List&lt;T&gt;). With [DrawInnerList] the inspector shows the inner
    /// list in place of the wrapper.
    /// </summary>
    [Serializable]
    public class DefaultValueList<T> : IList<T>
    {
        [SerializeField]
        protected List<T> list = new List<T>();

        public int Count
        {
            get { return list.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public T this[int index]
        {
            get { return list[index]; }
            set { list[index] = value; }
        }

        public void Add(T item)
        {
            list.Add(item);
        }

        public void Insert(int index, T item)
        {
            list.Insert(index, item);
        }

        public bool Remove(T item)
        {
            return list.Remove(item);
        }

        public void RemoveAt(int index)
        {
            list.RemoveAt(index);
        }

        public void Clear()
        {
            list.Clear();
        }

        public bool Contains(T item)
        {
            return list.Contains(item);
        }

        public int IndexOf(T item)
        {
            return list.IndexOf(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            list.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

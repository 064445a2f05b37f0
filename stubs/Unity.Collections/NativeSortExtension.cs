// Stands in for the Unity Collections package (Unity.Collections.NativeSortExtension): sorts a native array in
// place with the comparer given. A merge sort, so a comparer that never answers "equal" still sorts.
using System.Collections.Generic;

namespace Unity.Collections
{
    public static class NativeSortExtension
    {
        public static void Sort<T, U>(this NativeArray<T> array, U comp) where T : unmanaged where U : IComparer<T>
        {
            int length = array.Length;
            if (length < 2)
            {
                return;
            }
            T[] source = new T[length];
            array.CopyTo(source);
            T[] target = new T[length];
            for (int width = 1; width < length; width *= 2)
            {
                for (int start = 0; start < length; start += 2 * width)
                {
                    int middle = System.Math.Min(start + width, length);
                    int end = System.Math.Min(start + 2 * width, length);
                    int left = start;
                    int right = middle;
                    for (int i = start; i < end; i++)
                    {
                        if (left < middle && (right >= end || comp.Compare(source[right], source[left]) >= 0))
                        {
                            target[i] = source[left++];
                        }
                        else
                        {
                            target[i] = source[right++];
                        }
                    }
                }
                T[] swap = source;
                source = target;
                target = swap;
            }
            array.CopyFrom(source);
        }
    }
}

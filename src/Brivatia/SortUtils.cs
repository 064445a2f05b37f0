using System.Collections.Generic;

namespace brivatia
{
    /// <summary>
    /// Sorting helpers for the short lists sorted every frame.
    /// </summary>
    public static class SortUtils
    {
        /// <summary>
        /// Sorts the list in place with an insertion sort: stable (equal items keep their order),
        /// no allocation, and fast on lists that are short or already nearly sorted.
        /// </summary>
        public static void InsertionSort<T>(this IList<T> list, IComparer<T> comparer)
        {
            for (int i = 1; i < list.Count; ++i)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && comparer.Compare(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    --j;
                }
                list[j + 1] = item;
            }
        }

        /// <summary>
        /// Exchanges the items at indices a and b.
        /// </summary>
        public static void Swap<T>(this IList<T> list, int a, int b)
        {
            T item = list[a];
            list[a] = list[b];
            list[b] = item;
        }
    }
}

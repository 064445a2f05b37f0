using System;

namespace Brivatia.SortUtils
{
    /// <summary>
    /// Array helpers.
    /// </summary>
    public static class ArrayExtensions
    {
        /// <summary>
        /// Index of the first element equal to item, or -1.
        /// </summary>
        public static int IndexOf<T>(this T[] array, T item)
        {
            return array == null ? -1 : Array.IndexOf(array, item);
        }
    }
}

using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    public static class ListExtensions
    {
        /// <summary>
        /// A weighted pick: value is run through the items with step (e.g. (accu, item) => accu - item.Weight) until it
        /// falls below 0; the index of that item, or -1 if it never does.
        /// </summary>
        public static int Pick<T>(this List<T> list, int value, Func<int, T, int> step)
        {
            for (int i = 0; i < list.Count; i++)
            {
                value = step(value, list[i]);
                if (value < 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>index is within the list (or array); false for a null list.</summary>
        public static bool IsValidIdx<T>(this IList<T> list, int index)
        {
            return list != null && index >= 0 && index < list.Count;
        }

        /// <summary>Moves the item at from so that it stands at index to (to is clamped to the list's end).</summary>
        public static void Move<T>(this List<T> list, int from, int to)
        {
            T item = list[from];
            list.RemoveAt(from);
            list.Insert(Math.Min(Math.Max(to, 0), list.Count), item);
        }
    }
}

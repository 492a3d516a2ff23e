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
    }
}

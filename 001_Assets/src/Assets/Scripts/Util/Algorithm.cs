/*
 * Generic helpers: swapping, filling, counting matches, hash mixing, ordering key-value pairs, a
 * stable in-place insertion sort and a Fisher-Yates shuffle of a list range that draws only from
 * the caller's IRng.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    public static class Algorithm
    {
        public static void Swap<T>(ref T a, ref T b)
        {
            T t = a;
            a = b;
            b = t;
        }

        public static void Fill<T>(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = value;
            }
        }

        public static int Count<T>(IEnumerable<T> items, Func<T, bool> predicate)
        {
            int count = 0;
            foreach (var item in items)
            {
                if (predicate(item))
                {
                    count++;
                }
            }
            return count;
        }

        /// <summary>Mixes a value into a hash (the boost::hash_combine recipe).</summary>
        public static int HashCombine(int hash, int value)
        {
            // Overflow in the shifts, additions and casts wraps here rather than throwing, even
            // when the build checks arithmetic.
            unchecked
            {
                uint h = (uint)hash;
                h ^= (uint)value + 0x9E3779B9u + (h << 6) + (h >> 2);
                return (int)h;
            }
        }

        public static int KeyValueCompare<TKey, TValue>(KeyValuePair<TKey, TValue> a, KeyValuePair<TKey, TValue> b)
        {
            int byKey = Comparer<TKey>.Default.Compare(a.Key, b.Key);
            // Ties on key fall back to comparing values, each with its type's default comparer.
            return byKey != 0 ? byKey : Comparer<TValue>.Default.Compare(a.Value, b.Value);
        }

        /// <summary>A stable sort, in place.</summary>
        public static void InsertionSort<T>(IList<T> list, Comparison<T> comparison)
        {
            for (int i = 1; i < list.Count; i++)
            {
                T item = list[i];
                int j = i - 1;
                // Only a strictly greater item shifts right, so equal items keep their order; that
                // is what makes the sort stable.
                while (j >= 0 && comparison(list[j], item) > 0)
                {
                    list[j + 1] = list[j];
                    j--;
                }
                list[j + 1] = item;
            }
        }

        /// <summary>Fisher-Yates shuffle of count items from start (count -1: to the end), with the given rng.</summary>
        public static void Shuffle<T>(IList<T> list, IRng rng, int start = 0, int count = -1)
        {
            // Example: start 2, count 3 on ten items gives end 5; a longer count is cut to
            // list.Count, and count 0 leaves nothing to swap.
            int end = count < 0 ? list.Count : Math.Min(list.Count, start + count);
            // The loop stops above start because the item left at start has no other slot to swap
            // with.
            for (int i = end - 1; i > start; i--)
            {
                int j = start + rng.GenerateInt(i - start + 1);
                T t = list[i];
                list[i] = list[j];
                list[j] = t;
            }
        }
    }
}

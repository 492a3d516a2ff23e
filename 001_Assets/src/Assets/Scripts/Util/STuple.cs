/*
 * Pairs and triples with public fields whose equality, hash and text all come from their items,
 * each compared with its type's default comparer. STuple.Create infers a pair's types from its
 * arguments.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>A small value tuple that compares by its items (used as a dictionary key).</summary>
    public static class STuple
    {
        public static STuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
        {
            return new STuple<T1, T2>(item1, item2);
        }
    }

    [Serializable]
    public struct STuple<T1, T2> : IEquatable<STuple<T1, T2>>
    {
        public T1 Item1;
        public T2 Item2;

        public STuple(T1 item1, T2 item2)
        {
            Item1 = item1;
            Item2 = item2;
        }

        public bool Equals(STuple<T1, T2> other)
        {
            // The default comparer handles null items, so two null Item1 values count as equal.
            return EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2);
        }

        /// <summary>
        /// A boxed object of another type, or null, gives false.
        /// </summary>
        public override bool Equals(object obj) => obj is STuple<T1, T2> other && Equals(other);
        /// <summary>
        /// Combines the items' hashes, so tuples that are equal item by item hash alike.
        /// </summary>
        public override int GetHashCode() => HashCode.Combine(Item1, Item2);
        /// <summary>
        /// Item1 3 and Item2 "a" give "(3, a)".
        /// </summary>
        public override string ToString() => string.Format("({0}, {1})", Item1, Item2);
    }

    [Serializable]
    public struct STuple<T1, T2, T3> : IEquatable<STuple<T1, T2, T3>>
    {
        public T1 Item1;
        public T2 Item2;
        public T3 Item3;

        public STuple(T1 item1, T2 item2, T3 item3)
        {
            Item1 = item1;
            Item2 = item2;
            Item3 = item3;
        }

        public bool Equals(STuple<T1, T2, T3> other)
        {
            return EqualityComparer<T1>.Default.Equals(Item1, other.Item1) && EqualityComparer<T2>.Default.Equals(Item2, other.Item2)
                && EqualityComparer<T3>.Default.Equals(Item3, other.Item3);
        }

        public override bool Equals(object obj) => obj is STuple<T1, T2, T3> other && Equals(other);
        public override int GetHashCode() => HashCode.Combine(Item1, Item2, Item3);
        public override string ToString() => string.Format("({0}, {1}, {2})", Item1, Item2, Item3);
    }
}

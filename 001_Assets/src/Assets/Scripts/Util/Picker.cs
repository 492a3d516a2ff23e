using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>Picks items at random, each as likely as its weight (1 each without a weight function; 0 is never picked).</summary>
    public class Picker<T>
    {
        private readonly List<T> items = new List<T>();
        private readonly Func<T, int> weight;

        public Picker() : this(item => 1)
        {
        }

        public Picker(Func<T, int> weight)
        {
            this.weight = weight;
        }

        public int Count
        {
            get { return items.Count; }
        }

        public void Add(T item)
        {
            items.Add(item);
        }

        public void Clear()
        {
            items.Clear();
        }

        /// <summary>An item, or default(T) if there is none of weight above 0.</summary>
        public T Pick(IRng rng)
        {
            int index = pickIndex(rng);
            return index < 0 ? default(T) : items[index];
        }

        public T PickAndRemove(IRng rng)
        {
            int index = pickIndex(rng);
            if (index < 0)
            {
                return default(T);
            }
            T item = items[index];
            items.RemoveAt(index);
            return item;
        }

        private int pickIndex(IRng rng)
        {
            int total = 0;
            foreach (T item in items)
            {
                total += Math.Max(0, weight(item));
            }
            if (total <= 0)
            {
                return -1;
            }
            return items.Pick(rng.GenerateInt(total), (accu, item) => accu - Math.Max(0, weight(item)));
        }
    }
}

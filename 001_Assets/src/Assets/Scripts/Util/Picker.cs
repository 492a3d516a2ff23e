using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
	/// <summary>Picks items at random, each as likely as its weight (all weigh 1 without a weight function; weight 0: never).</summary>
	public class Picker<T>
	{
		private readonly List<T> items = new List<T>();
		private readonly Func<T, int> weight;

		public Picker()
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

		public void AddRange(IEnumerable<T> range)
		{
			items.AddRange(range);
		}

		public void Clear()
		{
			items.Clear();
		}

		/// <summary>An item picked by weight, or default(T) if none can be picked.</summary>
		public T Pick(IRng rng)
		{
			int index = pickIndex(rng);
			return index >= 0 ? items[index] : default(T);
		}

		/// <summary>As Pick, and the item picked leaves the picker.</summary>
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

		private int weightOf(T item)
		{
			return weight == null ? 1 : Math.Max(weight(item), 0);
		}

		private int pickIndex(IRng rng)
		{
			int total = 0;
			foreach (var item in items)
			{
				total += weightOf(item);
			}
			if (total <= 0)
			{
				return -1;
			}
			int roll = rng.GenerateInt(total);
			for (int ii = 0; ii < items.Count; ii++)
			{
				roll -= weightOf(items[ii]);
				if (roll < 0)
				{
					return ii;
				}
			}
			return -1;
		}
	}
}

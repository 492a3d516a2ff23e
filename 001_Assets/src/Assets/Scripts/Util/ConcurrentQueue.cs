/*
 * Guards a Queue with a lock so Enqueue and TryDequeue calls from different threads don't
 * interleave. TryDequeue returns false with default on empty, and Count reads without the lock.
 */
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	internal class ConcurrentQueue<T>
	{
		readonly Queue<T> queue = new Queue<T>();

		public int Count => queue.Count; // NOT SYNCHRONIZED

		public void Enqueue(T item)
		{
			lock (queue)
				queue.Enqueue(item);
		}

		public bool TryDequeue(out T item)
		{
			bool result = false;
			item = default(T);

			lock (queue)
			{
				if (queue.Count > 0)
				{
					item = queue.Dequeue();
					result = true;
				}
			}

			return result;
		}
	}
}

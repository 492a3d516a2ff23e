/*
 * Keeps the items in a list laid out as a tree: the children of index i sit at 2i+1 and 2i+2 and
 * are never smaller than it, so the smallest item is at index 0. Add sifts a new item up from the
 * end. Pop moves the last item to the root and sifts it down. Enumeration walks the raw list, so
 * items do not come out sorted.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BrisaTec.Util
{
    /// <summary>A binary min-heap: Min is the smallest item (by CompareTo), Pop takes it out. Enumerates in heap order.</summary>
    public class PriorityQueue<T> : IEnumerable<T> where T : IComparable<T>
    {
        private readonly List<T> heap = new List<T>();

        public int Count
        {
            get { return heap.Count; }
        }

        public T Min
        {
            get
            {
                XDebug.Verify(heap.Count > 0, "PriorityQueue: Min of an empty queue");
                return heap.Count > 0 ? heap[0] : default(T);
            }
        }

        public void Add(T item)
        {
            heap.Add(item);
            int i = heap.Count - 1;
            while (i > 0)
            {
                // Children 5 and 6 both give parent (5-1)/2 = (6-1)/2 = 2.
                int parent = (i - 1) / 2;
                // An equal parent stops the climb, so equal items are not swapped past each other.
                if (heap[parent].CompareTo(heap[i]) <= 0)
                {
                    break;
                }
                swap(i, parent);
                i = parent;
            }
        }

        public T Pop()
        {
            // On an empty queue, Min logs through Verify and gives default(T), which Pop returns
            // without touching the list.
            T min = Min;
            if (heap.Count == 0)
            {
                return min;
            }
            int last = heap.Count - 1;
            // With one item, last is 0: the root is written over itself and removed, and the loop
            // then finds no children.
            heap[0] = heap[last];
            heap.RemoveAt(last);
            int i = 0;
            while (true)
            {
                int smallest = i;
                int left = 2 * i + 1;
                int right = left + 1;
                if (left < heap.Count && heap[left].CompareTo(heap[smallest]) < 0)
                {
                    smallest = left;
                }
                if (right < heap.Count && heap[right].CompareTo(heap[smallest]) < 0)
                {
                    smallest = right;
                }
                if (smallest == i)
                {
                    break;
                }
                swap(i, smallest);
                i = smallest;
            }
            return min;
        }

        private void swap(int a, int b)
        {
            T t = heap[a];
            heap[a] = heap[b];
            heap[b] = t;
        }

        public IEnumerator<T> GetEnumerator()
        {
            return heap.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}

/*
 * Event data that carries the replaced value and its replacement.
 */
using System;

namespace BrisaTec.Ccg
{
	public class ItemReplaced<T> : EventArgs
	{
		public readonly T Old;
		public readonly T New;

		public ItemReplaced(T old, T _new)
		{
			Old = old;
			New = _new;
		}
	}
}

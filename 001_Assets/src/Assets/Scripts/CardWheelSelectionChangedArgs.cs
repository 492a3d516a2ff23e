using System;

namespace BrisaTec.Ccg
{
	/// <summary>Holds information that will be passed to an event handler.</summary>
	[Serializable]
	public class CardWheelSelectionChangedArgs : EventArgs
	{
		public CardWheelSelectionChangedType ChangeType;

		public Card NewItem;

		public int NewIndex;

		public Card OldItem;

		public int OldIndex;

		protected CardWheelSelectionChangedArgs(CardWheelSelectionChangedType changeType, Card newItem, int newIndex,
			Card oldItem, int oldIndex)
		{
			this.ChangeType = changeType;
			this.NewItem = newItem;
			this.NewIndex = newIndex;
			this.OldItem = oldItem;
			this.OldIndex = oldIndex;
		}

		// Indicates that an item was added to the underlying collection.
		public static CardWheelSelectionChangedArgs Add(Card item, int index)
		{
			return new CardWheelSelectionChangedArgs(CardWheelSelectionChangedType.Add, item, index, null, -1);
		}

		// Indicates that the selected item was removed from the underlying collection.
		public static CardWheelSelectionChangedArgs Remove(Card item, int index)
		{
			return new CardWheelSelectionChangedArgs(CardWheelSelectionChangedType.Remove, null, -1, item, index);
		}

		// Indicates that the selected is not guaranteed to exist in the underlying collection any more.
		public static CardWheelSelectionChangedArgs Reset()
		{
			return new CardWheelSelectionChangedArgs(CardWheelSelectionChangedType.Reset, null, -1, null, -1);
		}
	}
}

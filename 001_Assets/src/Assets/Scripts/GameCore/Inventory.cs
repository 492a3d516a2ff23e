/*
 * Holds a player's items as a flat list and answers lookups by item type GUID with linear scans.
 * When several entries share a type, lookups return the first one in list order, while counts add
 * up the quantities of all of them. After JSON deserialization a missing list is replaced with an
 * empty one.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
	public class Inventory : IJsonSerializeReceiver, ISequencedPersistenceData
	{
		public List<Item> Items = new List<Item>();
		public long PersistenceSequenceNumber;

		public void Add( Item item ) { Items.Add( item ); }

		/// <summary>
		/// Returns the first entry whose type matches, or null when IndexOfTypeGuid finds none.
		/// </summary>
		public Item GetByTypeGuid( GUID itemTypeGuid )
		{
			int itemIndex = IndexOfTypeGuid( itemTypeGuid );
			return (itemIndex >= 0) ? Items[itemIndex] : null;
		}


		public int IndexOfTypeGuid( GUID itemTypeGuid )
		{
			for ( int itemIndex = 0; itemIndex < Items.Count; ++itemIndex )
			{
				if ( Items[itemIndex].ItemTypeGuid == itemTypeGuid )
					return itemIndex;
			}

			return -1;
		}


		/// <summary>
		/// Sums Quantity rather than counting entries, so two matching entries holding 3 and 2 give
		/// 5.
		/// </summary>
		public int CountOfTypeGuid( GUID itemTypeGuid )
		{
			int count = 0;

			for ( int itemIndex = 0; itemIndex < Items.Count; ++itemIndex )
			{
				Item item = Items[itemIndex];
				if ( item.ItemTypeGuid == itemTypeGuid )
					count += item.Quantity;
			}

			return count;
		}


		public void OnBeforeJsonSerialize( OptionFlags flags ) { }


		/// <summary>
		/// A payload with no items can leave Items null, so an empty list is put in its place.
		/// </summary>
		public void OnAfterJsonDeserialize( OptionFlags flags )
		{
			if ( Items == null )
			{
				Items = new List<Item>();
			}
		}


		public int Count { get { return Items == null ? 0 : Items.Count; } }


		long ISequencedPersistenceData.PersistenceSequenceNumber
		{
			get { return PersistenceSequenceNumber; }
			set { PersistenceSequenceNumber = value; }
		}
	}
}

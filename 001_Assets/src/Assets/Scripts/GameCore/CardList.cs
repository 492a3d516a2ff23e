using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A list of cards with their counts (a deck or a collection), by card GUID. A card of the collection may be marked
	/// new until the player has looked at it.
	/// </summary>
	[Serializable]
	public class CardList : IEnumerable<KeyValuePair<GUID, CardList.CardInfo>>, IJsonSerializeReceiver, ICardCollection
	{
		[Serializable]
		public class CardInfo
		{
			public GUID CardGuid;
			public uint Count;
			[OmitIfDefault]
			public bool IsNew;

			public CardInfo()
			{
			}

			public CardInfo( GUID cardGuid, uint count, bool isNew )
			{
				CardGuid = cardGuid;
				Count = count;
				IsNew = isNew;
			}

			public void ClearNewFlag()
			{
				IsNew = false;
			}

			/// <summary>The card's data in the card database.</summary>
			public CardData CardData
			{
				get { return CardDatabase.Instance.GetCardData( CardGuid, "CardList" ); }
			}
		}

		public Dictionary<GUID, CardInfo> Cards = new Dictionary<GUID, CardInfo>();

		/// <summary>The number of cards, copies counted.</summary>
		public uint Count
		{
			get
			{
				uint count = 0;
				foreach ( var info in Cards.Values )
				{
					count += info.Count;
				}
				return count;
			}
		}

		/// <summary>One bit (1 &lt;&lt; ManaType) for each colour that a card of the list costs.</summary>
		public uint CardColorFlags
		{
			get
			{
				uint flags = 0;
				foreach ( var info in Cards.Values )
				{
					var cardData = CardDatabase.Instance.GetCardData( info.CardGuid, "CardList" );
					for ( int i = 0; cardData != null && cardData.cost != null && i < cardData.cost.Length; i++ )
					{
						if ( cardData.cost[i] > 0 )
						{
							flags |= 1u << i;
						}
					}
				}
				return flags;
			}
		}

		public uint GetCardCount( GUID cardGuid )
		{
			CardInfo info;
			return Cards.TryGetValue( cardGuid, out info ) ? info.Count : 0u;
		}

		public bool GetCardInfo( GUID cardGuid, out uint count, out bool isNew )
		{
			CardInfo info;
			bool found = Cards.TryGetValue( cardGuid, out info );
			count = found ? info.Count : 0u;
			isNew = found && info.IsNew;
			return found;
		}

		/// <summary>Adds cards acquired at that time (milliseconds; 0 for none): acquired cards are new.</summary>
		public bool AddCard( GUID cardGuid, uint count, long acquiredTime )
		{
			return AddCard( cardGuid, count, acquiredTime != 0 );
		}

		public bool AddCard( GUID cardGuid, uint count, bool isNew = false )
		{
			if ( !XDebug.Verify( cardGuid != GUID.Invalid, "CardList.AddCard: invalid guid" ) )
			{
				return false;
			}
			CardInfo info;
			if ( Cards.TryGetValue( cardGuid, out info ) )
			{
				info.Count += count;
				info.IsNew |= isNew;
			}
			else
			{
				Cards.Add( cardGuid, new CardInfo( cardGuid, count, isNew ) );
			}
			return true;
		}

		/// <summary>Takes copies of a card out; false (and nothing changes) when there are not that many.</summary>
		public bool RemoveCard( GUID cardGuid, uint count )
		{
			CardInfo info;
			if ( !Cards.TryGetValue( cardGuid, out info ) || info.Count < count )
			{
				return false;
			}
			info.Count -= count;
			if ( info.Count == 0 )
			{
				Cards.Remove( cardGuid );
			}
			return true;
		}

		public bool SetCardCount( GUID cardGuid, uint count, bool isNew = false )
		{
			if ( count == 0 )
			{
				Cards.Remove( cardGuid );
				return true;
			}
			Cards[cardGuid] = new CardInfo( cardGuid, count, isNew );
			return true;
		}

		public void SetCardIsNew( GUID cardGuid, bool isNew )
		{
			CardInfo info;
			if ( Cards.TryGetValue( cardGuid, out info ) )
			{
				info.IsNew = isNew;
			}
		}

		/// <summary>
		/// Cuts each card down to the copies that the collection holds and, when limitByRarity, to the copies that a
		/// deck may hold of its rarity; cards left with none are removed.
		/// </summary>
		public void Prune( CardList collection, bool limitByRarity = true )
		{
			var guids = new List<GUID>( Cards.Keys );
			foreach ( var guid in guids )
			{
				uint count = Cards[guid].Count;
				uint owned = collection != null ? collection.GetCardCount( guid ) : 0u;
				if ( owned < count )
				{
					count = owned;
				}
				if ( limitByRarity && count > 0 )
				{
					var cardData = CardDatabase.Instance.GetCardData( guid, "CardList.Prune" );
					uint max = cardData != null ? GameDatabase.GetMaxCountInDeckByRarity( cardData.rarity ) : 0u;
					if ( count > max )
					{
						count = max;
					}
				}
				if ( count == 0 )
				{
					Cards.Remove( guid );
				}
				else
				{
					Cards[guid].Count = count;
				}
			}
		}

		public void Clear()
		{
			Cards.Clear();
		}

		public CardList Clone()
		{
			var clone = new CardList();
			foreach ( var pair in Cards )
			{
				clone.Cards.Add( pair.Key, new CardInfo( pair.Value.CardGuid, pair.Value.Count, pair.Value.IsNew ) );
			}
			return clone;
		}

		public IEnumerator<KeyValuePair<GUID, CardInfo>> GetEnumerator() => Cards.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => Cards.GetEnumerator();

		public void OnBeforeJsonSerialize( Json.OptionFlags flags )
		{
		}

		/// <summary>A list read without its dictionary gets an empty one; entries with no copies are dropped.</summary>
		public void OnAfterJsonDeserialize( Json.OptionFlags flags )
		{
			if ( Cards == null )
			{
				Cards = new Dictionary<GUID, CardInfo>();
			}
			var empty = new List<GUID>();
			foreach ( var pair in Cards )
			{
				if ( pair.Value == null || pair.Value.Count == 0 )
				{
					empty.Add( pair.Key );
				}
				else
				{
					pair.Value.CardGuid = pair.Key;
				}
			}
			foreach ( var guid in empty )
			{
				Cards.Remove( guid );
			}
		}
	}
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's library (draw pile): SLibCards with the top at index 0. Cards are drawn from the top and put back on the
	/// top, the bottom or shuffled in. Saved as { "cards": [...] }.
	/// </summary>
	[Serializable]
	public class SLibrary : SEntity, ISEntity, IEnumerable<SLibCard>
	{
		[OmitFromChecksum]
		SGame sgame;
		[SerializeToJson]
		int playerIndex;
		public List<SLibCard> cards = new List<SLibCard>();
		/// <summary>The abilities that cards put back into the library had gained (by IID), until they are drawn again.</summary>
		[OmitIfDefault]
		public Dictionary<IID, SAbilities> rememberedAbilities;

		SLibrary()
		{
		}

		public SLibrary( SGame sgame, int playerIndex )
		{
			this.sgame = sgame;
			this.playerIndex = playerIndex;
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => sgame.CreateStaticIID( SGame.StaticIIDType.Library, playerIndex );
		public string Desc => string.Format( "SLibrary [Player:{0} Count:{1}]", playerIndex, cards.Count );
		public int GetPlayerIdx( SGame sgame ) => playerIndex;
		public int GetTeamIndex( SGame sgame ) => sgame.GetTeamIndex( playerIndex );
		public bool HasCard => false;
		public SCard SCard => null;
		public GUID CardGuid => GUID.Invalid;
		public CardData CardData => null;
		public SAbilities Abilities => null;
		public int Lane => -1;
		public ActionTarget.Type ActionTargetType => ActionTarget.Type.Library;
		public ActionTarget BuildActionTarget() => ActionTarget.BuildLibrary( this );
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) { }

		public int Count => cards.Count;
		public SLibCard this[int index] => cards[index];

		public int FindIndex( Predicate<SLibCard> match ) => cards.FindIndex( match );

		public void RemoveAt( int index ) => cards.RemoveAt( index );

		/// <summary>Takes the top card; false when the library is empty.</summary>
		public bool DrawCard( out SLibCard card )
		{
			if ( cards.Count == 0 )
			{
				card = default( SLibCard );
				return false;
			}
			card = cards[0];
			cards.RemoveAt( 0 );
			return true;
		}

		void remember( SCard scard )
		{
			if ( scard.abilities.HasOverride )
			{
				(rememberedAbilities ?? (rememberedAbilities = new Dictionary<IID, SAbilities>()))[scard.Iid] = scard.abilities.Clone();
			}
		}

		/// <summary>The abilities that the card of that IID had when it was put into the library (none if it had only its own).</summary>
		public SCardAbility[] Recall( IID iid )
		{
			SAbilities abilities;
			if ( rememberedAbilities == null || !rememberedAbilities.TryGetValue( iid, out abilities ) )
			{
				return null;
			}
			rememberedAbilities.Remove( iid );
			return abilities.GetAbilities();
		}

		/// <summary>Puts the card (as a new library card of the same IID) at offset from the top.</summary>
		public void AddCardToTop( SCard scard, uint revealed, int offset = 0 )
		{
			remember( scard );
			cards.Insert( Math.Max( 0, Math.Min( offset, cards.Count ) ), new SLibCard( scard.Iid, scard.Guid, scard.BurnState, revealed, scard.Flags ) );
		}

		public void AddCardToBottom( SCard scard )
		{
			remember( scard );
			cards.Add( new SLibCard( scard.Iid, scard.Guid, scard.BurnState, 0, scard.Flags ) );
		}

		public void AddCardShuffled( Rng rng, SCard scard )
		{
			remember( scard );
			cards.Insert( rng.GenerateInt( 0, cards.Count ), new SLibCard( scard.Iid, scard.Guid, scard.BurnState, 0, scard.Flags ) );
		}

		public void Add( SLibCard card ) => cards.Add( card );

		public void MoveCardAt( int from, int to )
		{
			var card = cards[from];
			cards.RemoveAt( from );
			cards.Insert( Math.Max( 0, Math.Min( to, cards.Count ) ), card );
		}

		/// <summary>Shuffles the whole library with the game's generator.</summary>
		public void Shuffle( Rng rng )
		{
			for ( int i = cards.Count - 1; i > 0; i-- )
			{
				int j = rng.GenerateInt( 0, i );
				var swap = cards[i];
				cards[i] = cards[j];
				cards[j] = swap;
			}
		}

		/// <summary>The cards the player may know of (revealed to them), in order.</summary>
		public List<SLibCard> GetKnownList( int povPlayer )
		{
			return cards.FindAll( card => card.IsRevealed( povPlayer ) );
		}

		/// <summary>A copy of the library for the deck tracker.</summary>
		public List<SLibCard> GetCardTrackerList()
		{
			return new List<SLibCard>( cards );
		}

		public SLibrary Clone( SGame sgame, bool limitedInformation, int povPlayer )
		{
			var clone = new SLibrary( sgame, playerIndex );
			if ( rememberedAbilities != null )
			{
				clone.rememberedAbilities = new Dictionary<IID, SAbilities>( rememberedAbilities );
			}
			foreach ( var card in cards )
			{
				clone.cards.Add( !limitedInformation || card.IsRevealed( povPlayer ) ? new SLibCard( card ) : new SLibCard( card.iid, GUID.Invalid, card.BurnState ) );
			}
			return clone;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame, int playerIndex )
		{
			this.sgame = sgame;
			this.playerIndex = playerIndex;
			for ( int i = 0; i < cards.Count; i++ )
			{
				var card = cards[i];
				if ( !card.OnAfterJsonDeserialize1Self( sgame ) )
				{
					return false;
				}
				cards[i] = card;
			}
			return true;
		}

		public IEnumerator<SLibCard> GetEnumerator() => cards.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => cards.GetEnumerator();

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			crc = CRC32.Add( cards.Count, crc );
			foreach ( var card in cards )
			{
				crc = card.Checksum( crc, checksumFlags );
			}
			return crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			strb.AppendFormat( "library: {0} [{1:x}]\n", cards.Count, crc = CRC32.Add( cards.Count, crc ) );
			foreach ( var card in cards )
			{
				crc = card.Print( strb, crc, checksumFlags );
			}
			return crc;
		}

		public override string ToString() => Desc;
	}
}

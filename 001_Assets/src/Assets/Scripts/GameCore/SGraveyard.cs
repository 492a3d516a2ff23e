/*
 * Keeps a player's dead, cast or discarded cards in one list, newest last, and exposes it as an
 * entity with no card, abilities or lane of its own. Its IID is computed from the player index
 * rather than generated and stored. Add detaches a card from its parent entity and reveals it to
 * every player before appending it. Remove reports a card that was not there, while TryRemove does
 * not. Clone, the deserialize hook, Checksum and Print each walk the cards in list order, so that
 * order is part of the hashed game state.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player's graveyard: the cards that died, were cast or discarded, newest last.
	/// </summary>
	[Serializable]
	public class SGraveyard : SEntity, ISEntity
	{
		/// <summary>
		/// Not hashed; it is set by the public constructor, by Clone through that constructor, and
		/// by OnAfterJsonDeserialize1Self.
		/// </summary>
		[OmitFromChecksum]
		SGame sgame;
		[SerializeToJson]
		int playerIndex;
		public List<SCard> cards = new List<SCard>();

		/// <summary>
		/// Leaves sgame null and playerIndex zero until OnAfterJsonDeserialize1Self sets them, so
		/// Iid must not be read before that.
		/// </summary>
		SGraveyard()
		{
		}

		public SGraveyard( SGame sgame, int playerIndex )
		{
			this.sgame = sgame;
			this.playerIndex = playerIndex;
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => sgame.CreateStaticIID( SGame.StaticIIDType.Graveyard, playerIndex );
		public string Desc => string.Format( "SGraveyard [Player:{0} Count:{1}]", playerIndex, cards.Count );
		public int GetPlayerIdx( SGame sgame ) => playerIndex;
		public int GetTeamIndex( SGame sgame ) => sgame.GetTeamIndex( playerIndex );
		public bool HasCard => false;
		public SCard SCard => null;
		public GUID CardGuid => GUID.Invalid;
		public CardData CardData => null;
		public SAbilities Abilities => null;
		public int Lane => -1;
		public ActionTarget.Type ActionTargetType => ActionTarget.Type.Graveyard;
		public ActionTarget BuildActionTarget() => ActionTarget.BuildGraveyard( this );
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) { }

		public IEnumerable<SCard> Cards => cards;
		public int Count => cards.Count;
		public SCard At( int index ) => cards[index];
		public bool Contains( SCard card ) => cards.Contains( card );
		public int IndexOf( SCard card ) => cards.IndexOf( card );

		/// <summary>Puts the card on top of the graveyard, out of every lane, seen by all.</summary>
		public void Add( SGame sgame, SCard card )
		{
			// Clearing the parent IID means the card no longer reports a lane or modifier as its
			// holder.
			card.ParentEntityIid = IID.Invalid;
			card.RevealAll( sgame );
			cards.Add( card );
		}

		public bool Remove( SGame sgame, SCard card )
		{
			// The result is the outcome of List.Remove, so it is false when the card was not in
			// this graveyard; the message names the card and player.
			return XDebug.Verify( cards.Remove( card ), "{0} not in graveyard of player {1}", card, playerIndex );
		}

		public bool TryRemove( SCard card ) => cards.Remove( card );

		public SGraveyard Clone( SGame sgame )
		{
			var clone = new SGraveyard( sgame, playerIndex );
			foreach ( var card in cards )
			{
				// Each card is cloned against the new game and kept at the same position.
				clone.cards.Add( card.Clone( sgame ) );
			}
			return clone;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame, int playerIndex )
		{
			this.sgame = sgame;
			this.playerIndex = playerIndex;
			foreach ( var card in cards )
			{
				// Each card is given no parent and every player's reveal flags, as Add does; a
				// null card or one whose own hook fails stops the loop and fails the graveyard.
				if ( !XDebug.Verify( card != null ) || !card.OnAfterJsonDeserialize1Self( sgame, null, sgame.AllPlayersRevealedFlags, 0 ) )
				{
					return false;
				}
			}
			return true;
		}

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
			// The count is mixed in exactly as Checksum does, and the running CRC is printed
			// beside it in hex.
			strb.AppendFormat( "graveyard: {0} [{1:x}]\n", cards.Count, crc = CRC32.Add( cards.Count, crc ) );
			foreach ( var card in cards )
			{
				crc = card.Print( strb, crc, checksumFlags );
			}
			return crc;
		}

		public override string ToString() => Desc;
	}
}

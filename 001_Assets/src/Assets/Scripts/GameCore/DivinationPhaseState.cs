/*
 * Holds the state of a divination phase: the target player, a count and the candidate cards. The
 * constructor fills it from live players. Clone copies it into another game, cloning each
 * candidate against that game. Checksum and PrintInternal fold the same fields in the same order,
 * so a printed trace ends on the same CRC.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Divination: the acting player looks at candidate cards (from the target player's library) and keeps count of them
	/// (phase Divination, or DivinationAndDraw when the kept card is drawn).
	/// </summary>
	[Serializable]
	public class DivinationPhaseState : BasePhaseState
	{
		public int targetPlayerIndex = -1;
		public IID targetPlayerIID;
		public int count = 1;
		public List<SCard> Candidates = new List<SCard>();

		/// <summary>
		/// Left bare for Clone, which sets every field itself.
		/// </summary>
		DivinationPhaseState()
		{
		}

		public DivinationPhaseState( IID iid, GamePhaseT gamePhase, SPlayer actingPlayer, SPlayer targetPlayer, int count, List<SCard> candidates )
			: base( iid, gamePhase, actingPlayer )
		{
			XDebug.Verify( gamePhase == GamePhaseT.Divination || gamePhase == GamePhaseT.DivinationAndDraw, "DivinationPhaseState in phase {0}", gamePhase );
			targetPlayerIndex = targetPlayer.Index;
			targetPlayerIID = targetPlayer.Iid;
			this.count = count;
			// A null list becomes empty, so Clone, Checksum and the print loop can walk it without
			// a check.
			Candidates = candidates ?? new List<SCard>();
		}

		public override PhaseState Clone( SGame sgame )
		{
			var phaseState = new DivinationPhaseState();
			phaseState.clone( this );
			phaseState.targetPlayerIndex = targetPlayerIndex;
			phaseState.targetPlayerIID = targetPlayerIID;
			phaseState.count = count;
			// Each candidate is rebuilt through its own Clone with the given game, so the copy
			// holds a new list.
			phaseState.Candidates = Candidates.ConvertAll( card => card.Clone( sgame ) );
			return phaseState;
		}

		public override uint Checksum( uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.Checksum( crc, checksumFlags );
			// Only the index is folded here; targetPlayerIID is not part of the checksum.
			crc = CRC32.Add( targetPlayerIndex, crc );
			crc = CRC32.Add( count, crc );
			foreach ( var card in Candidates )
			{
				crc = card.Checksum( crc, checksumFlags );
			}
			return crc;
		}

		protected override uint PrintInternal( StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.PrintInternal( strb, crc, checksumFlags );
			// Each Add is assigned inside the format call, so the printed CRC is the running value
			// after that field, in Checksum's order.
			strb.AppendFormat( "targetPlayerIndex:{0} [{1:x}]\n", targetPlayerIndex, crc = CRC32.Add( targetPlayerIndex, crc ) );
			strb.AppendFormat( "count:{0} [{1:x}]\n", count, crc = CRC32.Add( count, crc ) );
			foreach ( var card in Candidates )
			{
				crc = card.Print( strb, crc, checksumFlags );
			}
			return crc;
		}
	}
}

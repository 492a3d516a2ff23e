/*
 * Holds the state of a draw-and-shuffle phase, which is always in phase DrawCardAndShuffle: the
 * target player, the bounds on how many cards, and a count. The constructor copies these from the
 * target player and its arguments. Clone copies every field into a fresh object. Checksum and
 * PrintInternal fold the index, minCount, maxCount and count, in that order, after the base.
 */
using System;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target player shuffles between minCount and maxCount cards of its hand into its library (and draws count).
	/// </summary>
	[Serializable]
	public class DrawCardAndShufflePhaseState : BasePhaseState
	{
		public int targetPlayerIndex = -1;
		public IID targetPlayerIID;
		public int minCount = 1;
		public int maxCount = 1;
		public int count;

		/// <summary>
		/// Only Clone uses this, and it fills the fields itself.
		/// </summary>
		DrawCardAndShufflePhaseState()
		{
		}

		public DrawCardAndShufflePhaseState( IID iid, SPlayer actingPlayer, SPlayer targetPlayer, int minCount, int maxCount, int count )
			: base( iid, GamePhaseT.DrawCardAndShuffle, actingPlayer )
		{
			targetPlayerIndex = targetPlayer.Index;
			targetPlayerIID = targetPlayer.Iid;
			this.minCount = minCount;
			this.maxCount = maxCount;
			this.count = count;
		}

		/// <summary>
		/// Only plain values are held here, so nothing is cloned against sgame.
		/// </summary>
		public override PhaseState Clone( SGame sgame )
		{
			var phaseState = new DrawCardAndShufflePhaseState();
			phaseState.clone( this );
			phaseState.targetPlayerIndex = targetPlayerIndex;
			phaseState.targetPlayerIID = targetPlayerIID;
			phaseState.minCount = minCount;
			phaseState.maxCount = maxCount;
			phaseState.count = count;
			return phaseState;
		}

		public override uint Checksum( uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.Checksum( crc, checksumFlags );
			crc = CRC32.Add( targetPlayerIndex, crc );
			crc = CRC32.Add( minCount, crc );
			crc = CRC32.Add( maxCount, crc );
			return CRC32.Add( count, crc );
		}

		protected override uint PrintInternal( StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.PrintInternal( strb, crc, checksumFlags );
			strb.AppendFormat( "targetPlayerIndex:{0} [{1:x}]\n", targetPlayerIndex, crc = CRC32.Add( targetPlayerIndex, crc ) );
			// minCount is folded before maxCount in the nested call to keep Checksum's order;
			// swapping them would print a CRC that differs from Checksum's.
			strb.AppendFormat( "minCount:{0} maxCount:{1} [{2:x}]\n", minCount, maxCount, crc = CRC32.Add( maxCount, CRC32.Add( minCount, crc ) ) );
			strb.AppendFormat( "count:{0} [{1:x}]\n", count, crc = CRC32.Add( count, crc ) );
			return crc;
		}
	}
}

using System;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A decision that one player must take before the game goes on (discard, pillage, play out of turn, ...): only the
	/// acting player may act while it is on top, and it stays pending until taken.
	/// </summary>
	[Serializable]
	public class BasePhaseState : PhaseState
	{
		public int actingPlayerIndex = -1;
		public IID actingPlayerIID;

		protected BasePhaseState()
		{
		}

		public BasePhaseState( IID iid, GamePhaseT gamePhase, SPlayer actingPlayer )
			: base( iid, gamePhase )
		{
			actingPlayerIndex = actingPlayer != null ? actingPlayer.Index : -1;
			actingPlayerIID = actingPlayer != null ? actingPlayer.Iid : IID.Invalid;
			Pending = true;
		}

		protected void clone( BasePhaseState other )
		{
			base.clone( other );
			actingPlayerIndex = other.actingPlayerIndex;
			actingPlayerIID = other.actingPlayerIID;
		}

		public override PhaseState Clone( SGame sgame )
		{
			var phaseState = new BasePhaseState();
			phaseState.clone( this );
			return phaseState;
		}

		public override bool CanAct( SGame sgame, int playerIndex )
		{
			return playerIndex == actingPlayerIndex;
		}

		public override uint Checksum( uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.Checksum( crc, checksumFlags );
			crc = CRC32.Add( actingPlayerIndex, crc );
			return CRC32.Add( Pending, crc );
		}

		protected override uint PrintInternal( StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.PrintInternal( strb, crc, checksumFlags );
			strb.AppendFormat( "actingPlayerIndex:{0} [{1:x}]\n", actingPlayerIndex, crc = CRC32.Add( actingPlayerIndex, crc ) );
			strb.AppendFormat( "Pending:{0} [{1:x}]\n", Pending, crc = CRC32.Add( Pending, crc ) );
			return crc;
		}
	}
}

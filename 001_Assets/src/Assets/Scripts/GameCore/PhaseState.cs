using System;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One entry of the game's phase stack (SGame.PhaseStates): a phase the game is in. This plain one stands for the
	/// gameplay phase under the decisions (a post-effect phase such as the end of the turn); the decisions that a player
	/// must take derive from BasePhaseState.
	/// </summary>
	[Serializable]
	public class PhaseState
	{
		public IID iid;
		public GamePhaseT GamePhase;
		[OmitIfDefault]
		public bool postEffectPhase;
		/// <summary>The phase waits to be activated (a decision not yet offered to its player).</summary>
		[OmitIfDefault]
		public bool Pending;

		protected PhaseState()
		{
		}

		public PhaseState( IID iid, GamePhaseT gamePhase, bool postEffectPhase = false )
		{
			this.iid = iid;
			this.GamePhase = gamePhase;
			this.postEffectPhase = postEffectPhase;
		}

		public IID Iid => iid;

		protected void clone( PhaseState other )
		{
			iid = other.iid;
			GamePhase = other.GamePhase;
			postEffectPhase = other.postEffectPhase;
			Pending = other.Pending;
		}

		public virtual PhaseState Clone( SGame sgame )
		{
			var phaseState = new PhaseState();
			phaseState.clone( this );
			return phaseState;
		}

		/// <summary>Who may act while this phase is on top: in a gameplay phase, the player whose turn it is.</summary>
		public virtual bool CanAct( SGame sgame, int playerIndex )
		{
			return sgame.IsPlayersTurn( playerIndex ) && sgame.IsPlayerAlive( playerIndex );
		}

		public virtual bool CanPerform( SGame sgame, GameAction gameAction )
		{
			return CanAct( sgame, gameAction.actor.PlayerIdx );
		}

		public virtual CastError CanPlayCard( SGame sgame, SCard scard )
		{
			return CastError.OwnerCantPlay;
		}

		/// <summary>Starts the phase once it is on top of the stack.</summary>
		public virtual void Activate( SGame sgame )
		{
		}

		/// <summary>Ends the phase as it stands (its decision taken by default); an error text, or null.</summary>
		public virtual string HardClose( SGame sgame, bool isLocalUIAction )
		{
			sgame.PopPhaseState();
			return null;
		}

		public virtual void Present( SGame sgame, Presentation presentation, bool isReload )
		{
		}

		public virtual bool OnAfterJsonDeserialize1Self( SGame sgame )
		{
			return true;
		}

		public virtual void OnAfterJsonDeserialize2Post( SGame sgame )
		{
		}

		public virtual uint Checksum( uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( iid.value, crc );
			}
			crc = CRC32.Add( (uint)GamePhase, crc );
			return CRC32.Add( postEffectPhase, crc );
		}

		public uint Print( StringBuilder strb, uint crc = 0, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			strb.AppendFormat( "{0}:\n", GetType().Name );
			return PrintInternal( strb, crc, checksumFlags );
		}

		protected virtual uint PrintInternal( StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "iid:{0} [{1:x}]\n", iid, crc = CRC32.Add( iid.value, crc ) );
			}
			strb.AppendFormat( "GamePhase:{0} [{1:x}]\n", GamePhase, crc = CRC32.Add( (uint)GamePhase, crc ) );
			strb.AppendFormat( "postEffectPhase:{0} [{1:x}]\n", postEffectPhase, crc = CRC32.Add( postEffectPhase, crc ) );
			return crc;
		}

		public override string ToString()
		{
			return string.Format( "{0}({1})@{2}", GetType().Name, GamePhase, iid );
		}
	}
}

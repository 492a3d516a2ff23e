using System;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The decision of a triggered ability that needs a target: the acting player picks the target(s) of the actor's
	/// ability. The card of the actor is kept so that the ability still shows after the actor has left play.
	/// </summary>
	[Serializable]
	public class ActivateTargetedAbilityPhaseState : BasePhaseState
	{
		public IID actorIID;
		public GUID cardGuid;
		[OmitIfDefault]
		public BurnState burnState;
		public SCardAbility ability;
		[OmitIfDefault]
		public SValueStore ValueStore;

		ActivateTargetedAbilityPhaseState()
		{
		}

		public ActivateTargetedAbilityPhaseState( IID iid, SGame sgame, SPlayer actingPlayer, ISEntity actor, SCardAbility ability )
			: base( iid, GamePhaseT.ActivateTargetedAbility, actingPlayer )
		{
			this.actorIID = actor.Iid;
			this.cardGuid = actor.CardGuid;
			this.burnState = actor.SCard != null ? actor.SCard.BurnState : BurnState.Available;
			this.ability = ability;
		}

		/// <summary>An entity standing for the actor's card (the actor itself may have left play).</summary>
		public ISEntity BuildUntypedSource()
		{
			return new SLibCardEntity( actingPlayerIndex, actorIID, cardGuid );
		}

		public override PhaseState Clone( SGame sgame )
		{
			var phaseState = new ActivateTargetedAbilityPhaseState();
			phaseState.clone( this );
			phaseState.actorIID = actorIID;
			phaseState.cardGuid = cardGuid;
			phaseState.burnState = burnState;
			phaseState.ability = ability != null ? ability.Clone() : null;
			foreach ( var pair in ValueStore )
			{
				phaseState.ValueStore[pair.Key] = pair.Value;
			}
			return phaseState;
		}

		public override uint Checksum( uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.Checksum( crc, checksumFlags );
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( actorIID.value, crc );
			}
			crc = CRC32.Add( cardGuid, crc );
			return ability != null ? ability.Checksum( crc, checksumFlags ) : crc;
		}

		protected override uint PrintInternal( StringBuilder strb, uint crc, ChecksumFlags checksumFlags = ChecksumFlags.None )
		{
			crc = base.PrintInternal( strb, crc, checksumFlags );
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "actorIID:{0} [{1:x}]\n", actorIID, crc = CRC32.Add( actorIID.value, crc ) );
			}
			strb.AppendFormat( "cardGuid:{0} [{1:x}]\n", cardGuid, crc = CRC32.Add( cardGuid, crc ) );
			return ability != null ? ability.Print( strb, crc, checksumFlags ) : crc;
		}
	}
}

/*
 * Defines the simulation-side entity for an enchantment card attached to a lane, plus a card-less
 * entity that stands for a lane itself. SLaneEnchantment wraps an SCard and registers itself with
 * the SGame under its IID. Its ability operations build an AddOrRemoveAbilityContext and hand the
 * real work to the card. When the card reports a change, they run onAddOrRemoveAbilities, which
 * schedules change handling and, in presentation games, queues a view update. Checksum and Print
 * hash the same fields in the same order, so that state can be compared across games.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using System.Text;
using System;

namespace BrisaTec.Ccg
{
	[Serializable]
	public class SLaneEnchantment : SEntity, ISEntity
	{
		/// <summary>
		/// Back-reference to the owning game; it is set by the constructor, Clone and
		/// deserialization rather than carried in the payload.
		/// </summary>
		[OmitFromChecksum]
		SGame			sgame;
		public IID		iid;
		public SCard	scard;
		[SerializeToJson]
		int				controller;
		/// <summary>
		/// A value of -1 marks an enchantment not placed in any lane, and IsAlive treats any
		/// negative value as not in play.
		/// </summary>
		public int		lane = -1;


		public override ISEntity ISEntity { get { return this; } }

		public IID Iid { get { return iid; } }
		public string Desc { get { return string.Format( "SLaneEnchantment [{0} (IID:{1})]", Name, Iid ); } }

		public int GetPlayerIdx( SGame sgame ) { return sgame.getPlayerIdx( ActionTarget.Type.LaneEnchantment, controller, PreviousOrCurrentLane ); }
		public int GetTeamIndex( SGame sgame ) { return controller; }

		public bool HasCard { get { return true; } }
		public SCard SCard { get { return scard; } }
		public GUID CardGuid { get { return scard.Guid; } }
		public CardData CardData { get { return scard.CardData; } }
		public SAbilities Abilities { get { return scard.Abilities; } }
		public SCardAbility.Flags AbilityFlags { get { return Abilities.GetAbilityFlags( this.CardData ); } }

		public int Lane { get { return lane; } }
		/// <summary>
		/// A negative lane is shifted by 20 and any other value passes through, so -18 gives 2 and
		/// 3 stays 3.
		/// </summary>
		public int PreviousOrCurrentLane { get { return lane < 0 ? lane + 20 : lane; } }

		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.LaneEnchantment; } }
		public ActionTarget BuildActionTarget() { return ActionTarget.BuildLaneEnchantment( this ); }

		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) { onAddOrRemoveAbilities( ref context ); }

		public string Name { get { return scard.CardData.name; } }
		public SGame SGame { get { return sgame; } }

		public int TeamIndex
		{
			get { return controller; }
			set { controller = value; }
		}

		public STeam Team { get { return sgame.GetTeam( controller ); } }
		public int OwnerIndex { get { return scard == null ? -1 : scard.owner; } }

		public bool HasEffectFlag( CardEffectFlagSet flags ) { return ISEntityExtensions.HasEffectFlag( (ISEntity)this, flags ); }
		public int GetCachedValue( CardEffect.EffectCache cacheIndex ) { return scard.GetCachedValue( cacheIndex ); }

		public HashSet<string> Tags { get { return this.SCard.Tags; } }
		public bool IsEphemeral { get { return scard.IsEphemeral; } }
		public bool IsPawn { get { return scard.IsPawn; } }
		public bool IsAlive { get { return lane >= 0; } }


		SLaneEnchantment()
		{
		}


		/// <summary>
		/// Sets iid before setSCard, because setSCard stamps the card's ParentEntityIid with Iid.
		/// The entity is then registered with the game.
		/// </summary>
		public SLaneEnchantment( SGame sgame, IID iid, SCard scard, int teamIndex )
		{
			this.sgame = sgame;
			this.iid = iid;
			setSCard( scard );
			controller = teamIndex;

			sgame.AddEntity( iid, this );
		}


		public static bool IsValid( SLaneEnchantment enchantment ) { return enchantment != null && SCard.IsValid( enchantment.scard ); }


		/// <summary>
		/// Keeps the card's parent link consistent: the card being replaced loses its
		/// ParentEntityIid and the new card points at this entity.
		/// </summary>
		void setSCard( SCard value )
		{
			if ( scard != null )
				scard.ParentEntityIid = IID.Invalid;

			scard =  value;

			if ( scard != null )
				scard.ParentEntityIid = Iid;
		}


		/// <summary>
		/// Deep-clones the card into the target game and copies the remaining fields directly,
		/// without going through setSCard. If the card clone fails, it returns null and nothing is
		/// registered. A null sgame yields a detached clone.
		/// </summary>
		public SLaneEnchantment Clone( SGame sgame )
		{
			SCard newScard = scard.Clone( sgame );
			if ( !XDebug.Verify( newScard != null ) )
				return null;

			SLaneEnchantment clone = new SLaneEnchantment();

			clone.sgame = sgame;
			clone.iid = iid;
			clone.scard = newScard;
			clone.controller = controller;
			clone.lane = lane;

			if ( sgame != null )
				sgame.AddEntityClone( iid, clone );
			
			return clone;
		}


		/// <summary>
		/// The controller is cast to byte, so only its low 8 bits are hashed, and lane is cast to
		/// uint, so -1 is hashed as 0xFFFFFFFF.
		/// </summary>
		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
				crc = CRC32.Add( (uint)Iid, crc );

			crc = scard.Checksum( crc, checksumFlags );

			crc = CRC32.Add( (byte)controller, crc );
			crc = CRC32.Add( (uint)lane, crc ); //lane: int

			return crc;
		}

		/// <summary>
		/// Mirrors Checksum field by field and in the same order, writing each value next to the
		/// running CRC, so the final value equals Checksum's for the same flags.
		/// </summary>
		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
				strb.AppendFormat( "iid: {0} [{1:x}]\n", (uint)Iid, crc = CRC32.Add( (uint)Iid, crc ) );

			crc = scard.Print( strb, crc, checksumFlags );

			strb.AppendFormat( "controller: {0} [{1:x}]\n", controller, crc = CRC32.Add( (byte)controller, crc ) );
			strb.AppendFormat( "lane: {0} [{1:x}]\n", lane, crc = CRC32.Add( (uint)lane, crc ) );

			return crc;
		}


		/// <summary>
		/// Copies the card's state into locals before queuing the sequence, so the deferred
		/// callback rebuilds the view from a snapshot taken now, not from later simulation state.
		/// </summary>
		public void Present(
			SGame			sgame,
			Presentation	presentation
			)
		{
			int playerIndex = GetPlayerIdx( sgame );

			IID						cardIid		= this.SCard.Iid;
			CardData				cardData	= this.SCard.CardData;
			IID						enchantmentIid		= this.Iid;
			int						lane		= this.Lane;
			BurnState				burnState	= this.SCard.BurnState;
			uint					revealed	= this.SCard.revealed;
			uint					revealedStealth	= this.SCard.revealedStealth;
			CardFlags				cardFlags	= this.SCard.Flags;
			SAbilities				laneAbilities	= this.Abilities.Clone();
			// Capturing SAbilities because also used to restore it after LaneEnchantment.Enchant() will init CardAbilities

			presentation.Sequence(
				enchantmentIid,
				0.0f,
				() => 
				{
					// Runs later on the presentation side: it creates and initialises a card view
					// in play, hidden, registers it with the card tracker, and enchants the target
					// lane.
					Player player = GameController.GetPlayer( playerIndex );
					Card card = Card.Instantiate( cardData );
					if ( XDebug.Verify( player != null && card != null ) )
					{
						card.Init( 
							cardIid,
							cardData,
							burnState,
							playerIndex,
							cardFlags,
							revealed,
							revealedStealth,
							false,
							true
							);

						card.SetState( CardState.InPlay );
						card.SetActive( false );

						GameController.TrackCard(
							player.Index,
							playerIndex,
							card.Iid,
							card.CardGuid,
							card.BurnState,
							card.CardFlags,
							card.RevealedAndRevealedStealthFlags,
							CardTracker.TrackedZone.InPlay
							);

						LaneEnchantment laneEnchantment = player.Enchant( enchantmentIid, card, player.GetLaneByIndex( lane ) );
						if ( XDebug.Verify( laneEnchantment != null && laneEnchantment.Card != null ) )
						{
							// Re-initialize card abilities on card
							laneEnchantment.Card.OverwriteAbilities( laneAbilities );
						}
					}
				});
		}


		/// <summary>
		/// Schedules the abilities-changed handling first. In a presentation game it then snapshots
		/// the abilities and the added and removed condition-evaluation ability sets for a
		/// Property-channel sequence. That sequence updates the view's abilities and plays effects
		/// for both sets.
		/// </summary>
		private void onAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context )
		{
			SGame sgame = context.ActivationContext.sgame;

			SAbilities.TryScheduleOnAbilitiesChanged( ref context, this );

			if ( sgame.IsPresentation )
			{
				using( Presentation add = new Presentation( "LaneEnchantment.onAddOrRemoveAbilities" ) )
				{
					IID							laneEnchantmentIid	= this.Iid;
					SAbilities                  enchantmentAbilities		= this.Abilities.Clone();
					HashSet<GUID>				addedConditionEvalAbilities = context.AddedConditionEvalAbilities;
					HashSet<GUID>				removedConditionEvalAbilities = context.RemovedConditionEvalAbilities;

					add.Sequence(
						laneEnchantmentIid,
						PresentationChannel.Property,
						0.0f,
						() => 
						{
							LaneEnchantment laneEnchantment = GameController.Instance.GetObject<LaneEnchantment>( laneEnchantmentIid );
							if ( XDebug.Verify( laneEnchantment != null ) )
							{
								if ( laneEnchantment.Card != null )
								{
									laneEnchantment.OverwriteAbilities( enchantmentAbilities );
									laneEnchantment.Card.OnAddOrRemoveAbilities( null );
								}
								CardAbilities.TryPlayConditionEvalAbilitiesFx( addedConditionEvalAbilities, laneEnchantment, true );
								CardAbilities.TryPlayConditionEvalAbilitiesFx( removedConditionEvalAbilities, laneEnchantment, false );
							}
						} );
				}
			}
		}


		/// <summary>
		/// Delegates to the card, and runs the change handling only when the card reports that the
		/// ability was added.
		/// </summary>
		public bool AddAbility( ref SActivationContext activationContext, SCardAbility ability )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );

			if ( !scard.AddAbility( ability, ref context ) )
			{
				return false;
			}

			OnAddOrRemoveAbilities( ref context );

			return true;
		}


		public bool RemoveAbility(  ref SActivationContext activationContext, CardAbilityData abilityData, IID sourceIid )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );

			if ( !scard.RemoveAbility( abilityData, sourceIid, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );

			return true;
		}

		public bool RemoveExpiredAbilities( ref SActivationContext activationContext, SCardAbility.Flags mask, ISEntity source )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );

			// A false result from the card's abilities means nothing expired, so no change
			// handling is scheduled.
			if ( !scard.abilities.RemoveExpiredAbilities( mask, source, ref context ) )
				return false;

			OnAddOrRemoveAbilities( ref context );

			return true;
		}

		/// <summary>
		/// Same as the overload above, with NullSEntity.Instance as the source.
		/// </summary>
		public bool RemoveExpiredAbilities( ref SActivationContext activationContext, SCardAbility.Flags mask )
		{
			return RemoveExpiredAbilities( ref activationContext, mask, NullSEntity.Instance );
		}


		public bool AddMovingIntoRangeAbilities( ref SActivationContext context )
		{
			AddOrRemoveAbilityContext abilityContext = new AddOrRemoveAbilityContext( ref context, this );

			if ( !scard.abilities.AddMovingIntoRangeAbilities( ref abilityContext ) )
				return false;

			OnAddOrRemoveAbilities( ref abilityContext );

			return true;
		}


		public void SuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );

			if ( !scard.abilities.SuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
				return;

			onAddOrRemoveAbilities( ref context );
		}


		public void UnsuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );

			if ( !scard.abilities.UnsuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
				return;

			onAddOrRemoveAbilities( ref context );
		}


		public void RemoveSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );
			// Makes this enchantment the actor in the activation context before the sourced
			// abilities are removed.
			context.ActivationContext.sactor = this;

			if ( !scard.abilities.RemoveSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				return;
			}
			onAddOrRemoveAbilities( ref context );
		}


		/// <summary>
		/// Checks are made in order and the first one that fails rejects the activation. The
		/// ability must be alive, have an Activate trigger, and pass both the entity's and the
		/// player's cost checks. A once-per-turn ability is also rejected if usedOnTurn equals the
		/// current turn.
		/// </summary>
		public bool CanActivateAbility( SGame gs, SPlayer player, SCardAbility ability, int abilityIndex )
		{
			if ( !ability.IsAlive )
				return false;

			if ( !ability.IsTriggered( Trigger.Activate ) )
				return false;

			if ( !CanPayAbilityCost( ability ) )
				return false;

			if ( !player.CanPayAbilityCost( this, ability ) )
				return false;

			if ( ability.OncePerTurn && ability.usedOnTurn == gs.Turn )
				return false;

			return true;
		}


		public bool CanPayAbilityCost( SCardAbility ability )
		{
			var abilityCost = ability.Cost;

			return true;
		}

		/// <summary>
		/// Fires the active or opponent begin-play-phase trigger and then removes abilities flagged
		/// to expire at the beginning of the turn. The result reports whether any were removed.
		/// </summary>
		public bool BeginPlayPhase( SGame sgame, bool activeTurn )
		{
			if ( activeTurn )
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.BeginPlayPhase, this ) );
			else
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.BeginOpponentPlayPhase, this ) );

			SActivationContext activationContext = new SActivationContext( sgame, this, Trigger.DealCombatDamageToPlayer, this );
			return RemoveExpiredAbilities( ref activationContext, SCardAbility.Flags.ExpiresAtBeginningOfTurn );
		}
		
		/// <summary>
		/// Fires the matching end-play-phase trigger, then removes abilities flagged to expire at
		/// the end of the turn, with both end triggers in the context.
		/// </summary>
		public void EndPlayPhase( SGame sgame, bool isActiveTurn )
		{
			if ( isActiveTurn )
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.EndPlayPhase, this ) );
			else
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.EndOpponentPlayPhase, this ) );

			SActivationContext activationContext = new SActivationContext( sgame, this, new TriggerSet( Trigger.EndPlayPhase, Trigger.EndOpponentPlayPhase ), this );
			RemoveExpiredAbilities( ref activationContext, SCardAbility.Flags.ExpiresAtEndOfTurn );
		}


		private void removeInPlayAbilities( ref AddOrRemoveAbilityContext context )
		{
			scard.RemoveInPlayAbilities( ref context );
			OnAddOrRemoveAbilities( ref context );
		}


		/// <summary>
		/// Takes the enchantment off its team's lane, strips its in-play abilities, and unregisters
		/// the entity. The presentation snapshot of the abilities is taken after the removal, so
		/// the view receives the post-return set. The result is always true.
		/// </summary>
		public bool ReturnFromPlay( SActivationContext activationContext )
		{
			SLaneEnchantment laneEnchantment = this;
			SGame sgame = activationContext.sgame;

			sgame.GetPlayer( GetPlayerIdx( sgame ) ).Team.RemoveEnchantmentFromLane( laneEnchantment );

			{
				AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext( ref activationContext, this );
				laneEnchantment.removeInPlayAbilities( ref context );
			}
			
			activationContext.sgame.RemoveEntity( Iid );

			if ( activationContext.sgame.IsPresentation )
			{
				using( Presentation moveLaneEnchantment = new Presentation( "LaneEnchantment.ReturnFromPlay" ) )
				{
					IID					laneEnchantmentIid	= Iid;
					IID					cardIid				= SCard.Iid;
					SAbilities			postReturnAbilities	= Abilities.Clone();

					moveLaneEnchantment.Sequence( iid, 0.0f, 0.0f,
						() => 
						{ 
							LaneEnchantment laneEnch = GameController.Instance.GetObject<LaneEnchantment>( laneEnchantmentIid );
							if ( XDebug.Verify( laneEnch != null ) )
							{
								laneEnch.ReturnFromPlay( postReturnAbilities );
							}
						} );
				}
			}

			return true;
		}


		/// <summary>
		/// First deserialization pass. It restores the card, then rejects the data if the IID is
		/// already registered, if the controller is not the player's team, or if that lane slot
		/// does not hold this instance. Only after all checks pass is the game reference reattached
		/// and the entity registered.
		/// </summary>
		public bool OnAfterJsonDeserialize1Self( SGame sgame, SPlayer splayer )
		{
			if ( !XDebug.Verify( scard != null, "Lane enchantment deserialization null scard" ) )
				return false;

			if ( !scard.OnAfterJsonDeserialize1Self( sgame, this, sgame.AllPlayersRevealedFlags, sgame.AllPlayersRevealedFlags ) )
				return false;

			if ( !XDebug.Verify( sgame.GetEntity<SEntity>( Iid ) == null, "Lane enchantment deserialization Iid duplication" ) )
				return false;

			if ( !XDebug.Verify( controller == sgame.GetTeamIndex( splayer.Index ), "Lane enchantment deserialization controller mismatch" ) )
				return false;

			if ( !XDebug.Verify( splayer.Team.lanes.GetEnchantment( lane ) == this, "Lane enchantment deserialization lane mismatch" ) )
				return false;

			this.sgame = sgame;
			sgame.RestoreEntity( this.Iid, this );

			return true;
		}


		/// <summary>
		/// Second pass, run after every entity has gone through the first pass. It forwards to the
		/// card's post-deserialization step.
		/// </summary>
		public bool OnAfterJsonDeserialize2Post( SGame sgame, SPlayer splayer )
		{
			if ( !scard.OnAfterJsonDeserialize2Post( sgame, this ) )
				return false;
			return true;
		}

		public override string ToString()
		{
			GUID blueprintGuid = GUID.Invalid;
			if ( SCard != null )
			{
				blueprintGuid = SCard.Guid;
			}

			return string.Format( "SLaneEnchantment({0}[{1}])@{2}",
				Name ?? "(null)",
				blueprintGuid,
				Iid );
		}
	}
	
	/// <summary>
	/// Card-less entity that stands for one team's lane. Its IID is a static one derived from the
	/// team and lane index, so no entity registration is needed. It reports no card and no effect
	/// flags, and its checksum leaves the CRC unchanged.
	/// </summary>
	public class SLaneEntity : SEntity, ISEntity
	{
		SGame			sgame;
		IID				iid;
		int				team;
		int				lane;


		public SLaneEntity( SGame sgame, int team, int lane )
		{
			this.iid = sgame.CreateStaticIID(
				SGame.StaticIIDType.Lane,
				team,
				lane
			);

			this.sgame = sgame;
			this.team = team;
			this.lane = lane;
		}

		public override ISEntity ISEntity { get { return this; } }
		
		public IID Iid { get { return iid; } }
		public string Desc
		{
			get
			{
				return
					"SLaneEntity " +
					"[Team:" + team + " " +
					"Index:" + this.lane + " " +
					"IID:" + iid + "]";
			}
		}

		public SGame SGame { get { return sgame; } }
		public int GetPlayerIdx( SGame sgame ) { return sgame.getPlayerIdx( ActionTarget.Type.Lane, team, lane ); }
		public int GetTeamIndex( SGame sgame ) { return this.team; }

		public int TeamIndex { get { return this.team; } }
		public bool HasCard { get { return false; } }
		public SCard SCard { get { return null; } }
		public GUID CardGuid { get { return GUID.Invalid; } }
		public CardData CardData { get { return null; } }

		public SAbilities Abilities
		{
			get
			{
				return default(SAbilities);
			}
		}

		public bool HasEffectFlag( CardEffectFlagSet flag )
		{
			return false;
		}

		public int Lane { get { return this.lane; } }

		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Lane; } }

		public ActionTarget BuildActionTarget() { return ActionTarget.BuildLane( team, lane ); }

		public uint Checksum( uint cur, ChecksumFlags checksumFlags )
		{
			return cur;
		}

		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context )
		{
		}

		public override string ToString()
		{
			return String.Format( "SLaneEntity (team:{0}, IID:{1}, index:{2})", team, iid, lane );
		}
    }
}

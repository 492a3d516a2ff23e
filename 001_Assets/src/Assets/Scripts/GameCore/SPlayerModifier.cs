/*
 * Puts an artifact or brand card into a player's modifier slot as an entity with its own generated
 * IID, registered in the game when built and unregistered by ReturnFromPlay. Abilities, card data,
 * tags and energy are read through scard. This class adds the controlling player, the slot, damage
 * against the card's health, an action flag spent by action-cost abilities, and an optional entity
 * stacked beneath it. Each ability change goes through the card first, then through
 * OnAddOrRemoveAbilities to schedule the change handling. Clone, both deserialize passes, Checksum
 * and Print recurse into subEntity, so a stack is copied, restored and hashed as a chain.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// An artifact or brand in one of a player's modifier slots: its card, the player who controls it, the slot, the
	/// damage to its durability, and (when one is stacked on another) the entity below it.
	/// </summary>
	[Serializable]
	public class SPlayerModifier : SEntity, ISubSEntity
	{
		/// <summary>
		/// Not hashed; it is set by the constructor, by Clone and by OnAfterJsonDeserialize1Self.
		/// </summary>
		[OmitFromChecksum]
		SGame sgame;
		public IID iid;
		public SCard scard;
		[SerializeToJson]
		internal int controller;
		[SerializeToJson]
		int slotIndex;
		/// <summary>
		/// Only ever grows here, since DealDamage ignores negative amounts; Durability subtracts it
		/// from the card's health.
		/// </summary>
		[OmitIfDefault]
		public int damage;
		/// <summary>
		/// When this modifier leaves play while showing in its slot, ReturnFromPlay puts this
		/// entity into the slot if it is an SPlayerModifier.
		/// </summary>
		[OmitIfDefault]
		public ISubSEntity subEntity;
		/// <summary>The modifier can still use an activated ability this turn.</summary>
		[OmitIfDefault]
		public bool HasAction;

		/// <summary>What the board needs to show one modifier stacked under another.</summary>
		public class NestedArtifactData
		{
			public IID iid;
			public IID cardIid;
			public GUID cardGuid;
			public int owner;
			public BurnState burnState;
			public CardFlags cardFlags;
			public uint revealed;
			public uint revealedStealth;
			public SAbilities abilities;
		}

		/// <summary>A modifier on its way out of play: what the board needs to show it go.</summary>
		public class PlayerModifierToDestroy
		{
			public IID iid;
			public SAbilities abilities;

			public PlayerModifierToDestroy( IID iid, SAbilities abilities )
			{
				this.iid = iid;
				this.abilities = abilities;
			}
		}

		SPlayerModifier()
		{
		}

		/// <summary>A modifier of the card in the slot of the card's owner.</summary>
		public SPlayerModifier( SGame sgame, SCard card, int slotIndex )
		{
			this.sgame = sgame;
			// The card's parent is set to the new IID, and the modifier is registered under that
			// IID, so the game's entity look-up finds it from the card.
			this.iid = sgame.GenerateIID();
			this.scard = card;
			// Starts as the card's owner; the Controller setter can change it later, while
			// OwnerIndex keeps reading the card's owner.
			this.controller = card.owner;
			this.slotIndex = slotIndex;
			card.ParentEntityIid = iid;
			HasAction = true; // it may act in the turn it is cast; then again each of its controller's turns
			sgame.AddEntity( iid, this );
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => iid;
		public string Desc => string.Format( "SPlayerModifier [{0} (IID:{1}) player:{2} slot:{3}]", Name, iid, controller, slotIndex );
		public int GetPlayerIdx( SGame sgame ) => controller;
		public int GetTeamIndex( SGame sgame ) => sgame.GetTeamIndex( controller );
		public bool HasCard => scard != null;
		public SCard SCard => scard;
		public GUID CardGuid => scard != null ? scard.Guid : GUID.Invalid;
		public CardData CardData => scard != null ? scard.CardData : null;
		public SAbilities Abilities => scard != null ? scard.Abilities : null;
		public int Lane => -1;
		/// <summary>
		/// Only an Artifact card type maps to PlayerModifier; any other type, or missing card data,
		/// is treated as a brand.
		/// </summary>
		public ActionTarget.Type ActionTargetType => CardData != null && CardData.type == CardType.Artifact ? ActionTarget.Type.PlayerModifier : ActionTarget.Type.Brand;
		public ActionTarget BuildActionTarget() => ActionTargetType == ActionTarget.Type.PlayerModifier ? ActionTarget.BuildPlayerModifier( this ) : ActionTarget.BuildBrand( this );
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) => SAbilities.TryScheduleOnAbilitiesChanged( ref context, this );

		public SGame SGame => sgame;
		public string Name => CardData != null ? CardData.name : "(null)";
		public int SlotIndex
		{
			get => slotIndex;
			set => slotIndex = value;
		}
		/// <summary>The player who has the modifier in a slot (it changes when another player takes it).</summary>
		public int Controller
		{
			get => controller;
			set => controller = value;
		}
		public int OwnerIndex => scard != null ? scard.owner : -1;
		public bool IsEphemeral => scard != null && scard.IsEphemeral;
		public HashSet<string> Tags => scard != null ? scard.Tags : null;
		public ISubSEntity SubEntity
		{
			get => subEntity;
			set => subEntity = value;
		}

		public int Energy => scard != null ? scard.Energy : 0;

		/// <summary>An artifact's durability is its card's health, less the damage it took.</summary>
		public int MaxDurability => CardData != null ? CardData.health : 0;
		/// <summary>
		/// For example, health 4 with damage 3 gives 1; with no card data MaxDurability is 0, so
		/// any damage makes this negative.
		/// </summary>
		public int Durability => MaxDurability - damage;

		public bool HasEffectFlag( CardEffectFlagSet flags ) => scard != null && scard.HasEffectFlag( flags );

		/// <summary>Damage to the artifact; true when it broke.</summary>
		/// <summary>The modifier is in play: in a slot of its controller, not worn out.</summary>
		public bool IsAlive
		{
			get
			{
				// Alive needs a valid controller whose PlayerModifiers array holds this object,
				// and either no durability (MaxDurability 0 or less) or durability above zero;
				// health 3 with damage 3 is not alive.
				var player = sgame != null && sgame.IsValidPlayerIndex( controller ) ? sgame.GetPlayer( controller ) : null;
				return player != null && Array.IndexOf( player.PlayerModifiers, this ) >= 0 && (MaxDurability <= 0 || Durability > 0);
			}
		}

		public bool DealDamage( int amount )
		{
			// Returns true only for a modifier with durability once it is at zero or below. For
			// example, max 2, damage 1, amount 5 gives damage 6 and durability -4, so true, and
			// any later hit returns true again.
			damage += Math.Max( 0, amount );
			return MaxDurability > 0 && Durability <= 0;
		}

		/// <summary>True when one of the modifier's abilities can be activated now.</summary>
		public bool CanActivate( SGame sgame )
		{
			var player = sgame.GetPlayer( controller );
			foreach ( var ability in scard.GetAbilities() )
			{
				// Returns at the first ability that is alive, activated, unused this turn if
				// once-per-turn, not needing an action while HasAction is false, and payable by
				// the controller.
				if ( ability.IsAlive && ability.IsTriggered( Trigger.Activate ) && (!ability.OncePerTurn || ability.usedOnTurn != sgame.Turn)
					&& (ability.Cost == null || !ability.Cost.costAction || HasAction) && player.CanPayAbilityCost( this, ability ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The modifier itself pays nothing (sacrificing itself is always possible); the player pays the rest.</summary>
		public bool CanActivateAbility( SGame sgame, SCardAbility ability )
		{
			var player = sgame.GetPlayer( controller );
			// The same checks as CanActivate, for one ability; a null ability gives false before
			// the player is asked.
			return ability != null && ability.IsAlive && ability.IsTriggered( Trigger.Activate ) && (!ability.OncePerTurn || ability.usedOnTurn != sgame.Turn)
				&& (ability.Cost == null || !ability.Cost.costAction || HasAction) && player.CanPayAbilityCost( this, ability );
		}

		public bool CanPayAbilityCost( SCardAbility ability )
		{
			// The modifier adds no cost of its own, so any non-null ability passes; the player's
			// payment is checked separately.
			return ability != null;
		}

		public bool PayAbilityCost( SCardAbility ability, Presentation presentation )
		{
			// The once-per-turn checks compare this turn number with sgame.Turn, and an action
			// cost spends HasAction, which nothing here sets back to true.
			ability.usedOnTurn = sgame.Turn;
			if ( ability.Cost != null && ability.Cost.costAction )
			{
				HasAction = false;
			}
			return true;
		}

		/// <summary>The abilities of the modifier for the triggers that can act on one of the targets.</summary>
		public List<SCardAbility> GetAbilitiesTriggeredOnTargets( SGame sgame, IEnumerable<ISEntity> targets, TriggerSet triggers )
		{
			var found = new List<SCardAbility>();
			foreach ( var ability in scard.GetAbilities() )
			{
				foreach ( var target in targets )
				{
					if ( ability.IsTriggeredOnTarget( new SActivationContext( sgame, this, triggers, target ) ) )
					{
						found.Add( ability );
						// Each ability is added at most once, on the first target that triggers
						// it.
						break;
					}
				}
			}
			return found;
		}

		public bool AddAbility( ref SActivationContext activationContext, SCardAbility ability )
		{
			// The card changes its abilities first; only when it reports success is the change
			// scheduled through OnAddOrRemoveAbilities, so a failed add schedules nothing.
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !scard.AddAbility( ability, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public bool RemoveAbility( ref SActivationContext activationContext, CardAbilityData abilityData, IID sourceIid )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !scard.RemoveAbility( abilityData, sourceIid, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public bool RemoveExpiredAbilities( ref SActivationContext activationContext, SCardAbility.Flags mask, ISEntity source )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !scard.abilities.RemoveExpiredAbilities( mask, source, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public void UpdateConditionalAbilities( ref SActivationContext activationContext )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			// Here the card's abilities report whether anything changed, and only then is the
			// change scheduled.
			if ( scard.abilities.UpdateConditionalAbilities( this, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void SuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( scard.abilities.SuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void UnsuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( scard.abilities.UnsuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void RemoveSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( scard.abilities.RemoveSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		/// <summary>Takes the modifier out of its slot (its card goes where the caller sends it).</summary>
		public bool ReturnFromPlay( SActivationContext activationContext )
		{
			SGame sgame = activationContext.sgame;
			var player = sgame.GetPlayer( controller );
			// Only the modifier showing in the slot hands the slot to the entity below it; a
			// modifier stacked under another leaves the slot unchanged.
			if ( player.GetPlayerModifier( slotIndex ) == this )
			{
				player.SetPlayerModifier( sgame, subEntity as SPlayerModifier, slotIndex );
			}
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			// The in-play abilities are removed and the change scheduled before the IID is
			// unregistered; the card itself stays where it is, for the caller to move.
			scard.RemoveInPlayAbilities( ref context );
			OnAddOrRemoveAbilities( ref context );
			sgame.RemoveEntity( iid );
			return true;
		}

		public ISubSEntity Clone( SGame sgame )
		{
			// MemberwiseClone copies IID, controller, slot, damage and HasAction; the card and the
			// stacked entity are then cloned into the new game, and the clone is registered under
			// the same IID when a game is given.
			var clone = (SPlayerModifier)MemberwiseClone();
			clone.sgame = sgame;
			clone.scard = scard.Clone( sgame );
			clone.subEntity = subEntity != null ? subEntity.Clone( sgame ) : null;
			if ( sgame != null )
			{
				sgame.AddEntityClone( iid, clone );
			}
			return clone;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame, SPlayer splayer )
		{
			if ( !XDebug.Verify( scard != null, "Player modifier deserialization null scard" ) )
			{
				return false;
			}
			this.sgame = sgame;
			if ( !scard.OnAfterJsonDeserialize1Self( sgame, this, sgame.AllPlayersRevealedFlags, 0 ) )
			{
				return false;
			}
			// Registers the modifier only when the game does not already hold its IID, then lets
			// the stacked entity do the same.
			if ( !sgame.Entities.ContainsKey( iid ) )
			{
				sgame.RestoreEntity( iid, this );
			}
			return subEntity == null || subEntity.OnAfterJsonDeserialize1Self( sgame, splayer );
		}

		public bool OnAfterJsonDeserialize2Post( SGame sgame, SPlayer splayer )
		{
			// The card's second pass runs before the stacked entity's, and the first failure ends
			// the pass.
			return scard.OnAfterJsonDeserialize2Post( sgame, this ) && (subEntity == null || subEntity.OnAfterJsonDeserialize2Post( sgame, splayer ));
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			// With IgnoreIid, states that differ only in generated IIDs hash the same.
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( iid.value, crc );
			}
			crc = scard.Checksum( crc, checksumFlags );
			// Controller, slot and damage are hashed after the card, so a taken or damaged
			// modifier changes the checksum.
			crc = CRC32.Add( controller, crc );
			crc = CRC32.Add( slotIndex, crc );
			crc = CRC32.Add( damage, crc );
			return subEntity != null ? subEntity.Checksum( crc, checksumFlags ) : crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "iid: {0} [{1:x}]\n", iid, crc = CRC32.Add( iid.value, crc ) );
			}
			crc = scard.Print( strb, crc, checksumFlags );
			strb.AppendFormat( "controller: {0} [{1:x}]\n", controller, crc = CRC32.Add( controller, crc ) );
			strb.AppendFormat( "slot: {0} [{1:x}]\n", slotIndex, crc = CRC32.Add( slotIndex, crc ) );
			strb.AppendFormat( "damage: {0} [{1:x}]\n", damage, crc = CRC32.Add( damage, crc ) );
			if ( subEntity != null )
			{
				strb.Append( "subEntity:\n" );
				// The stacked entity is added through Checksum, not Print, so its values count in
				// the CRC but only its heading is printed.
				crc = subEntity.Checksum( crc, checksumFlags );
			}
			return crc;
		}

		public override string ToString()
		{
			return string.Format( "SPlayerModifier({0}[{1}])@{2}", Name, CardGuid, iid );
		}
	}
}

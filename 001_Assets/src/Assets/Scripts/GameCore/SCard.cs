using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A card of a game (in a hand or graveyard, or the card under a creature, enchantment or player modifier): its printed
	/// data, owner, burn state, flags, who has seen it (revealed bits, one per player), its abilities and named values.
	/// </summary>
	[Serializable]
	public class SCard : SEntity, ISEntity
	{
		/// <summary>
		/// The game is not part of the checksum. Clone and OnAfterJsonDeserialize1Self set it again
		/// for each game state.
		/// </summary>
		[OmitFromChecksum]
		SGame sgame;
		public IID iid;
		[SerializeToJson]
		public GUID cardguid;
		public int owner;
		[OmitIfDefault]
		public BurnState BurnState;
		[OmitIfDefault]
		public CardFlags flags;
		[OmitIfDefault]
		public uint revealed;
		[OmitIfDefault]
		public uint revealedStealth;
		public SAbilities abilities = new SAbilities();
		[OmitIfDefault]
		public SValueStore ValueStore;
		[OmitIfDefault]
		public IID ParentEntityIid;

		/// <summary>
		/// Not saved; the CardData getter rebuilds it from cardguid on first read.
		/// </summary>
		[NonSerialized, OmitFromChecksum]
		CardData cardData;

		SCard()
		{
		}

		/// <summary>A new card with a new IID.</summary>
		public SCard( SGame sgame, GUID cardGuid, int owner, CardFlags flags, bool revealToAll, bool addEntity )
			: this( sgame, sgame.GenerateIID(), cardGuid, owner, flags, revealToAll, addEntity )
		{
		}

		/// <summary>A card; addEntity registers it with the game (a card made only to be shown is not).</summary>
		public SCard( SGame sgame, IID iid, GUID cardGuid, int owner, CardFlags flags, bool revealToAll, bool addEntity )
		{
			this.sgame = sgame;
			this.iid = iid;
			this.cardguid = cardGuid;
			this.owner = owner;
			this.flags = flags;
			// One bit per player index: owner 2 alone gives 1u << 2 = 4, and a negative owner
			// gives 0, so no player has seen it. Without a game, revealToAll falls back to the
			// owner's bit.
			this.revealed = revealToAll && sgame != null ? sgame.AllPlayersRevealedFlags : (owner >= 0 ? 1u << owner : 0u);
			// An unknown GUID yields CardData.Invalid, never null, so Name and the cost reads stay
			// usable.
			this.cardData = CardDatabase.Instance.GetCardData( cardGuid, "SCard" ) ?? CardData.Invalid;
			// A card made without a game or without a valid IID is never registered, whatever
			// addEntity says.
			if ( addEntity && sgame != null && iid.IsValid )
			{
				sgame.AddEntity( iid, this );
			}
		}

		/// <summary>True when the entity (a card, or one that has a card) has a known card.</summary>
		public static bool IsValid( ISEntity entity )
		{
			// False for null, for an entity without a card, and for a card whose GUID the database
			// does not know.
			var scard = entity != null && entity.HasCard ? entity.SCard : null;
			return scard != null && scard.CardData != null && scard.CardData != CardData.Invalid;
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => iid;
		public string Desc => string.Format( "SCard [{0} (IID:{1} owner:{2})]", Name, iid, owner );
		public int GetPlayerIdx( SGame sgame ) => owner;
		public int GetTeamIndex( SGame sgame ) => sgame.GetTeamIndex( owner );
		public bool HasCard => true;
		SCard ISEntity.SCard => this;
		public GUID CardGuid => cardguid;
		/// <summary>
		/// CardData.Invalid is cached too, so an unknown GUID is looked up once rather than on
		/// every read.
		/// </summary>
		public CardData CardData => cardData ?? (cardData = CardDatabase.Instance.GetCardData( cardguid, "SCard" ) ?? CardData.Invalid);
		public SAbilities Abilities => abilities;
		public int Lane => -1;
		public ActionTarget.Type ActionTargetType => ActionTarget.Type.Card;
		public ActionTarget BuildActionTarget() => ActionTarget.BuildCard( this );
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) => SAbilities.TryScheduleOnAbilitiesChanged( ref context, this );

		public SGame SGame => sgame;
		public GUID Guid => cardguid;
		public string Name => CardData.name;
		public int Owner => owner;
		public int OwnerIndex => owner;
		public CardFlags Flags => flags;
		public bool IsEphemeral => (flags & CardFlags.Generated) != 0;
		public bool IsPawn => CardData.type == CardType.Creature && IsEphemeral;
		public bool BanishAfterUse => GetAbilityFlags( CardAbilityData.Flags.BanishAfterUse );
		/// <summary>
		/// revealed fills the low 16 bits and revealedStealth the high 16, so this holds up to 16
		/// players. Revealed 5 with stealth 1 gives 0x00010005.
		/// </summary>
		public uint RevealedAndRevealedStealthFlags => revealed | (revealedStealth << 16);

		/// <summary>
		/// Built anew on each read, from live abilities only. It is null, not an empty set, when no
		/// live ability has tags.
		/// </summary>
		public HashSet<string> Tags
		{
			get
			{
				HashSet<string> tags = null;
				foreach ( var ability in abilities.GetAbilities( CardData ) )
				{
					if ( ability.IsAlive && ability.Data != null && ability.Data.abilityTags != null )
					{
						(tags ?? (tags = new HashSet<string>())).UnionWith( ability.Data.abilityTags );
					}
				}
				return tags;
			}
		}

		/// <summary>
		/// True as soon as one live ability carries the flag; silenced or suppressed abilities do
		/// not count.
		/// </summary>
		bool GetAbilityFlags( CardAbilityData.Flags flag )
		{
			foreach ( var ability in abilities.GetAbilities( CardData ) )
			{
				if ( ability.IsAlive && ability.Data != null && (ability.Data.abilityFlags & flag) != 0 )
				{
					return true;
				}
			}
			return false;
		}

		public bool HasEffectFlag( CardEffectFlagSet flags ) => (abilities.GetEffectFlags( CardData ) & flags).HasAnyFlags;
		public bool HasStealth => HasEffectFlag( CardEffectFlag.Stealth );
		public bool HasBrokenStealth => HasStealth && revealedStealth != 0;
		public int GetCachedValue( CardEffect.EffectCache cacheIndex ) => abilities.GetCachedValue( CardData, cacheIndex );

		/// <summary>The energy of the card (its printed energy).</summary>
		public int Energy => CardData.Energy;
		public SCardAbility[] GetAbilities() => abilities.GetAbilities( CardData );

		public bool IsRevealed( int playerIndex ) => (revealed & (1u << playerIndex)) != 0;
		public bool IsCardFaceRevealed( int playerIndex ) => IsRevealed( playerIndex );
		public bool IsBurnable => BurnState == BurnState.Available;
		public bool CanBeBounced => !IsEphemeral;
		public bool CanBeBanished => true;
		public int GetLaneLine() => -1;
		/// <summary>
		/// A null tag list asks for nothing and is always met. Otherwise every listed tag must be
		/// present.
		/// </summary>
		public bool HasTags( string[] tags ) => tags == null || (Tags != null && Tags.IsSupersetOf( tags ));

		/// <summary>The clear mana the card costs, less its reductions.</summary>
		public int CastingCostClear => Math.Max( 0, CardData.GetCost( (int)ManaType.Clear ) - GetCachedValue( CardEffect.EffectCache.ManaCastingCostClear ) );

		/// <summary>The tags of the creatures that this enchantment may enchant even when their lane holds one already.</summary>
		public HashSet<string> AllowClobberTags
		{
			get
			{
				HashSet<string> tags = null;
				foreach ( var ability in GetAbilities() )
				{
					// Only the first effect of each live ability is read for clobber tags.
					if ( ability.IsAlive && ability.Data != null && ability.Data.effects[0] != null && ability.Data.effects[0].effectType == CardEffect.Type.AllowClobberTags
						&& ability.Data.effects[0].effectTargetTags != null )
					{
						(tags ?? (tags = new HashSet<string>())).UnionWith( ability.Data.effects[0].effectTargetTags );
					}
				}
				return tags;
			}
		}

		/// <summary>An enchantment card may replace the lane's enchantment when its owner allows it or the card's tags do.</summary>
		public bool CanClobber( SLaneEnchantment existing )
		{
			// An empty lane takes any enchantment.
			if ( existing == null )
			{
				return true;
			}
			var player = sgame.GetPlayer( owner );
			// The owner's allowance wins over tags.
			if ( player != null && player.AllowEnchantmentClobber )
			{
				return true;
			}
			var allowed = AllowClobberTags;
			// One shared tag is enough. A missing tag set on either side refuses.
			return allowed != null && existing.Tags != null && existing.Tags.Overlaps( allowed );
		}

		public void RevealCardFaceAll( SGame sgame )
		{
			revealed = sgame.AllPlayersRevealedFlags;
		}

		/// <summary>A creature summoned from this card shows its face and abilities to all (unless it has stealth), its stealth to its team.</summary>
		public void InitializeAbilityRevealForCreatureSummon( SGame sgame )
		{
			// A card with stealth keeps its face bits as they are, so players who have not seen it
			// still do not.
			if ( !HasStealth )
			{
				revealed = sgame.AllPlayersRevealedFlags;
			}
			uint team = sgame.TeamRevealMask( owner );
			foreach ( var ability in GetAbilities() )
			{
				// The team's stealth bits go on every ability as well as on the card.
				ability.revealedStealth |= team;
			}
			revealedStealth |= team;
		}

		/// <summary>What the card costs of one colour now (its clear cost less what its abilities take off).</summary>
		public int GetCastingCost( ManaType manaType )
		{
			int cost = CardData.GetCost( (int)manaType );
			// Only clear mana is reduced, and never below zero: printed 3 with a reduction of 5
			// costs 0. Other colours cost as printed.
			return manaType == ManaType.Clear ? Math.Max( 0, cost - GetCachedValue( CardEffect.EffectCache.ManaCastingCostClear ) ) : cost;
		}

		/// <summary>Shows the card's face to the team of that player.</summary>
		public void RevealCardFaceToTeam( SGame sgame, int playerIndex )
		{
			// OR only adds the team's bits, so no player loses sight of the card.
			revealed |= sgame.TeamRevealMask( playerIndex );
		}

		/// <summary>Shows the card's face and its stealth to the team of that player.</summary>
		public void RevealCardFaceAndStealthToTeam( SGame sgame, int playerIndex )
		{
			uint team = sgame.TeamRevealMask( playerIndex );
			revealed |= team;
			revealedStealth |= team;
		}

		public void RevealAll( SGame sgame )
		{
			revealed = sgame.AllPlayersRevealedFlags;
		}

		/// <summary>Shows the card's face to every player, and its stealth to the owner's team.</summary>
		public void RevealCardFaceToAllAndStealthToTeam( SGame sgame )
		{
			revealed = sgame.AllPlayersRevealedFlags;
			revealedStealth |= sgame.TeamRevealMask( owner );
		}

		public bool AddAbility( SCardAbility ability, ref AddOrRemoveAbilityContext context )
		{
			return abilities.AddAbility( CardData, ability, ref context );
		}

		public bool RemoveAbility( CardAbilityData abilityData, IID sourceIid, ref AddOrRemoveAbilityContext context )
		{
			return abilities.RemoveAbility( CardData, abilityData, sourceIid, ref context );
		}

		public bool RemoveAbility( CardAbilityData abilityData, IID sourceIid, ref SActivationContext activationContext )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			return RemoveAbility( abilityData, sourceIid, ref context );
		}

		public bool RemoveExpiredAbilities( ref AddOrRemoveAbilityContext context, SCardAbility.Flags mask, ISEntity source )
		{
			if ( !abilities.RemoveExpiredAbilities( mask, source, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public void RemoveInPlayAbilities( ref AddOrRemoveAbilityContext context )
		{
			abilities.RemoveInPlayAbilities( ref context );
		}

		/// <summary>True when one of the card's abilities for that trigger can act on the target.</summary>
		public bool IsTriggeredOnTarget( SGame sgame, ISEntity target, Trigger trigger )
		{
			var context = new SActivationContext( sgame, this, trigger, target );
			foreach ( var ability in GetAbilities() )
			{
				if ( ability.IsTriggeredOnTarget( context ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>True when the card, cast or played, can take that entity as its target.</summary>
		public bool CanTarget( SGame sgame, ISEntity target )
		{
			Trigger trigger = CardData.type == CardType.Spell ? Trigger.CastSpell : Trigger.PlayCard;
			return IsTriggeredOnTarget( sgame, target, trigger ) || IsTriggeredOnTarget( sgame, target, Trigger.PlayCard );
		}

		/// <summary>
		/// A copy of the card (and its abilities) in another game state; a hidden copy (for a player who has not seen the
		/// card) keeps only its IID, owner and burn state.
		/// </summary>
		public SCard Clone( SGame sgame, bool hidden = false )
		{
			// MemberwiseClone copies iid, owner, flags, burn state and the reveal bits. Abilities
			// and the value store are replaced below, so the copy shares neither with this card.
			var clone = (SCard)MemberwiseClone();
			clone.sgame = sgame;
			clone.abilities = hidden ? new SAbilities() : abilities.Clone();
			if ( hidden )
			{
				// Setting cardData as well as the GUID keeps the CardData getter from looking up
				// the invalid GUID.
				clone.cardguid = GUID.Invalid;
				clone.cardData = CardData.Invalid;
			}
			clone.ValueStore = new SValueStore();
			if ( !hidden )
			{
				foreach ( var pair in ValueStore )
				{
					clone.ValueStore[pair.Key] = pair.Value;
				}
			}
			// An entity already registered under this IID in the target game is kept, not
			// replaced.
			if ( sgame != null && iid.IsValid && !sgame.Entities.ContainsKey( iid ) )
			{
				sgame.AddEntityClone( iid, clone );
			}
			return clone;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame, ISEntity parent, uint revealed, uint revealedStealth )
		{
			this.sgame = sgame;
			// On an unknown GUID the game is already set but false is returned. cardData then
			// stays null until the getter falls back to CardData.Invalid.
			cardData = CardDatabase.Instance.GetCardData( cardguid, "SCard.OnAfterJsonDeserialize" );
			if ( !XDebug.Verify( cardData != null, "Card Database GUID[{0}] not found", cardguid ) )
			{
				return false;
			}
			// The bits passed in are added to those read; none are taken away.
			this.revealed |= revealed;
			this.revealedStealth |= revealedStealth;
			// A card read as its own parent records no parent.
			if ( parent != null && parent != (ISEntity)this )
			{
				ParentEntityIid = parent.Iid;
			}
			if ( iid.IsValid && !sgame.Entities.ContainsKey( iid ) )
			{
				sgame.RestoreEntity( iid, this );
			}
			return true;
		}

		public bool OnAfterJsonDeserialize2Post( SGame sgame, ISEntity parent )
		{
			return true;
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			// IgnoreIid lets two states with different IID numbering compare equal.
			// revealedStealth, the value store and the parent IID never enter the sum.
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( iid.value, crc );
			}
			crc = CRC32.Add( cardguid, crc );
			crc = CRC32.Add( owner, crc );
			crc = CRC32.Add( (uint)BurnState, crc );
			crc = CRC32.Add( (uint)flags, crc );
			crc = CRC32.Add( revealed, crc );
			crc = abilities.Checksum( crc, checksumFlags );
			return crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			// Adds the same values in the same order as Checksum, so the running values printed
			// match it.
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "iid: {0} [{1:x}]\n", iid, crc = CRC32.Add( iid.value, crc ) );
			}
			strb.AppendFormat( "card: {0} [{1:x}]\n", Name, crc = CRC32.Add( cardguid, crc ) );
			strb.AppendFormat( "owner: {0} [{1:x}]\n", owner, crc = CRC32.Add( owner, crc ) );
			strb.AppendFormat( "BurnState: {0} [{1:x}]\n", BurnState, crc = CRC32.Add( (uint)BurnState, crc ) );
			strb.AppendFormat( "flags: {0} [{1:x}]\n", flags, crc = CRC32.Add( (uint)flags, crc ) );
			strb.AppendFormat( "revealed: {0} [{1:x}]\n", revealed, crc = CRC32.Add( revealed, crc ) );
			crc = abilities.Print( strb, crc, checksumFlags );
			return crc;
		}

		public override string ToString()
		{
			return string.Format( "SCard({0}[{1}])@{2}", Name, cardguid, iid );
		}
	}
}

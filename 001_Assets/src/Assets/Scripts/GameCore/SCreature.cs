using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A creature in a lane: its card, the team that controls it, its lane, the damage it has taken, what it did this turn
	/// (flags) and the actions it has left (StandardActions for attacking and abilities, MoveActions for moving).
	/// </summary>
	[Serializable]
	public class SCreature : SEntity, ISEntity
	{
		[Flags]
		public enum CreatureFlags
		{
			None = 0,
			AttackedThisTurn = 1 << 0,
			AttackedThisTurnUsingStandard = 1 << 1,
			MovedThisTurn = 1 << 2,
			StealthBroken = 1 << 3,
			UsedFrenzyAction = 1 << 4,
			UsedHasteAction = 1 << 5,
			UsedSwiftAction = 1 << 6,
			EnteringPlay = 1 << 7,
			MarkedForDeath = 1 << 8,
			NoAttack = 1 << 9,
			MarkedForBanish = 1 << 10,
			StartingUnexhausted = 1 << 11,
			NoCounterattack = 1 << 12,
			PendingAttack = 1 << 13,
			/// <summary>The flags the board shows.</summary>
			PresentMask = AttackedThisTurn | MovedThisTurn | StealthBroken | NoAttack | NoCounterattack,
			/// <summary>The flags that two copies of a game compare.</summary>
			Validate_Mask = AttackedThisTurn | AttackedThisTurnUsingStandard | MovedThisTurn | StealthBroken | UsedFrenzyAction | UsedHasteAction | UsedSwiftAction | NoAttack | StartingUnexhausted | NoCounterattack,
		}

		[OmitFromChecksum]
		SGame sgame;
		public IID iid;
		public SCard scard;
		[SerializeToJson]
		int controller;
		public int lane = -1;
		[OmitIfDefault]
		public CreatureFlags flags;
		[OmitIfDefault]
		public ushort StandardActions;
		[OmitIfDefault]
		public ushort MoveActions;
		[OmitIfDefault]
		public int damage;
		/// <summary>The creature's own health (its card's, until a transformation or an effect changes it).</summary>
		public int BaseHealth;
		/// <summary>Health that lasts until the end of the turn.</summary>
		[OmitIfDefault]
		public int TemporaryHealth;

		SCreature()
		{
		}

		/// <summary>A creature of the card, for the team; it enters play with no actions left unless it has haste.</summary>
		public SCreature( SGame sgame, IID iid, SCard scard, int teamIndex )
		{
			this.sgame = sgame;
			this.iid = iid;
			setSCard( scard );
			BaseHealth = scard != null ? scard.CardData.health : 0;
			controller = teamIndex;
			flags = CreatureFlags.EnteringPlay;
			TurnCreated = sgame.turn;
			if ( Haste )
			{
				StandardActions = 1;
				MoveActions = 1;
			}
			sgame.AddEntity( iid, this );
		}

		public static bool IsValid( SCreature creature ) => creature != null && SCard.IsValid( creature.scard );

		void setSCard( SCard value )
		{
			if ( scard != null )
			{
				scard.ParentEntityIid = IID.Invalid;
			}
			scard = value;
			if ( scard != null )
			{
				scard.ParentEntityIid = iid;
			}
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => iid;
		public string Desc => string.Format( "SCreature [{0} (IID:{1}) lane:{2}]", Name, iid, lane );
		public int GetPlayerIdx( SGame sgame ) => sgame.getPlayerIdx( ActionTarget.Type.Creature, controller, PreviousOrCurrentLane );
		public int GetTeamIndex( SGame sgame ) => controller;
		public bool HasCard => scard != null;
		public SCard SCard => scard;
		public GUID CardGuid => scard != null ? scard.Guid : GUID.Invalid;
		public CardData CardData => scard != null ? scard.CardData : null;
		public SAbilities Abilities => scard != null ? scard.Abilities : null;
		public int Lane => lane;
		public ActionTarget.Type ActionTargetType => ActionTarget.Type.Creature;
		public ActionTarget BuildActionTarget() => ActionTarget.BuildCreature( this );
		/// <summary>Queues the creature's re-check after its abilities changed (ProcessPendingOnAddOrRemoveAbilities).</summary>
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context )
		{
			context.ActivationContext.sgame.PendingOnAddRemoveAbilities.Add( iid );
			SAbilities.TryScheduleOnAbilitiesChanged( ref context, this );
		}

		public SGame SGame => sgame;
		public string Name => CardData != null ? CardData.name : "(null)";
		public int PreviousOrCurrentLane => lane < 0 ? lane + 20 : lane;
		public int LaneIndex => lane;
		public int TeamIndex
		{
			get => controller;
			set => controller = value;
		}
		public int Controller => controller;
		public STeam Team => sgame.GetTeam( controller );
		public int PlayerIdx => GetPlayerIdx( sgame );
		public int OwnerIndex => scard != null ? scard.owner : -1;
		public HashSet<string> Tags => scard != null ? scard.Tags : null;
		public bool IsEphemeral => scard != null && scard.IsEphemeral;
		public uint Revealed => scard != null ? scard.revealed : 0;
		public uint RevealedStealth => scard != null ? scard.revealedStealth : 0;

		public bool HasEffectFlag( CardEffectFlagSet effectFlags ) => scard != null && scard.HasEffectFlag( effectFlags );
		public int GetCachedValue( CardEffect.EffectCache cacheIndex ) => scard != null ? scard.GetCachedValue( cacheIndex ) : 0;
		public bool HasTags( string[] tags ) => tags == null || (Tags != null && Tags.IsSupersetOf( tags ));

		public bool Haste => HasEffectFlag( CardEffectFlag.Haste );
		public bool DoubleStrike => HasEffectFlag( CardEffectFlag.DoubleStrike );
		public bool Swift => HasEffectFlag( CardEffectFlag.Swift );
		public bool Defender => HasEffectFlag( CardEffectFlag.Defender );
		public bool Stunned => HasEffectFlag( CardEffectFlag.Stun );
		public bool HasStealth => HasEffectFlag( CardEffectFlag.Stealth ) && (flags & CreatureFlags.StealthBroken) == 0;
		public bool HasBrokenStealth => HasEffectFlag( CardEffectFlag.Stealth ) && (flags & CreatureFlags.StealthBroken) != 0;
		public bool MovedThisTurn
		{
			get => (flags & CreatureFlags.MovedThisTurn) != 0;
			set => flags = value ? flags | CreatureFlags.MovedThisTurn : flags & ~CreatureFlags.MovedThisTurn;
		}
		public bool AttackedThisTurn => (flags & CreatureFlags.AttackedThisTurn) != 0;
		public bool AttackedThisTurnUsingStandard => (flags & CreatureFlags.AttackedThisTurnUsingStandard) != 0;

		/// <summary>The game turn in which the creature came into play.</summary>
		[OmitIfDefault]
		public int TurnCreated;

		public bool IsEnteringPlay
		{
			get => (flags & CreatureFlags.EnteringPlay) != 0;
			set => flags = value ? flags | CreatureFlags.EnteringPlay : flags & ~CreatureFlags.EnteringPlay;
		}

		public bool IsMarkedForDeath
		{
			get => (flags & CreatureFlags.MarkedForDeath) != 0;
			set => flags = value ? flags | CreatureFlags.MarkedForDeath : flags & ~CreatureFlags.MarkedForDeath;
		}

		public bool IsMarkedForBanish
		{
			get => (flags & CreatureFlags.MarkedForBanish) != 0;
			set => flags = value ? flags | CreatureFlags.MarkedForBanish : flags & ~CreatureFlags.MarkedForBanish;
		}

		public void SetIsPendingAttack( bool pending )
		{
			flags = pending ? flags | CreatureFlags.PendingAttack : flags & ~CreatureFlags.PendingAttack;
		}

		// .. combat values ..
		public int UnclampedAttack => HasEffectFlag( CardEffectFlag.ZeroPower ) || CardData == null ? 0 : CardData.attack + GetCachedValue( CardEffect.EffectCache.ModifyAttack );
		public int Attack => Math.Max( 0, UnclampedAttack );
		public int BaseHealthMax => BaseHealth + GetCachedValue( CardEffect.EffectCache.ModifyHealth );
		public int TemporaryHealthMax => TemporaryHealth + GetCachedValue( CardEffect.EffectCache.ModifyTemporaryHealth );
		public int MaxHealth => BaseHealth + TemporaryHealth + GetCachedValue( CardEffect.EffectCache.ModifyHealth ) + GetCachedValue( CardEffect.EffectCache.ModifyTemporaryHealth );
		public int CurHealth => MaxHealth - damage;
		/// <summary>The creature is being killed (until its death is final, FinalizeDeath) or banished (a creature without health is not, until it is killed).</summary>
		public bool Destroyed => IsMarkedForDeath || IsMarkedForBanish;
		public bool IsAlive => lane >= 0 && CurHealth > 0 && !Destroyed;

		/// <summary>Takes damage (less the creature's damage reduction); returns the damage taken.</summary>
		public int TakeDamage( int amount )
		{
			if ( amount <= 0 || HasEffectFlag( CardEffectFlag.Invulnerable ) )
			{
				return 0;
			}
			amount = Math.Max( 0, amount - GetCachedValue( CardEffect.EffectCache.DamageReduction ) );
			damage += amount;
			return amount;
		}

		public void Heal( int amount )
		{
			damage = Math.Max( 0, damage - Math.Max( 0, amount ) );
		}

		/// <summary>Adds to the creature's own health (a transformed creature keeps the health it had).</summary>
		public void HealthIncrementBaseTemporary( SGame sgame, int amount )
		{
			BaseHealth += amount;
		}

		/// <summary>The board catches up with the creature's health (the simulation itself has nothing to do).</summary>
		public void SequenceHealthUpdate( SGame sgame, bool animate )
		{
			XDebug.Verify( CurHealth <= MaxHealth, "{0}: health {1} over its maximum {2}", this, CurHealth, MaxHealth );
		}

		/// <summary>The card under the creature changes (a transformation): the creature is the new card's, undamaged.</summary>
		public void SetSCard( SGame sgame, SCard newCard )
		{
			setSCard( newCard );
			BaseHealth = newCard.CardData.health;
			damage = 0;
		}

		/// <summary>The creature's card is taken away from it (it was reanimated elsewhere): the creature leaves the game.</summary>
		public void FinalizeRemoveCard( SGame sgame )
		{
			if ( IsInPlay( sgame ) )
			{
				Team.RemoveCreatureFromLane( this );
			}
			setSCard( null );
			if ( sgame.Entities.ContainsKey( iid ) )
			{
				sgame.RemoveEntity( iid );
			}
		}

		/// <summary>The energy of the creature: the values of its Energy abilities.</summary>
		public int Energy => scard != null ? scard.Energy : 0;

		/// <summary>Acting breaks the creature's stealth: every player sees it from now on, on the board too (as combat reveals it).</summary>
		public void TryRevealStealthAndPresent( SGame sgame, Presentation presentation )
		{
			if ( HasStealth )
			{
				flags |= CreatureFlags.StealthBroken;
				scard.revealedStealth = sgame.AllPlayersRevealedFlags;
				using ( var owned = presentation == null ? Presentation.Build( sgame, "SCreature.TryRevealStealthAndPresent" ) : null )
				{
					if ( (presentation ?? owned).IsActive )
					{
						Creature.PresentStealthCreatureReveal( sgame, this, presentation ?? owned );
					}
				}
			}
		}

		/// <summary>What the board shows of the creature's state: just come under control this turn, attack restriction.</summary>
		public Creature.PresentationFlag GetPresentationFlags( SGame sgame )
		{
			Creature.PresentationFlag presentationFlags = 0;
			if ( IsEnteringPlay )
			{
				presentationFlags |= Creature.PresentationFlag.JustCameUnderControlThisTurn;
			}
			if ( (flags & CreatureFlags.NoAttack) != 0 || HasEffectFlag( CardEffectFlag.CannotAttack ) )
			{
				presentationFlags |= Creature.PresentationFlag.AttackRestriction;
			}
			return presentationFlags;
		}

		/// <summary>Blight: the creature takes the damage of its blight abilities.</summary>
		public void Blight( SGame sgame )
		{
			int blight = GetCachedValue( CardEffect.EffectCache.Blight );
			if ( blight > 0 )
			{
				damage += blight;
			}
		}

		/// <summary>Regeneration at the end of its controller's turn: the creature heals by its regenerate value.</summary>
		public void Regenerate( SGame sgame )
		{
			Heal( GetCachedValue( CardEffect.EffectCache.Regenerate ) );
		}

		/// <summary>After its abilities changed: a creature in play whose health has gone is killed.</summary>
		public void ProcessPendingOnAddOrRemoveAbilities( SGame sgame )
		{
			if ( CurHealth <= 0 && !Destroyed && IsInPlay( sgame ) )
			{
				GameSimulator.KillCreature( sgame, this );
			}
		}

		// .. turn ..
		public bool IsPlayersTurn( SGame sgame ) => sgame.IsPlayersTurn( GetPlayerIdx( sgame ) );

		public bool CannotAct( SGame sgame ) => Stunned || !IsAlive;

		public bool IsInPlay( SGame sgame )
		{
			if ( lane < 0 )
			{
				return false;
			}
			var team = sgame.GetTeam( controller );
			return team != null && team.GetCreatureFromLane( lane ) == this;
		}

		public bool CanBeControlledBy( SGame sgame, int playerIndex )
		{
			return sgame.CanControl( playerIndex, GetPlayerIdx( sgame ), controller, lane );
		}

		public bool CanAttack( SGame sgame )
		{
			return IsAlive && StandardActions > 0 && !CannotAct( sgame ) && (flags & CreatureFlags.NoAttack) == 0
				&& !HasEffectFlag( CardEffectFlag.CannotAttack ) && Attack > 0;
		}

		/// <summary>
		/// What the creature can do against a lane of the other team: the lane is its own or a neighbour (with Agile or
		/// TridentAttack); a creature there is attacked (unless it lurks on the back line or a neighbouring defender
		/// guards it), an empty lane lets the attack through to the player.
		/// </summary>
		public ThreatenResult ThreatensLane( SGame sgame, int teamIndex, int targetLane )
		{
			if ( lane < 0 || !sgame.IsValidLaneIndex( targetLane ) )
			{
				return ThreatenResult.InvalidLane;
			}
			if ( teamIndex == controller )
			{
				return ThreatenResult.NotEnemy;
			}
			if ( (flags & CreatureFlags.NoAttack) != 0 || HasEffectFlag( CardEffectFlag.CannotAttack ) )
			{
				return ThreatenResult.AttackRestriction;
			}
			int distance = Math.Abs( targetLane - lane );
			bool agile = HasEffectFlag( CardEffectFlag.Agile );
			bool trident = HasEffectFlag( CardEffectFlag.TridentAttack );
			if ( distance > 1 || (distance == 1 && !agile && !trident) )
			{
				return ThreatenResult.OutOfRange;
			}
			var team = sgame.GetTeam( teamIndex );
			var defender = team.GetCreatureFromLane( targetLane );
			if ( defender == null )
			{
				if ( distance == 0 )
				{
					return ThreatenResult.CanAttackPlayer;
				}
				return agile ? ThreatenResult.CanAttackPlayerViaAgile : ThreatenResult.CanAttackPlayerViaTridentAttack;
			}
			if ( defender.HasEffectFlag( CardEffectFlag.Backline ) && distance == 0 && !agile )
			{
				return ThreatenResult.Lurking;
			}
			if ( !defender.Defender && isGuarded( team, targetLane ) )
			{
				return ThreatenResult.Defended;
			}
			if ( defender.Defender )
			{
				return ThreatenResult.CanAttackMinionWithDefender;
			}
			if ( distance == 0 )
			{
				return ThreatenResult.CanAttackMinion;
			}
			return agile ? ThreatenResult.CanAttackMinionViaAgile : ThreatenResult.CanAttackMinionViaTridentAttack;
		}

		/// <summary>A defender in a neighbouring lane of the team guards the lane.</summary>
		static bool isGuarded( STeam team, int targetLane )
		{
			for ( int neighbour = targetLane - 1; neighbour <= targetLane + 1; neighbour += 2 )
			{
				var creature = team.GetCreatureFromLane( neighbour );
				if ( creature != null && creature.Defender )
				{
					return true;
				}
			}
			return false;
		}

		public bool CanAttackLane( SGame sgame, int teamIndex, int targetLane )
		{
			return CanAttack( sgame ) && ThreatensLane( sgame, teamIndex, targetLane ) >= ThreatenResult.CanAttack;
		}

		/// <summary>True when the creature can hit the player of that team through the lane (no creature there stops it).</summary>
		public bool CanAttackPlayerThroughLane( SGame sgame, int teamIndex, int targetLane )
		{
			if ( !CanAttack( sgame ) )
			{
				return false;
			}
			var result = ThreatensLane( sgame, teamIndex, targetLane );
			return result == ThreatenResult.CanAttackPlayer || result == ThreatenResult.CanAttackPlayerViaAgile || result == ThreatenResult.CanAttackPlayerViaTridentAttack;
		}

		public void ConsumeAttackAction()
		{
			if ( StandardActions > 0 )
			{
				StandardActions--;
				flags |= CreatureFlags.AttackedThisTurnUsingStandard;
			}
			flags |= CreatureFlags.AttackedThisTurn;
		}

		public bool CanMove( SGame sgame )
		{
			return IsAlive && MoveActions > 0 && !CannotAct( sgame ) && !HasEffectFlag( CardEffectFlag.Immobile );
		}

		/// <summary>A move to a neighbouring lane of the creature's side (any lane with Teleport) that the player controls.</summary>
		public bool CanMoveToLane( SGame sgame, int playerIndex, int lanePlayerIndex, int laneTeam, int targetLane )
		{
			if ( !CanMove( sgame ) || laneTeam != controller || targetLane == lane || !sgame.IsValidLaneIndex( targetLane ) )
			{
				return false;
			}
			if ( !sgame.CanControl( playerIndex, lanePlayerIndex, laneTeam, targetLane ) )
			{
				return false;
			}
			return HasEffectFlag( CardEffectFlag.Teleport ) || Math.Abs( targetLane - lane ) == 1;
		}

		public IEnumerable<int> GetMoveDestinations( SGame sgame )
		{
			int playerIndex = GetPlayerIdx( sgame );
			for ( int target = 0; target < sgame.LanesPerSide; target++ )
			{
				if ( CanMoveToLane( sgame, playerIndex, sgame.GetDefaultPlayerIndexFromTeamAndLaneIndex( controller, target ), controller, target ) )
				{
					yield return target;
				}
			}
		}

		public int GetLaneLine() => lane;

		// .. abilities ..
		public bool CanActivateAbility( SGame sgame, SPlayer player, SCardAbility ability, int abilityIndex, bool requireTarget )
		{
			if ( ability == null || !ability.IsAlive || !ability.IsTriggered( Trigger.Activate ) )
			{
				return false;
			}
			if ( ability.OncePerTurn && ability.usedOnTurn == sgame.Turn )
			{
				return false;
			}
			if ( !CanPayAbilityCost( ability ) || !player.CanPayAbilityCost( this, ability ) )
			{
				return false;
			}
			if ( requireTarget )
			{
				foreach ( var target in sgame.GetTargets( player, this, ability, abilityIndex ) )
				{
					return target != null;
				}
				return false;
			}
			return true;
		}

		public bool CanActivateAnyAbilities( SGame sgame, bool onlyAbilitiesThatRequireAnAction, bool requireTarget, bool onlyLocallyRevealedAbilities )
		{
			var player = sgame.GetPlayer( GetPlayerIdx( sgame ) );
			var abilities = scard.GetAbilities();
			for ( int i = 0; i < abilities.Length; i++ )
			{
				if ( onlyAbilitiesThatRequireAnAction && (abilities[i].Cost == null || !abilities[i].Cost.costAction) )
				{
					continue;
				}
				if ( CanActivateAbility( sgame, player, abilities[i], i, requireTarget ) )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>The costs the creature itself pays: an action, its life.</summary>
		public bool CanPayAbilityCost( SCardAbility ability )
		{
			var cost = ability.Cost;
			if ( cost == null )
			{
				return true;
			}
			if ( cost.costAction && StandardActions <= 0 )
			{
				return false;
			}
			return cost.costCreatureLife <= 0 || CurHealth > cost.costCreatureLife || cost.costSacrificeSelf;
		}

		public bool PayAbilityCost( SGame sgame, SPlayer player, SCardAbility ability )
		{
			if ( !CanPayAbilityCost( ability ) )
			{
				return false;
			}
			var cost = ability.Cost;
			if ( cost != null )
			{
				if ( cost.costAction )
				{
					StandardActions--;
				}
				damage += Math.Max( 0, cost.costCreatureLife );
				if ( cost.costSacrificeSelf )
				{
					IsMarkedForDeath = true;
				}
			}
			ability.usedOnTurn = sgame.Turn;
			return true;
		}

		public bool AddAbility( ref SActivationContext activationContext, SCardAbility ability )
		{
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

		public bool AddMovingIntoRangeAbilities( ref SActivationContext activationContext )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !scard.abilities.AddMovingIntoRangeAbilities( ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public void UpdateConditionalAbilities( ref SActivationContext activationContext )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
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

		/// <summary>
		/// The start of a play phase: on its controller's turn the creature gets its actions back; its abilities of the
		/// phase fire and those that expire then go.
		/// </summary>
		public bool BeginPlayPhase( SGame sgame, bool activeTurn )
		{
			if ( activeTurn )
			{
				flags &= ~(CreatureFlags.EnteringPlay | CreatureFlags.AttackedThisTurn | CreatureFlags.AttackedThisTurnUsingStandard | CreatureFlags.MovedThisTurn
					| CreatureFlags.UsedFrenzyAction | CreatureFlags.UsedHasteAction | CreatureFlags.UsedSwiftAction);
				StandardActions = 1;
				MoveActions = 1;
			}
			SAbilities.TriggerAbilities( new SActivationContext( sgame, this, activeTurn ? Trigger.BeginPlayPhase : Trigger.BeginOpponentPlayPhase, this ) );
			var activationContext = new SActivationContext( sgame, this, activeTurn ? Trigger.BeginPlayPhase : Trigger.BeginOpponentPlayPhase, this );
			return RemoveExpiredAbilities( ref activationContext, SCardAbility.Flags.ExpiresAtBeginningOfTurn, NullSEntity.Instance );
		}

		public void EndPlayPhase( SGame sgame, bool activeTurn )
		{
			SAbilities.TriggerAbilities( new SActivationContext( sgame, this, activeTurn ? Trigger.EndPlayPhase : Trigger.EndOpponentPlayPhase, this ) );
			var activationContext = new SActivationContext( sgame, this, new TriggerSet( Trigger.EndPlayPhase, Trigger.EndOpponentPlayPhase ), this );
			RemoveExpiredAbilities( ref activationContext, SCardAbility.Flags.ExpiresAtEndOfTurn, NullSEntity.Instance );
			TemporaryHealth = 0;
		}

		/// <summary>
		/// The creature changes sides: it leaves its lane and takes the lane of that index on the new controller's side, as
		/// a creature that has just come under control (no actions this turn), and its change of controller abilities fire;
		/// it is entering play until the action is done (FinalizeEnterPlay, as for a summon).
		/// </summary>
		public void ChangeController( SGame sgame, SPlayer newController, int laneIndex )
		{
			Team.RemoveCreatureFromLane( this );
			newController.Team.AddCreatureToLane( this, laneIndex );
			flags |= CreatureFlags.EnteringPlay;
			StandardActions = (ushort)(Haste ? 1 : 0);
			MoveActions = (ushort)(Haste ? 1 : 0);
			presentActions();
			SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.ChangeController, this ) );
			sgame.Schedule( TriggerQueueNode.Type.FinalizeEnterPlay, new SActivationContext( sgame, this, TriggerSet.None, NullSEntity.Instance ) );
		}

		/// <summary>The board's creature shows the actions it has now, as the turn's begin shows them.</summary>
		void presentActions()
		{
			using ( var presentation = Presentation.Build( sgame, "SCreature.ChangeController" ) )
			{
				if ( presentation.IsActive )
				{
					IID creatureIid = iid;
					ushort standardActions = StandardActions, moveActions = MoveActions;
					presentation.Sequence( creatureIid, PresentationChannel.Property, 0f, 0f, () =>
					{
						Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( creatureIid );
						if ( creature != null )
						{
							creature.StandardActions = standardActions;
							creature.MoveActions = moveActions;
						}
					} );
				}
			}
		}

		/// <summary>The action that brought the creature into play (and fired its enter play abilities) is done: it is no longer entering play.</summary>
		public void FinalizeEnterPlay( ref SActivationContext context )
		{
			flags &= ~CreatureFlags.EnteringPlay;
		}

		/// <summary>
		/// A killed creature (GameSimulator.KillCreature fired its death abilities and took it off its lane) leaves the game:
		/// its in-play abilities go and its card goes to its owner's graveyard, unless it is removed from play (banished, or
		/// a pawn made during the game). A creature whose card reached the graveyard is dead, no longer marked for death, and
		/// keeps its card: its AddCardToGraveyard abilities fire with its last lane, so that one of them can reanimate it there.
		/// </summary>
		public void FinalizeDeath( ref SActivationContext context, bool removeFromPlay )
		{
			SGame sgame = context.sgame;
			if ( scard == null || !sgame.Entities.ContainsKey( iid ) )
			{
				return; // its card was taken elsewhere (reanimated)
			}
			var card = scard;
			leavePlay( new SActivationContext( sgame, this, Trigger.LeavePlay, this ) );
			bool toGraveyard = !removeFromPlay && !card.IsEphemeral;
			if ( toGraveyard )
			{
				sgame.GetPlayer( card.owner ).graveyard.Add( sgame, card );
				IsMarkedForDeath = false;
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.AddCardToGraveyard, this, PreviousOrCurrentLane, PreviousOrCurrentLane ) );
			}
			presentDeath( toGraveyard );
		}

		/// <summary>The board's creature goes to its graveyard with its card, or leaves the game.</summary>
		void presentDeath( bool toGraveyard )
		{
			using ( var presentation = Presentation.Build( sgame, "SCreature.FinalizeDeath" ) )
			{
				if ( presentation.IsActive )
				{
					IID creatureIid = iid;
					presentation.Sequence( creatureIid, PresentationChannel.Position, 0f, 0f, () =>
					{
						Creature creature = SceneSingleton<GameController>.Instance.TryGetObject<Creature>( creatureIid );
						if ( creature != null && toGraveyard )
						{
							creature.SendToGraveyard();
						}
						else if ( creature != null )
						{
							creature.RemoveFromGame();
						}
					} );
				}
			}
		}

		/// <summary>
		/// Takes the creature off the board, alive (its card goes back to its owner's hand or elsewhere by the caller); the
		/// board's creature goes with it, as a lane enchantment's does.
		/// </summary>
		public bool ReturnFromPlay( SActivationContext activationContext )
		{
			leavePlay( activationContext );
			using ( var presentation = Presentation.Build( sgame, "SCreature.ReturnFromPlay" ) )
			{
				if ( presentation.IsActive )
				{
					IID creatureIid = iid;
					SAbilities postReturnAbilities = Abilities.Clone();
					presentation.Sequence( creatureIid, 0f, 0f, () =>
					{
						Creature creature = SceneSingleton<GameController>.Instance.GetObject<Creature>( creatureIid );
						if ( XDebug.Verify( creature != null ) )
						{
							creature.ReturnFromPlay( postReturnAbilities );
						}
					} );
				}
			}
			return true;
		}

		// The creature leaves its lane and the game's entities, without its in-play abilities.
		void leavePlay( SActivationContext activationContext )
		{
			SGame sgame = activationContext.sgame;
			if ( IsInPlay( sgame ) )
			{
				Team.RemoveCreatureFromLane( this );
			}
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			scard.RemoveInPlayAbilities( ref context );
			OnAddOrRemoveAbilities( ref context );
			damage = 0;
			sgame.RemoveEntity( iid );
		}

		public SCreature Clone( SGame sgame )
		{
			var newScard = scard.Clone( sgame );
			if ( !XDebug.Verify( newScard != null ) )
			{
				return null;
			}
			var clone = (SCreature)MemberwiseClone();
			clone.sgame = sgame;
			clone.scard = newScard;
			if ( sgame != null )
			{
				sgame.AddEntityClone( iid, clone );
			}
			return clone;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame, SPlayer splayer )
		{
			if ( !XDebug.Verify( scard != null, "Creature deserialization null scard" ) )
			{
				return false;
			}
			this.sgame = sgame;
			// the card keeps the reveal it was saved with: a creature with stealth shows its face to its own team only
			if ( !scard.OnAfterJsonDeserialize1Self( sgame, this, 0, 0 ) )
			{
				return false;
			}
			if ( !sgame.Entities.ContainsKey( iid ) )
			{
				sgame.RestoreEntity( iid, this );
			}
			return true;
		}

		public bool OnAfterJsonDeserialize2Post( SGame sgame, SPlayer splayer )
		{
			return scard.OnAfterJsonDeserialize2Post( sgame, this );
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				crc = CRC32.Add( iid.value, crc );
			}
			crc = scard.Checksum( crc, checksumFlags );
			crc = CRC32.Add( controller, crc );
			crc = CRC32.Add( lane, crc );
			crc = CRC32.Add( (uint)(flags & CreatureFlags.Validate_Mask), crc );
			crc = CRC32.Add( StandardActions, crc );
			crc = CRC32.Add( MoveActions, crc );
			crc = CRC32.Add( damage, crc );
			crc = CRC32.Add( BaseHealth, crc );
			crc = CRC32.Add( TemporaryHealth, crc );
			return crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			if ( (checksumFlags & ChecksumFlags.IgnoreIid) == 0 )
			{
				strb.AppendFormat( "iid: {0} [{1:x}]\n", iid, crc = CRC32.Add( iid.value, crc ) );
			}
			crc = scard.Print( strb, crc, checksumFlags );
			strb.AppendFormat( "controller: {0} [{1:x}]\n", controller, crc = CRC32.Add( controller, crc ) );
			strb.AppendFormat( "lane: {0} [{1:x}]\n", lane, crc = CRC32.Add( lane, crc ) );
			strb.AppendFormat( "flags: {0} [{1:x}]\n", flags & CreatureFlags.Validate_Mask, crc = CRC32.Add( (uint)(flags & CreatureFlags.Validate_Mask), crc ) );
			strb.AppendFormat( "StandardActions: {0} [{1:x}]\n", StandardActions, crc = CRC32.Add( StandardActions, crc ) );
			strb.AppendFormat( "MoveActions: {0} [{1:x}]\n", MoveActions, crc = CRC32.Add( MoveActions, crc ) );
			strb.AppendFormat( "damage: {0} [{1:x}]\n", damage, crc = CRC32.Add( damage, crc ) );
			strb.AppendFormat( "BaseHealth: {0} [{1:x}]\n", BaseHealth, crc = CRC32.Add( BaseHealth, crc ) );
			strb.AppendFormat( "TemporaryHealth: {0} [{1:x}]\n", TemporaryHealth, crc = CRC32.Add( TemporaryHealth, crc ) );
			return crc;
		}

		public override string ToString()
		{
			return string.Format( "SCreature({0}[{1}])@{2}", Name, CardGuid, iid );
		}
	}
}

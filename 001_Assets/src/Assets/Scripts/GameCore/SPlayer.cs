using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A player of a game: its library, hand and graveyard, its player modifiers (artifacts and brands), path and power,
	/// its lanes (when it is its team's primary player), health, mana (gems from burnt cards, refilled each turn) and the
	/// player's own abilities and named values.
	/// </summary>
	[Serializable]
	public class SPlayer : SEntity, ISEntity
	{
		public const int DefaultHealth = 20;
		public const int DefaultHandCountMax = 9;
		public const int DefaultPlayerModifiersMax = 4;
		public const int BurnsPerTurn = 1;

		/// <summary>
		/// Left out of the checksum; Clone and loading point it at the new game.
		/// </summary>
		[OmitFromChecksum]
		SGame sgame;
		public int index;
		public IID iid;
		public SLibrary library;
		public List<SCard> hand = new List<SCard>();
		public SGraveyard graveyard;
		public SPlayerModifier[] PlayerModifiers;
		public SAbilities abilities = new SAbilities();
		[OmitIfDefault]
		public SRelic path;
		[OmitIfDefault]
		public SRelic power;
		public SLanes lanes;
		public int health;
		[OmitIfDefault]
		public int damage;
		/// <summary>
		/// Mana this turn: mana[Clear] is the pool left to spend, mana[colour] the gems of that colour that the player has
		/// (what a card's coloured cost asks for; they are not spent).
		/// </summary>
		public int[] mana = new int[(int)ManaType.Count];
		/// <summary>Gems from burnt cards: manaGems[colour] of each colour, manaGems[Clear] all of them (the pool a turn starts with).</summary>
		public int[] manaGems = new int[(int)ManaType.Count];
		/// <summary>Mana that lasts until the end of the turn only (null when none), by the same indexes.</summary>
		[OmitIfDefault]
		public int[] ManaTemporary;
		[OmitIfDefault]
		public int burnsThisTurn;
		[OmitIfDefault]
		public int CreaturesCreatedThisTurnCount;
		[OmitIfDefault]
		public bool conceded;
		/// <summary>How far the player is in ending its turn (in a four player game, the turn ends when both allies are ready).</summary>
		[OmitIfDefault]
		public EndTurnStage EndTurnStage;
		/// <summary>One of the player's creatures was killed during the opponent's turn.</summary>
		[OmitIfDefault]
		public bool HasCreaturedKilledDuringOpponentsTurn;
		/// <summary>The damage that the last draw from an empty library dealt (0: the library never ran out).</summary>
		[OmitIfDefault]
		public int EmptyDrawDamage;
		[OmitIfDefault]
		public SValueStore ValueStore;

		/// <summary>
		/// Rebuilt on demand for the game the player is in; Clone and loading set it back to null.
		/// </summary>
		[NonSerialized, OmitFromChecksum]
		SPlayerModifierSlot[] playerModifierSlots;
		[NonSerialized, OmitFromChecksum]
		PlayerSetup setupData;

		SPlayer()
		{
		}

		/// <summary>The player of that seat, with its library made from the setup's deck (shuffled unless the deck is ordered).</summary>
		public SPlayer( SGame sgame, int index, PlayerSetup setup )
		{
			this.sgame = sgame;
			this.index = index;
			this.setupData = setup;
			this.iid = sgame.CreateStaticIID( SGame.StaticIIDType.Player, index );
			this.health = setup != null && setup.health > 0 ? setup.health : DefaultHealth;
			library = new SLibrary( sgame, index );
			graveyard = new SGraveyard( sgame, index );
			PlayerModifiers = new SPlayerModifier[PlayerModifiersMax];
			if ( setup != null && setup.deck != null )
			{
				foreach ( var entry in setup.deck )
				{
					var type = CardDatabase.Instance.GetCardData( entry.Key, "SPlayer" )?.type;
					// Path and power cards become relics at once and never go into the library.
					if ( type == CardType.Path || type == CardType.Power ) // the deck's relics are in play from the start
					{
						var relic = new SRelic( sgame, new SCard( sgame, entry.Key, index, CardFlags.None, true, true ) );
						if ( type == CardType.Path ) path = relic; else power = relic;
						continue;
					}
					for ( uint n = 0; n < entry.Value.Count; n++ )
					{
						library.Add( new SLibCard( sgame.GenerateIID(), entry.Key, BurnState.Available ) );
					}
				}
				library.Shuffle( sgame.rng );
				// After the shuffle, the ordered cards are moved to the top in order. The search
				// starts at i so that a copy already placed above i is not taken again when a card
				// appears twice in the list.
				for ( int i = 0; setup.deckOrdered != null && i < setup.deckOrdered.Count && i < library.Count; i++ )
				{
					GUID guid = setup.deckOrdered[i];
					int at = library.cards.FindIndex( i, card => card.Guid == guid );
					if ( XDebug.Verify( at >= 0, "SPlayer: ordered card {0} is not in the deck", guid ) )
					{
						library.MoveCardAt( at, i );
					}
				}
			}
			sgame.AddEntity( iid, this );
			sgame.AddEntity( library.Iid, library );
			sgame.AddEntity( graveyard.Iid, graveyard );
			// Lanes are set up after the player and its library and graveyard are registered with
			// the game.
			lanes.Init( this );
		}

		// .. ISEntity ..
		public override ISEntity ISEntity => this;
		public IID Iid => iid;
		public string Desc => string.Format( "SPlayer [{0} (IID:{1})]", index, iid );
		public int GetPlayerIdx( SGame sgame ) => index;
		public int GetTeamIndex( SGame sgame ) => sgame.GetTeamIndex( index );
		public bool HasCard => false;
		public SCard SCard => null;
		public GUID CardGuid => GUID.Invalid;
		public CardData CardData => null;
		public SAbilities Abilities => abilities;
		public int Lane => -1;
		public ActionTarget.Type ActionTargetType => ActionTarget.Type.Player;
		public ActionTarget BuildActionTarget() => ActionTarget.BuildPlayer( this );
		public void OnAddOrRemoveAbilities( ref AddOrRemoveAbilityContext context ) => SAbilities.TryScheduleOnAbilitiesChanged( ref context, this );

		public SGame SGame => sgame;
		public int Index => index;
		public int TeamIndex => sgame.GetTeamIndex( index );
		public STeam Team => sgame.GetTeam( TeamIndex );
		public SLanes Lanes => Team.lanes;
		/// <summary>The seat's setup: the one the player was made from, else the game setup's of its index.</summary>
		public PlayerSetup SetupData
		{
			// setupData is not serialized, so after loading it is null and the seat's setup comes
			// from the game setup. It is null when the index is past the setup's players.
			get { return setupData ?? (index < sgame.GameSetup.players.Count ? sgame.GameSetup.players[index] : null); }
			set { setupData = value; }
		}
		public string Name => SetupData != null ? SetupData.name : Desc;
		public bool IsAi
		{
			get => SetupData != null && SetupData.isAi;
			set { if ( XDebug.Verify( SetupData != null ) ) SetupData.isAi = value; }
		}
		public bool IsLocal( DBID localController ) => SetupData != null && SetupData.controller == localController;
		public bool IsPrimaryPlayer => sgame.GetPrimaryPlayerIndex( index ) == index;
		public int InitiativeBonus => SetupData != null ? SetupData.initiative : 0;
		public bool IsCurrentTurn => sgame.IsPlayersTurn( index );
		public HashSet<string> Tags => null;

		public SLibrary Library => library;
		public SGraveyard Graveyard => graveyard;
		public List<SCard> Hand => hand;
		public int HandCount => hand.Count;
		public int HandCountMax => SetupData != null && SetupData.HandCountMax > 0 ? SetupData.HandCountMax : DefaultHandCountMax;
		public int PlayerModifiersMax => SetupData != null && SetupData.PlayerModifiersMax > 0 ? SetupData.PlayerModifiersMax : DefaultPlayerModifiersMax;
		public SRelic Path => path;
		public SRelic Power => power;

		public bool HasEffectFlag( CardEffectFlagSet flags ) => (abilities.GetEffectFlags( null ) & flags).HasAnyFlags;
		public bool IsHandRevealed => HasEffectFlag( CardEffectFlag.HandRevealed );
		public bool AllowEnchantmentClobber => HasEffectFlag( CardEffectFlag.AllowEnchantmentClobber );

		// .. health ..
		// the players of a team (2v2) share one health, the primary player's: the other's harm and healing are its
		public SPlayer PrimaryPlayer => IsPrimaryPlayer ? this : sgame.GetPlayer( sgame.GetPrimaryPlayerIndex( index ) );
		public int InitialHealth => health;
		/// <summary>
		/// A player who is not primary has no health of its own and reads the primary player's.
		/// </summary>
		public int CurHealth => IsPrimaryPlayer ? health - damage : PrimaryPlayer.CurHealth;
		public bool IsAlive => CurHealth > 0 && !conceded;
		public bool IsLoser => !IsAlive;

		/// <summary>A player wins when alive and every player of the other team has lost.</summary>
		public bool IsWinner
		{
			get
			{
				if ( !IsAlive )
				{
					return false;
				}
				// This includes players of the same team, which are skipped. With no other team
				// alive, every living player wins.
				foreach ( var other in sgame.players )
				{
					if ( other.TeamIndex != TeamIndex && other.IsAlive )
					{
						return false;
					}
				}
				return true;
			}
		}

		public int TakeDamage( int amount )
		{
			amount = Math.Max( 0, amount );
			// Negative amounts count as 0. Harm always lands on the primary player, whose damage
			// is the team's shared health.
			PrimaryPlayer.damage += amount;
			return amount;
		}

		public void Heal( int amount )
		{
			// Damage never goes below 0, so healing never lifts CurHealth over health. Example:
			// damage 3, heal 5 gives 0.
			PrimaryPlayer.damage = Math.Max( 0, PrimaryPlayer.damage - Math.Max( 0, amount ) );
		}

		// .. hand ..
		public SCard GetCardInHand( int handIndex ) => handIndex >= 0 && handIndex < hand.Count ? hand[handIndex] : null;
		public int GetIndexInHand( SCard card ) => hand.IndexOf( card );

		public SCard GetCardFromIid( SGame sgame, IID cardIid )
		{
			return hand.Find( card => card.Iid == cardIid ) ?? graveyard.cards.Find( card => card.Iid == cardIid );
		}

		public bool TryRemoveCardFromHand( SCard card ) => hand.Remove( card );
		public bool TryRemoveCardFromHand( IID cardIid ) => hand.RemoveAll( card => card.Iid == cardIid ) > 0;

		/// <summary>Adds a card to the hand; false (and the card goes to the graveyard) when the hand is full.</summary>
		public bool AddCardToHand( SCard card )
		{
			// Owner and parent are set before the full check, so a card that goes to the graveyard
			// also belongs to this player. Only a card that enters the hand is revealed to the
			// player.
			card.owner = index;
			card.ParentEntityIid = IID.Invalid;
			if ( hand.Count >= HandCountMax )
			{
				graveyard.Add( sgame, card );
				return false;
			}
			card.revealed |= sgame.RevealMask( index );
			hand.Add( card );
			return true;
		}

		/// <summary>
		/// Draws the top card of the library into the hand; null when the library is empty, and then the player is
		/// depleted: each draw from an empty library deals one more damage than the one before (EmptyDrawDamage).
		/// </summary>
		public SCard DrawCard()
		{
			SLibCard libCard;
			if ( !library.DrawCard( out libCard ) )
			{
				// The depletion grows by one each time: the first empty draw deals 1, the second
				// 2, and so on. healthBefore is read before the damage so the board can show the
				// loss.
				EmptyDrawDamage++;
				int healthBefore = CurHealth;
				TakeDamage( EmptyDrawDamage );
				presentHealthLoss( healthBefore );
				SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.HealthLost, this ) );
				return null;
			}
			var card = new SCard( sgame, libCard.iid, libCard.Guid, index, libCard.Flags, false, true );
			card.BurnState = libCard.BurnState;
			card.revealed |= libCard.revealed;
			presentDraw( card, AddCardToHand( card ) );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, this, Trigger.Draw, card ) );
			return card;
		}

		/// <summary>A card of the depletion that an empty library deals (the next draw's damage plus offset), not put anywhere: the board shows it.</summary>
		public SCard CreateDepletionCard( int offset )
		{
			var cardData = CardDatabase.Instance.DepletionCardData;
			if ( cardData == null )
			{
				return null;
			}
			var card = new SCard( sgame, IID.Invalid, cardData.guid, index, CardFlags.None, true, false );
			// Example: EmptyDrawDamage 2 and offset 0 give 3, the damage of the next empty draw.
			card.ValueStore["Depletion"] = EmptyDrawDamage + 1 + offset;
			return card;
		}

		/// <summary>Shows the decision that waits on this player, if the phase on top of the game is one.</summary>
		public void PresentPhaseState( SGame sgame, Presentation presentation, bool isReload )
		{
			var phaseState = sgame.CurrentPhaseState as BasePhaseState;
			if ( phaseState != null && phaseState.actingPlayerIndex == index )
			{
				phaseState.Present( sgame, presentation, isReload );
			}
		}

		/// <summary>The board shows the player's health after a loss (a draw from its empty library), as a harm's is shown.</summary>
		void presentHealthLoss( int healthBefore )
		{
			// The shared health is shown on the primary player's board.
			int health = CurHealth, playerIndex = PrimaryPlayer.Index;
			using ( var presentation = Presentation.Build( sgame, "SPlayer.DrawCard" ) )
			{
				if ( presentation.IsActive && health != healthBefore )
				{
					presentation.Sequence( PrimaryPlayer.Iid, PresentationChannel.PlayerHealth, 0f, 0.5f, () =>
						GameController.GetPlayer( playerIndex )?.ModifyHealth( health, health - healthBefore ) );
				}
			}
		}

		/// <summary>
		/// The board takes the card from the top of the player's library into the hand, or to the graveyard when the hand
		/// was full (the opening hands are put on the board by SetupGame).
		/// </summary>
		void presentDraw( SCard card, bool intoHand )
		{
			// Opening hands are drawn before the game starts and are not shown here.
			if ( !sgame.IsGameStarted )
			{
				return;
			}
			using ( var presentation = Presentation.Build( sgame, "SPlayer.DrawCard" ) )
			{
				if ( !presentation.IsActive )
				{
					return;
				}
				const float drawTime = 0.25f;
				// The card's state is copied now, so the board later shows the card as it was when
				// drawn, not its later state.
				int playerIndex = index;
				IID cardIid = card.Iid;
				GUID cardGuid = card.Guid;
				BurnState burnState = card.BurnState;
				uint revealed = card.revealed;
				uint revealedStealth = card.revealedStealth;
				CardFlags flags = card.Flags;
				// on each of the card's channels: what the card does next (cast at once, say) waits until it is in the hand
				presentation.Sequence( cardIid, PresentationChannel.All, 0f, drawTime, () =>
				{
					Player player = GameController.GetPlayer( playerIndex );
					if ( XDebug.Verify( player != null ) )
					{
						Card drawn = player.Library.DrawCard( cardIid, cardGuid, burnState, revealed, revealedStealth, flags );
						if ( intoHand )
						{
							player.Hand.PutCardInHand( drawn, drawTime );
						}
						else
						{
							drawn.SendToGraveyard();
						}
					}
				} );
			}
		}

		public void SendCardToGraveyard( SGame sgame, SCard card )
		{
			hand.Remove( card );
			graveyard.Add( sgame, card );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, card, Trigger.AddCardToGraveyard, card ) );
		}

		/// <summary>A reveal mask with the player's bit set (reveal) or cleared.</summary>
		public static uint Reveal( uint revealed, int playerIndex, bool reveal )
		{
			// One bit per player index, e.g. index 2 is bit 4. A uint shift uses only the low five
			// bits of the count, so indexes must be below 32.
			uint bit = 1u << playerIndex;
			return reveal ? revealed | bit : revealed & ~bit;
		}

		public void Reveal( SCard card, uint revealMask )
		{
			card.revealed |= revealMask;
		}

		public bool IsRevealed( SCard card, int povPlayer ) => card.IsRevealed( povPlayer );
		public static bool IsRevealed( uint revealed, int playerIndex ) => (revealed & (1u << playerIndex)) != 0;

		/// <summary>Whether a reveal mask shows the thing to a player of the other team than playerIndex's.</summary>
		public static bool IsRevealedToOpposingTeam( SGame sgame, uint revealed, int playerIndex )
		{
			// Clears the bits of the player's own team, then keeps only the bits in
			// sgame.RevealedMask.
			return (revealed & ~sgame.TeamRevealMask( playerIndex ) & sgame.RevealedMask) != 0;
		}

		public bool IsRevealedToOpposingTeam( SCard card )
		{
			return (card.revealed & ~sgame.TeamRevealMask( index ) & sgame.RevealedMask) != 0;
		}

		// .. mana ..
		public int GetMaxMana( ManaType manaType ) => manaGems[(int)manaType];
		public int GetMana( ManaType manaType ) => mana[(int)manaType] + (ManaTemporary != null ? ManaTemporary[(int)manaType] : 0);
		public bool EndTurnReady => EndTurnStage != EndTurnStage.Idle;

		/// <summary>The mana pool left to spend this turn.</summary>
		public int TotalMana => GetMana( ManaType.Clear );

		public bool IsBurnActionAvailable => burnsThisTurn < BurnsPerTurn && hand.Count > 0;
		public bool CanAddManaGem => true;
		public bool CanAddManaGemOfType( ManaType manaType ) => manaType >= 0 && manaType < ManaType.Count;

		/// <summary>
		/// Burns a card of the hand: it becomes a gem of its colour, which also adds one to the mana pool at once, and goes back
		/// into the library, burnt (it can be cast again when drawn, but not burnt again).
		/// </summary>
		public bool Burn( SCard card )
		{
			// A card burns only if a burn is left this turn, it has never been burnt, and it is in
			// this hand.
			if ( !IsBurnActionAvailable || card.BurnState != BurnState.Available || !hand.Contains( card ) )
			{
				return false;
			}
			var manaType = card.CardData.burn;
			if ( !CanAddManaGemOfType( manaType ) )
			{
				return false;
			}
			// The card leaves the hand before the Burn trigger, so abilities see it neither in the
			// hand nor yet in the library.
			hand.Remove( card );
			card.BurnState = BurnState.Burned;
			addGem( manaType );
			burnsThisTurn++;
			card.RevealAll( sgame );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, card, Trigger.Burn, this ) );
			// the burnt card is shuffled back into the library (as the tutorial's burnt card shuffle finds it there)
			if ( !card.IsEphemeral )
			{
				library.AddCardShuffled( sgame.rng, card );
			}
			// The card's IID is dropped from the game's entities; the burnt card lives on only as
			// the library's entry.
			sgame.RemoveEntity( card.Iid );
			return true;
		}

		void addGem( ManaType manaType )
		{
			// A coloured gem counts both in its colour and in Clear. A clear gem counts only in
			// Clear. Example: a red gem adds 1 to manaGems[red] and 1 to manaGems[Clear].
			if ( manaType != ManaType.Clear )
			{
				manaGems[(int)manaType]++;
				mana[(int)manaType]++;
			}
			manaGems[(int)ManaType.Clear]++;
			mana[(int)ManaType.Clear]++;
		}

		/// <summary>What the card costs of a colour this turn (its clear cost less its reductions).</summary>
		int castingCost( SCard card, int manaIndex )
		{
			int cost = card.CardData.GetCost( manaIndex );
			// Reductions lower only the clear cost and never below 0 (cost 3 with a reduction of 5
			// costs 0). Coloured costs are never reduced.
			return manaIndex == (int)ManaType.Clear ? Math.Max( 0, cost - card.GetCachedValue( CardEffect.EffectCache.ManaCastingCostClear ) ) : cost;
		}

		/// <summary>The player has the gems of each colour that the card asks for, and its clear cost in the pool.</summary>
		public bool CanPayCastingCost( SCard card )
		{
			for ( int i = 0; i < (int)ManaType.Count; i++ )
			{
				if ( castingCost( card, i ) > GetMana( (ManaType)i ) )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Spends the card's clear cost from the pool (temporary mana first): of it, each colour's cost from the unused mana
		/// of that colour, the rest from clear gems, then from the colours in turn (the mana bar shows those gems used).
		/// </summary>
		public void PayCastingCost( SCard card, ref SActivationContext context )
		{
			// Pays the card in two passes. Example: clear cost 5 with red cost 2, and a pool of 6
			// with red 3 and blue 1. clearGems is 6 - 3 - 1 = 2. Red pays 2 (red 3→1) and rest is
			// 5 - 2 = 3. The clear gems cover 2 of that, leaving 1, which then comes from red (red
			// 1→0). Last, the pool pays the full 5 (6→1). The loops take every index below Clear
			// as a colour, so Clear must come after the colours in ManaType.
			int clear = (int)ManaType.Clear;
			int rest = castingCost( card, clear );
			int remaining = 0;
			int clearGems = GetMana( ManaType.Clear );
			for ( int i = 0; i < clear; i++ )
			{
				clearGems -= GetMana( (ManaType)i );
				remaining += payFromPool( castingCost( card, i ), i );
				rest -= castingCost( card, i );
			}
			rest -= Math.Min( Math.Max( 0, rest ), Math.Max( 0, clearGems ) );
			for ( int i = 0; i < clear && rest > 0; i++ )
			{
				int amount = Math.Min( rest, GetMana( (ManaType)i ) );
				payFromPool( amount, i );
				rest -= amount;
			}
			// The coloured costs are part of the clear cost, so the pool pays the whole clear cost
			// once. Callers check CanPayCastingCost first; Verify reports any part left unpaid.
			remaining += payFromPool( castingCost( card, clear ) );
			XDebug.Verify( remaining == 0, "{0} could not pay for {1}", Desc, card );
		}

		/// <summary>Pays up to amount from the pool of a mana type (temporary mana first); returns what is left to pay.</summary>
		int payFromPool( int amount, int manaIndex = (int)ManaType.Clear )
		{
			// Example: amount 3 with 1 temporary and 1 in the pool takes both and returns 1 still
			// to pay.
			if ( ManaTemporary != null )
			{
				int fromTemporary = Math.Min( amount, ManaTemporary[manaIndex] );
				ManaTemporary[manaIndex] -= fromTemporary;
				amount -= fromTemporary;
			}
			int paid = Math.Min( amount, mana[manaIndex] );
			mana[manaIndex] -= paid;
			return amount - paid;
		}

		/// <summary>The costs of an ability that the player pays (mana, life, energy) for an entity's ability.</summary>
		public bool CanPayAbilityCost( ISEntity sentity, SCardAbility ability )
		{
			var cost = ability.Cost;
			if ( cost == null )
			{
				return true;
			}
			// Life must stay above the cost: with 3 health, a cost of 3 cannot be paid, so paying
			// never brings health to 0.
			if ( cost.costPlayerLife > 0 && CurHealth <= cost.costPlayerLife )
			{
				return false;
			}
			if ( cost.costDiscardCards > hand.Count )
			{
				return false;
			}
			if ( cost.costMana != null )
			{
				// Mana costs past the end of either array are not checked.
				for ( int i = 0; i < cost.costMana.Length && i < (int)ManaType.Count; i++ )
				{
					if ( cost.costMana[i] > GetMana( (ManaType)i ) )
					{
						return false;
					}
				}
			}
			return true;
		}

		public bool PayAbilityCost( SGame sgame, ISEntity sentity, SCardAbility ability, ref SActivationContext context )
		{
			if ( !CanPayAbilityCost( sentity, ability ) )
			{
				return false;
			}
			var cost = ability.Cost;
			if ( cost != null )
			{
				PrimaryPlayer.damage += Math.Max( 0, cost.costPlayerLife );
				if ( cost.costMana != null && (int)ManaType.Clear < cost.costMana.Length )
				{
					payFromPool( cost.costMana[(int)ManaType.Clear] );
				}
			}
			return true;
		}

		/// <summary>The start of the player's turn: mana back to the gems, one burn again.</summary>
		public void BeginTurn()
		{
			// Unspent mana and all temporary mana are lost; the pool starts again from the gems.
			Array.Copy( manaGems, mana, mana.Length );
			ManaTemporary = null;
			burnsThisTurn = 0;
			CreaturesCreatedThisTurnCount = 0;
			EndTurnStage = EndTurnStage.Idle;
			HasCreaturedKilledDuringOpponentsTurn = false;
		}

		// .. lanes ..
		/// <summary>The lanes the player may summon into (all of its side, or its half in a four player game).</summary>
		public void GetLaneIndexes( out int minLane, out int maxLane )
		{
			minLane = 0;
			maxLane = sgame.LanesPerSide - 1;
			if ( sgame.IsFourPlayer )
			{
				// In a four player game both ranges include LaneConstants.PlayerLane, which both
				// players of a team may summon into.
				if ( IsPrimaryPlayer )
				{
					maxLane = LaneConstants.PlayerLane;
				}
				else
				{
					minLane = LaneConstants.PlayerLane;
				}
			}
		}

		public bool CanSummonInLane( SCard card, int lane )
		{
			int minLane, maxLane;
			GetLaneIndexes( out minLane, out maxLane );
			if ( lane < minLane || lane > maxLane || card.CardData.type != CardType.Creature )
			{
				return false;
			}
			// The lane is free when the team has no creature in it, whichever player summoned it.
			return Team.GetCreatureFromLane( lane ) == null && CanPayCastingCost( card );
		}

		// .. player modifiers ..
		public SPlayerModifierSlot[] PlayerModifierSlots
		{
			get
			{
				if ( playerModifierSlots == null )
				{
					playerModifierSlots = new SPlayerModifierSlot[PlayerModifiersMax];
					for ( int i = 0; i < PlayerModifiersMax; i++ )
					{
						playerModifierSlots[i] = new SPlayerModifierSlot( sgame, index, i );
					}
				}
				return playerModifierSlots;
			}
		}

		public SPlayerModifierSlot GetPlayerModifierSlot( int slotIndex ) => PlayerModifierSlots[slotIndex];

		public SPlayerModifier GetPlayerModifier( int slotIndex ) => slotIndex >= 0 && slotIndex < PlayerModifiers.Length ? PlayerModifiers[slotIndex] : null;

		public void SetPlayerModifier( SGame sgame, SPlayerModifier playerModifier, int slotIndex )
		{
			if ( XDebug.Verify( slotIndex >= 0 && slotIndex < PlayerModifiers.Length, "Invalid player modifier slot {0}", slotIndex ) )
			{
				PlayerModifiers[slotIndex] = playerModifier;
				if ( playerModifier != null )
				{
					playerModifier.SlotIndex = slotIndex;
				}
			}
		}

		/// <summary>Takes the modifier out of its slot; the modifier stacked under it, if any, takes the slot.</summary>
		public void RemovePlayerModifier( SGame sgame, SPlayerModifier playerModifier )
		{
			// The stacked modifier moves into the same slot.
			int slot = Array.IndexOf( PlayerModifiers, playerModifier );
			if ( XDebug.Verify( slot >= 0, "{0} is not a modifier of {1}", playerModifier, Desc ) )
			{
				PlayerModifiers[slot] = playerModifier.SubEntity as SPlayerModifier;
			}
		}

		/// <summary>Moves the modifiers down into the free slots, keeping their order.</summary>
		public void ShiftPlayerModifiers()
		{
			int next = 0;
			// next is never above i, so slot i is cleared before the write to next; when next
			// equals i the same modifier is put back. Example: [null, A, null, B] becomes [A, B,
			// null, null].
			for ( int i = 0; i < PlayerModifiers.Length; i++ )
			{
				if ( PlayerModifiers[i] != null )
				{
					var modifier = PlayerModifiers[i];
					PlayerModifiers[i] = null;
					modifier.SlotIndex = next;
					PlayerModifiers[next++] = modifier;
				}
			}
		}

		/// <summary>
		/// -1 when every slot is taken.
		/// </summary>
		public int GetOpenPlayerModifierSlotIndex() => Array.FindIndex( PlayerModifiers, modifier => modifier == null );

		/// <summary>The slot a modifier card goes to: a free one, or the one of a modifier of the same card it stacks on.</summary>
		public int GetCastPlayerModifierSlotIndex( SCard card )
		{
			int stack = Array.FindIndex( PlayerModifiers, modifier => modifier != null && modifier.CardGuid == card.Guid && modifier.HasEffectFlag( CardEffectFlag.StackingArtifact ) );
			// -1 when nothing stacks and no slot is free.
			return stack >= 0 ? stack : GetOpenPlayerModifierSlotIndex();
		}

		/// <summary>The same for a card not yet in the game: its effect flags say whether it stacks.</summary>
		public int GetCastPlayerModifierSlotIndex( CardEffectFlagSet effectFlags, CardData card )
		{
			int stack = !effectFlags.HasFlags( CardEffectFlag.StackingArtifact ) ? -1 : Array.FindIndex( PlayerModifiers, modifier => modifier != null && modifier.CardGuid == card.guid );
			return stack >= 0 ? stack : GetOpenPlayerModifierSlotIndex();
		}

		/// <summary>Damages every artifact of the player; those that break leave play.</summary>
		public void DealDamageToArtifacts( SGame sgame, int amount )
		{
			// The loop walks a copy, so changes that leaving play makes to PlayerModifiers do not
			// disturb it.
			foreach ( var modifier in (SPlayerModifier[])PlayerModifiers.Clone() )
			{
				if ( modifier != null && modifier.ActionTargetType == ActionTarget.Type.PlayerModifier && modifier.DealDamage( amount ) )
				{
					modifier.ReturnFromPlay( new SActivationContext( sgame, modifier, Trigger.LeavePlay, modifier ) );
					graveyard.Add( sgame, modifier.scard );
				}
			}
		}

		// .. abilities ..
		public bool RemoveAbility( ref SActivationContext activationContext, CardAbilityData abilityData, IID sourceIid )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !abilities.RemoveAbility( null, abilityData, sourceIid, ref context ) )
			{
				return false;
			}
			// Runs only when the ability list changed.
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public bool AddAbility( ref SActivationContext activationContext, SCardAbility ability )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !abilities.AddAbility( null, ability, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public bool RemoveExpiredAbilities( ref SActivationContext activationContext, SCardAbility.Flags mask, ISEntity source )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( !abilities.RemoveExpiredAbilities( mask, source, ref context ) )
			{
				return false;
			}
			OnAddOrRemoveAbilities( ref context );
			return true;
		}

		public void UpdateConditionalAbilities( ref SActivationContext activationContext )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( abilities.UpdateConditionalAbilities( this, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void SuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( abilities.SuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void UnsuppressSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( abilities.UnsuppressSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		public void RemoveSourcedAbilities( ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids )
		{
			var context = new AddOrRemoveAbilityContext( ref activationContext, this );
			if ( abilities.RemoveSourcedAbilities( this, source, abilityGuids, ref context ) )
			{
				OnAddOrRemoveAbilities( ref context );
			}
		}

		// .. copies and saving ..
		/// <summary>
		/// A copy for another game state. With limited information (what povPlayer may know), cards of the hand and the
		/// library that the player has not seen are hidden.
		/// </summary>
		public SPlayer Clone( SGame clone, bool limitedInformation, int povPlayer )
		{
			// MemberwiseClone shares every reference field with the original, so each list, array
			// and entity below is replaced. Anything left shared would let the copy change the
			// original. Hand cards the pov player has not seen are hidden with limited
			// information.
			var copy = (SPlayer)MemberwiseClone();
			copy.sgame = clone;
			copy.playerModifierSlots = null;
			copy.library = library.Clone( clone, limitedInformation, povPlayer );
			copy.graveyard = graveyard.Clone( clone );
			copy.hand = new List<SCard>( hand.Count );
			foreach ( var card in hand )
			{
				copy.hand.Add( card.Clone( clone, limitedInformation && !card.IsRevealed( povPlayer ) ) );
			}
			copy.PlayerModifiers = new SPlayerModifier[PlayerModifiers.Length];
			for ( int i = 0; i < PlayerModifiers.Length; i++ )
			{
				copy.PlayerModifiers[i] = PlayerModifiers[i] != null ? (SPlayerModifier)PlayerModifiers[i].Clone( clone ) : null;
			}
			copy.abilities = abilities.Clone();
			copy.path = path != null ? path.Clone( clone ) : null;
			copy.power = power != null ? power.Clone( clone ) : null;
			copy.lanes = lanes.Clone( clone );
			copy.mana = (int[])mana.Clone();
			copy.manaGems = (int[])manaGems.Clone();
			copy.ManaTemporary = ManaTemporary != null ? (int[])ManaTemporary.Clone() : null;
			// A fresh store, so writes in the copy do not reach the original.
			copy.ValueStore = new SValueStore();
			foreach ( var pair in ValueStore )
			{
				copy.ValueStore[pair.Key] = pair.Value;
			}
			clone.AddEntityClone( iid, copy );
			clone.AddEntityClone( copy.library.Iid, copy.library );
			clone.AddEntityClone( copy.graveyard.Iid, copy.graveyard );
			return copy;
		}

		public bool OnAfterJsonDeserialize1Self( SGame sgame )
		{
			// The game is set before anything is restored; the first part that fails stops the
			// load.
			this.sgame = sgame;
			playerModifierSlots = null;
			sgame.RestoreEntity( iid, this );
			if ( !library.OnAfterJsonDeserialize1Self( sgame, index ) || !graveyard.OnAfterJsonDeserialize1Self( sgame, index ) )
			{
				return false;
			}
			sgame.RestoreEntity( library.Iid, library );
			sgame.RestoreEntity( graveyard.Iid, graveyard );
			foreach ( var card in hand )
			{
				// Hand cards get back the reveal mask of this player.
				if ( !XDebug.Verify( card != null ) || !card.OnAfterJsonDeserialize1Self( sgame, null, sgame.RevealMask( index ), 0 ) )
				{
					return false;
				}
			}
			foreach ( var modifier in PlayerModifiers )
			{
				if ( modifier != null && !modifier.OnAfterJsonDeserialize1Self( sgame, this ) )
				{
					return false;
				}
			}
			if ( path != null && !path.OnAfterJsonDeserialize1Self( sgame, this ) )
			{
				return false;
			}
			if ( power != null && !power.OnAfterJsonDeserialize1Self( sgame, this ) )
			{
				return false;
			}
			return lanes.OnAfterJsonDeserialize1Self( this );
		}

		public bool OnAfterJsonDeserialize2Post( SGame sgame )
		{
			foreach ( var modifier in PlayerModifiers )
			{
				if ( modifier != null && !modifier.OnAfterJsonDeserialize2Post( sgame, this ) )
				{
					return false;
				}
			}
			return lanes.OnAfterJsonDeserialize2Post( this );
		}

		public uint Checksum( uint crc, ChecksumFlags checksumFlags )
		{
			// The order of these values is part of the checksum. An empty modifier slot adds 0, so
			// moving a modifier to another slot changes the result.
			crc = CRC32.Add( index, crc );
			crc = library.Checksum( crc, checksumFlags );
			crc = CRC32.Add( hand.Count, crc );
			foreach ( var card in hand )
			{
				crc = card.Checksum( crc, checksumFlags );
			}
			crc = graveyard.Checksum( crc, checksumFlags );
			foreach ( var modifier in PlayerModifiers )
			{
				crc = modifier != null ? modifier.Checksum( crc, checksumFlags ) : CRC32.Add( 0, crc );
			}
			crc = abilities.Checksum( crc, checksumFlags );
			crc = CRC32.Add( health, crc );
			crc = CRC32.Add( damage, crc );
			for ( int i = 0; i < mana.Length; i++ )
			{
				crc = CRC32.Add( mana[i], crc );
				crc = CRC32.Add( manaGems[i], crc );
			}
			crc = CRC32.Add( burnsThisTurn, crc );
			crc = CRC32.Add( (int)EndTurnStage, crc );
			crc = CRC32.Add( EmptyDrawDamage, crc );
			return crc;
		}

		public uint Print( StringBuilder strb, uint crc, ChecksumFlags checksumFlags )
		{
			// Each line shows the running crc after its value, so two printouts show where their
			// states part.
			strb.AppendFormat( "index: {0} [{1:x}]\n", index, crc = CRC32.Add( index, crc ) );
			crc = library.Print( strb, crc, checksumFlags );
			strb.AppendFormat( "hand: {0} [{1:x}]\n", hand.Count, crc = CRC32.Add( hand.Count, crc ) );
			foreach ( var card in hand )
			{
				crc = card.Print( strb, crc, checksumFlags );
			}
			crc = graveyard.Print( strb, crc, checksumFlags );
			foreach ( var modifier in PlayerModifiers )
			{
				if ( modifier != null )
				{
					crc = modifier.Print( strb, crc, checksumFlags );
				}
				else
				{
					strb.AppendFormat( "modifier: none [{0:x}]\n", crc = CRC32.Add( 0, crc ) );
				}
			}
			crc = abilities.Print( strb, crc, checksumFlags );
			strb.AppendFormat( "health: {0} [{1:x}]\n", health, crc = CRC32.Add( health, crc ) );
			strb.AppendFormat( "damage: {0} [{1:x}]\n", damage, crc = CRC32.Add( damage, crc ) );
			for ( int i = 0; i < mana.Length; i++ )
			{
				strb.AppendFormat( "mana[{0}]: {1}/{2} [{3:x}]\n", (ManaType)i, mana[i], manaGems[i], crc = CRC32.Add( manaGems[i], CRC32.Add( mana[i], crc ) ) );
			}
			strb.AppendFormat( "burnsThisTurn: {0} [{1:x}]\n", burnsThisTurn, crc = CRC32.Add( burnsThisTurn, crc ) );
			return crc;
		}

		public override string ToString() => Desc;
	}
}

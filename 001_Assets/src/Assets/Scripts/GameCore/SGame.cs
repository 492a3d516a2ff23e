/*
 * Holds and manipulates the full state of one card-game match: the setup, the ordered player list,
 * two teams of lanes, the turn counter and current player, a seeded random generator, an
 * IID-sorted entity lookup, a stack of phase states and a FIFO trigger queue. Seat helpers map
 * player indices to teams, allies, opponents, lanes and relations for FreeForAll and
 * TwoHeadedGiant modes, and the GetTargets overloads walk players and then team lanes to list
 * candidate targets. Clone builds an independent copy, with the teams first, then the players,
 * phase states and optionally the stray lookup entities. Checksum and Print fold the same fields
 * into one CRC32 chain in the same order, so the two must change together. OnAfterJsonDeserialize
 * rebuilds the teams and runs a two-pass fixup over players and phase states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using BrisaTec.Util;
using static BrisaTec.Util.Json;
using static BrisaTec.Ccg.GameSimulator;

namespace BrisaTec.Ccg
{
    [Serializable]
    public partial class SGame: IJsonSerializeReceiver
	{
        /// <summary>
        /// The "static" definition of this game -- if two games have the same setup and inputs,
        /// they should always see the same outcome.
        /// </summary>
        [OmitFromChecksum]
        [SerializeToJson]
        GameSetup gameSetup;
		public GameSetup GameSetup => gameSetup;
		public GameMode GameMode => GameSetup.gameMode;
        public MatchType MatchType => GameSetup.MatchType;
        public DBID GameId => GameSetup.id;
        /// <summary>
        /// Order defines the player index used everywhere below; in TwoHeadedGiant, indices 0 and 1
        /// form team 0 and indices 2 and 3 form team 1, as GetTeamIndex computes with playerIndex /
        /// 2.
        /// </summary>
        public List<SPlayer> players = new List<SPlayer>();
        public int Turn => turn;
        public int CurrentPlayerIdx => curPlayerIdx;
        /// <summary>
        /// Divides the current player index by half the player count: with 4 players the divisor is
        /// 2, so player 3 is on team 1; with 2 players the divisor is 1, so player 1 is team 1.
        /// Needs at least two players, since a divisor of zero throws.
        /// </summary>
        public int CurrentTeam => curPlayerIdx / (players.Count / 2);
        /// <summary>
        /// In TwoHeadedGiant the 13 lanes per side are indexed 0..12: lanes 0-5 belong to the
        /// team's even-indexed player, lane 6 is the shared middle lane and lanes 7-12 belong to
        /// the odd-indexed player, as getPlayerIdx and CanControlLane split them.
        /// </summary>
        public int LanesPerSide => (GameMode == GameMode.TwoHeadedGiant ) ? 13 : 7;

		/// <summary>
		/// Excluded from Checksum, so two games can differ here and still verify as equal.
		/// </summary>
		[OmitFromChecksum]
		public string LastAction;
		public GamePhaseT GamePhase;
		/// <summary>
		/// Every random draw, such as the initiative rolls, advances this generator, so the order
		/// of draws must stay fixed for seeded games to replay identically.
		/// </summary>
		public Rng rng;
		[NonSerialized]
		public STeam[] teams;
		/// <summary>
		/// Folded into Checksum; NextTurn increments it by exactly one per call in both modes.
		/// </summary>
		public int turn;
		/// <summary>
		/// In TwoHeadedGiant this only ever holds an even index (the team's left player), because
		/// rollInitiative2HG folds odd winners down and NextTurn steps by 2; IsTeamsTurn and
		/// IsPlayersTurn depend on that.
		/// </summary>
		public int curPlayerIdx;
        /// <summary>
        /// Holds the most recently issued IID; GenerateIID advances it and RestoreEntity can raise
        /// it.
        /// </summary>
        public IID curIid;
        /// <summary>
        /// Set by the initiative roll and copied by Clone, but not part of Checksum.
        /// </summary>
        public int StartingTeam;
		public List<PhaseState> PhaseStates;  // this is a stack with element 0 being the top
        /// <summary>
        /// These runtime-only fields are not copied by Clone: the clone gets a fresh empty trigger
        /// queue and pending set from the field initializers, no CurrentGameAction, and only
        /// EffectInvocationId is carried over explicitly.
        /// </summary>
        [NonSerialized]
        public GameAction CurrentGameAction;
        [NonSerialized]
        public int EffectInvocationId;
        [NonSerialized]
        Queue<TriggerQueueNode> triggerQueue = new Queue<TriggerQueueNode>();
        [NonSerialized]
        HashSet<IID> pendingOnAddRemoveAbilities = new HashSet<IID>();
        /// <summary>
        /// Clone copies this only when asked for a non-simulation clone; CloneForValidation adds it
        /// back for its simulation copy.
        /// </summary>
        [SerializeToJson]
        ScenarioScript scenarioScript;

        /// <summary>
        /// Static IID layout, one block per pot: libraries take 1..4, graveyards 5..8, player
        /// modifiers 9..28 (5 slots per pot), lanes 29..54 (13 per pot) and players start at 55.
        /// The blocks stay disjoint only while library, graveyard and modifier pots stay below 4
        /// and lane pots below 2.
        /// </summary>
        private const uint staticIID_libraryBegin = 1;
        private const uint staticIID_librarySpace = 1;
        private const uint staticIID_graveyardBegin = 5;
        private const uint staticIID_graveyardSpace = 1;
        private const uint staticIID_playerModifierBegin = 9;
        private const uint staticIID_playerModifierSpace = 5;
        private const uint staticIID_lanesBegin = 29;
        private const uint staticIID_lanesSpace = 13;
        private const uint staticIID_playerBegin = 55;
        private const uint staticIID_playerSpace = 1;

        /// <summary>
        /// Returns the next IID to give to an SEntity.
        /// </summary>
        /// <returns></returns>
        public IID GenerateIID()
        {
            // The counter is advanced before it is returned, so the value handed out and the value
            // left in curIid are the same.
            curIid.Increment();
            return curIid;
        }

        /// <summary>
        /// The IID value when the revealed bits == (1 | 2 | 4 | 8 | ...) up to player count.
        /// </summary>
        public uint AllPlayersRevealedFlags => CalculateAllPlayersRevealedFlags(players.Count);

        /// <summary>
        /// Calculate the IID value when the revealed bits == (1 | 2 | 4 | 8 | ...) up to player count.
        /// </summary>
        /// <param name="playerCount">number of players in the game</param>
        public static uint CalculateAllPlayersRevealedFlags(int playerCount) => (uint)((1 << playerCount) - 1);

        /// <summary>
        /// The IID value when the revealed bits == (1 | 2 | 4 | 8 | ...) up to player count.
        /// </summary>
        public uint RevealedMask => (uint) ((1 << players.Count) - 1);
        public bool IsFourPlayer => GameSetup.IsFourPlayer;
        public bool IsGameStarted => GamePhase != GamePhaseT.Begin;
        public bool IsGameOver => GamePhase == GamePhaseT.GameOver;
        public bool IsGameOn => GamePhase != GamePhaseT.Begin && !IsGameOver;
        public bool IsNormalPlayGamePhase => GamePhase == GamePhaseT.Play || GamePhase == GamePhaseT.GameOver; // GameOver is a valid normal phase because that's when we show the final post-damage effect

        public bool IsValidPlayerIndex(int index) => index >= 0 && index < players.Count;
        public bool IsValidLaneIndex(int index) => index >= 0 && index < LanesPerSide;

        /// <summary>
        /// A dictionary of all SEntities in the game indexed by their IIDs for fast access.
        /// </summary>
        [OmitFromChecksum]
        SortedList<IID, SEntity> entityLookup;

        /// <summary>
        /// Enumerable collection of SEntities.  Use SGame.GetEntity to retrieve a specific one.
        /// </summary>
        public SortedList<IID, SEntity> Entities => entityLookup;
        public Queue<TriggerQueueNode> TriggerQueue => triggerQueue;
        public HashSet<IID> PendingOnAddRemoveAbilities => pendingOnAddRemoveAbilities;
        public ScenarioScript ScenarioScript => scenarioScript;
        /// <summary>
        /// The exact inverse of IsSimulation; both read the single Simulation bit.
        /// </summary>
        public bool IsPresentation => (flags & GameFlag.Simulation) == 0;
        /// <summary>
        /// This and the following boolean flag properties each set or clear one GameFlag bit and
        /// leave every other bit, including the packed ActingPlayer bits, untouched.
        /// </summary>
        public bool IsSimulation
        {
            get => 0 != (flags & GameFlag.Simulation);
            set
            {
                if (value)
                    flags |= GameFlag.Simulation;
                else
                    flags &= ~GameFlag.Simulation;
            }
        }
        public bool IsPreview
        {
            get => (flags & GameFlag.Preview) != 0;
            set
            {
                if (value)
                    flags |= GameFlag.Preview;
                else
                    flags &= ~GameFlag.Preview;
            }
        }
        public bool IsNonOmniscient
        {
            get => 0 != (flags & GameFlag.NonOmniscient);
            set
            {
                if (value)
                    flags |= GameFlag.NonOmniscient;
                else
                    flags &= ~GameFlag.NonOmniscient;
            }
        }
        public bool Retry
        {
            get => (flags & GameFlag.Retry) != 0;
            set
            {
                if(value)
                    flags |= GameFlag.Retry;
                else
                    flags &= ~GameFlag.Retry;
            }
        }
        public bool IsValidateAction 
        {
            get => (flags & GameFlag.IsValidateAction) != 0;
            set
            {
                if (value)
                    flags |= GameFlag.IsValidateAction;
                else
                    flags &= ~GameFlag.IsValidateAction;
            }
        }
        public bool IsPopulateOnReload
        {
            get => 0 != (flags & GameFlag.PopulateOnReload);
            set
            {
                if (value)
                    flags |= GameFlag.PopulateOnReload;
                else
                    flags &= ~GameFlag.PopulateOnReload;
            }
        }
        public bool AreAllPlayersAlive()
        {
            // FindIndex returns -1 only when no player fails IsPlayerAlive, so an empty player
            // list also counts as all alive.
            return -1 == players.FindIndex(x => !IsPlayerAlive(x.Index));
        }
        /// <summary>
        /// A lazy iterator: it reads IsWinner when enumerated, not when the property is fetched, so
        /// it reflects the state at enumeration time. Losers works the same way with IsLoser.
        /// </summary>
        public IEnumerable<SPlayer> Winners
        {
            get
            {
                foreach (var iter in players)
                {
                    if (iter.IsWinner)
                    {
                        yield return iter;
                    }
                }
            }
        }
		public IEnumerable<SPlayer> Losers
		{
			get
			{
				foreach (var iter in players)
				{
					if (iter.IsLoser)
					{
						yield return iter;
					}
				}
			}
		}

		/// <summary>
		/// Sets up an empty lookup and the two team slots but leaves setup, rng and flags at their
		/// defaults, so ActingPlayer reads as -1.
		/// </summary>
		SGame()
        {
            entityLookup = new SortedList<IID, SEntity>();
            teams = new STeam[2];
        }
		/// <summary>
		/// The low three bits store ActingPlayer + 1 and the higher bits are independent booleans;
		/// a zero value means no acting player and no flags set.
		/// </summary>
		[NonSerialized]
		GameFlag flags;
		/// <summary>
		/// Packed into the low three bits: the setter stores (value + 1) &amp; 7 and the getter
		/// subtracts 1. Setting 3 stores 4 and reads back 3; setting -1 stores 0 and reads -1; the
		/// range is -1..6, and setting 7 stores 8 &amp; 7 = 0, which reads back as -1.
		/// </summary>
		public int ActingPlayer
        {
			get => (int)(flags & GameFlag.ActingPlayer) - 1;
			set
			{
                flags &= ~GameFlag.ActingPlayer;
                flags |= (GameFlag)((1 + value) & (int)GameFlag.ActingPlayer);
			}
		}
        

		/// <summary>
		/// A seed of 0 asks for a clock-based seed, so the game is not reproducible; any other seed
		/// makes two games with the same setup and inputs draw the same numbers.
		/// </summary>
		public SGame( GameSetup gameSetup, bool simulation = false )
		{
			this.gameSetup = gameSetup;
			this.curIid = Globals.InitialIid;
			// create our random number generator	

			if ( gameSetup.rngSeed == 0 )
			{	// Create a seed based on time
				this.rng = new Rng( Rng.GetClockSeed() );
			}
			else
			{	// use specific seed passed to us...
				this.rng = new Rng();
				this.rng.SetSeed( gameSetup.rngSeed );
			}

            this.entityLookup = new SortedList<IID, SEntity>();
			this.teams = new STeam[2];

			flags = simulation ? GameFlag.Simulation : 0;
		}
        /// <summary>
        /// Used only by Clone, which fills in the entity lookup, rng and setup afterwards; the
        /// trigger queue and pending set still come from the field initializers.
        /// </summary>
        SGame(bool simulation)
        {
            teams = new STeam[2];
            flags = simulation ? GameFlag.Simulation : 0;
        }
        public void SetScenarioScript(ScenarioScript scenarioScript)
        {
            this.scenarioScript = scenarioScript;
        }

        /// <summary>
        /// Diagnostic that compares two lookups by key in both directions and logs a warning for
        /// each IID present in one game but not the other; it changes neither game.
        /// </summary>
        static void validateLookup(SGame original, SGame clone)
        {
            XDebug.Log("validateLookup: original:{0}  clone:{1}",
                original.entityLookup.Count,
                clone.entityLookup.Count);

            XDebug.Log("Last Action: {0}", original.LastAction);

            foreach (var pair in original.entityLookup)
            {
                if(!clone.entityLookup.ContainsKey(pair.Key))
                {
                    XDebug.LogWarning("Entity: {0} missing in clone.", pair.Value.ISEntity.Desc);
                }
            }
            foreach(var pair in clone.entityLookup)
            {
                if(!original.entityLookup.ContainsKey(pair.Key))
                {
                    XDebug.LogWarning("Entity: {0} missing in original.", pair.Value.ISEntity.Desc);
                }
            }
        }

		/// <summary>
		/// Standard clone:
		/// Create a new SGame (with clones of all the SEntities)
		/// </summary>
		/// <returns>The new SGame with independent SEntities</returns>
		public SGame Clone(bool simulation, bool limitedInformation = false, int povPlayer = -1, bool cloneLookupEntities = false)
		{
            // The clone is a simulation if either the caller asks for one or this game already is
            // one; the constructor sets only that bit, and the other flags are merged in near the
            // end.
            var clone = new SGame(simulation || IsSimulation);

			// The clone shares this game's setup object; CloneGameSetup exists to give a game its
			// own copy.
			clone.gameSetup = this.gameSetup;

			// Clone our state...
			clone.GamePhase = GamePhase;
            clone.rng = new Rng(this.rng);
            clone.entityLookup = new SortedList<IID, SEntity>(this.entityLookup.Count);

			for (int i = 0; i < teams.Length; i++)
			{
				// Each team and player clone receives the new game as its owner. Teams are cloned
				// before players, and any entities they register land in clone.entityLookup.
				clone.teams[i] = this.teams[i].Clone(clone);
			}

			clone.players = new List<SPlayer>(players.Count);
			foreach (var player in this.players)
			{
				var p = player.Clone(clone, limitedInformation, povPlayer);
				if (p == null)
				{
					// A single player that cannot be cloned with the requested information limits
					// aborts the whole clone; the partially built game is discarded and the caller
					// gets null.
					return null;
				}

				clone.players.Add(p);
			}

			clone.turn = turn;
            clone.curPlayerIdx = curPlayerIdx;
            clone.StartingTeam = StartingTeam;
            clone.curIid = curIid;
            clone.EffectInvocationId = EffectInvocationId;
            // An empty or null stack leaves the clone's PhaseStates null. Null entries are
            // reported through Verify and skipped, so the clone's stack can be shorter than the
            // source's.
            if (PhaseStates != null && PhaseStates.Count > 0)
            {
                clone.PhaseStates = new List<PhaseState>();
                foreach (var ps in PhaseStates)
                {
                    if (XDebug.Verify(ps != null))
                    {
                        clone.PhaseStates.Add(ps.Clone(clone));
                    }
                }
            }
            // This tests the simulation argument, not the combined simulation state, so a
            // presentation game cloned with simulation false still copies its script.
            if(!simulation && scenarioScript != null)
            {
                clone.scenarioScript = scenarioScript.Clone();
            }

            // The clone's flags hold only the Simulation bit at this point, so OR-ing in every
            // other source bit reproduces Preview, Retry and the other booleans plus the exact
            // ActingPlayer value.
            clone.flags |= (flags & ~GameFlag.Simulation);

            if (cloneLookupEntities)
            {
                // This runs last because it checks which IIDs the clone already holds after the
                // teams, players and phase states have been cloned, and it copies only the rest.
                cloneEntityLookup(clone);
            }

			return clone;
		}
        public SGame CloneForValidation()
        {
            // Clone(true) skips the scenario script because simulation is true, so it is copied
            // here separately.
            var ret = Clone(true);
            if (scenarioScript != null)
            {
                ret.scenarioScript = (ScenarioScript)this.scenarioScript.Clone();
            }
            return ret;
        }
        /// <summary>
        /// No longer calling Clone for every sentity in the EntityLookup directly.
        /// The previous approach was cloning duplicated some creatures because the code was not designed around the same sentity belonging to two locations at the same time.
        /// The new approach tries to clone non-contained sentities, like creatures that are not on the board.
        /// </summary>
        /// <param name="clone">the destination gameState</param>
        void cloneEntityLookup(SGame clone)
        {
            // The first pass collects the IIDs of cards held inside entities the clone lacks;
            // those cards are skipped in the second pass so they are cloned only through their
            // holder.
            var subentities = new HashSet<IID>();
            foreach(var entity in this.entityLookup.Values)
            {
                SEntity _entity;
                var cloneHadIt = clone.entityLookup.TryGetValue(entity.ISEntity.Iid, out _entity);
                if (!cloneHadIt)
                {
                    buildSubEntities(subentities, entity.ISEntity, 0);
                }
            }
            foreach(var entity in this.entityLookup.Values)
            {
                SEntity _entity;
                // Membership in the clone is checked again for each entity because earlier Clone
                // calls in this same loop can already have registered entities in the clone.
                var cloneHadIt = clone.entityLookup.TryGetValue(entity.ISEntity.Iid, out _entity);
                if (!cloneHadIt && !subentities.Contains(entity.ISEntity.Iid))
                {
                    switch(entity)
                    {
                        case SCard scard:
                            scard.Clone(clone);
                            break;
                        case SCreature screature:
                            screature.Clone(clone);
                            break;
                        case SLaneEnchantment slaneEnchantment:
                            slaneEnchantment.Clone(clone);
                            break;
                        case SPlayerModifier splayerModifier:
                            splayerModifier.Clone(clone);
                            break;
                        default:
                            XDebug.LogWarning($"Unhandled sentity: {entity}");
                            break;
                    }
                }
            }
        }
        void buildSubEntities(HashSet<IID> subentities, ISEntity sentity, int recursionCount)
        {
            // Caps the modifier-to-sub-entity chain at 1000 levels, so a chain that loops back on
            // itself stops with a warning instead of overflowing the stack.
            if(recursionCount > 1000)
            {
                XDebug.LogWarning("Recursion max exceeded.");
                return;
            }
            switch(sentity)
            {
                case SCard _:// scards clone their entire subtree when cloned, we don't need to build this deeper
                    break;
                // A creature, lane enchantment or player modifier without a card matches no case
                // and reaches the default branch, which only logs.
                case SCreature screature when screature.HasCard:
                    subentities.Add(screature.SCard.Iid);
                    break;
                case SLaneEnchantment slaneEnchantment when slaneEnchantment.HasCard:
                    subentities.Add(slaneEnchantment.SCard.Iid);
                    break;
                case SPlayerModifier splayerModifier when splayerModifier.HasCard:
                    subentities.Add(splayerModifier.SCard.Iid);
                    var ss = splayerModifier.SubEntity;
                    if(ss != null)
                    {
                        // build sub-sub entities
                        buildSubEntities(subentities, ss, recursionCount + 1);
                    }
                    break;
                default:
                    XDebug.LogWarning($"Unhandled sentity: {sentity}");
                    break;
            }
        }

        /// <summary>
        /// required after cloning game from a replay because the game setup might have been overwritten by the clone's setup
        /// </summary>
        public void CloneGameSetup()
        {
            // Replaces the setup reference that Clone shares with the source game by this game's
            // own copy, so later changes to the setup no longer reach the other game.
            this.gameSetup = gameSetup.Clone();
        }

        public enum StaticIIDType { Lane, PlayerModifier, Library, Graveyard, Player }
        /// <summary>
        /// Library, graveyard and player IIDs ignore index and take one value per pot. Example: a
        /// lane with pot 1 and index 3 gives 29 + 13 + 3 = 45; a player modifier with pot 2 and
        /// index 4 gives 9 + 10 + 4 = 23.
        /// </summary>
        public IID CreateStaticIID(StaticIIDType type, int pot, int index = 0)
        {
            switch (type)
            {
                case StaticIIDType.Lane:
                    return new IID(staticIID_lanesBegin + ((uint)pot * staticIID_lanesSpace) + (uint)index);
                case StaticIIDType.PlayerModifier:
                    return new IID(staticIID_playerModifierBegin + ((uint)pot * staticIID_playerModifierSpace) + (uint)index);
                case StaticIIDType.Library:
                    return new IID(staticIID_libraryBegin + ((uint)pot * staticIID_librarySpace));
                case StaticIIDType.Graveyard:
                    return new IID(staticIID_graveyardBegin + ((uint)pot * staticIID_graveyardSpace));
                case StaticIIDType.Player:
                    return new IID(staticIID_playerBegin + ((uint)pot * staticIID_playerSpace));
                default:
                    XDebug.LogError("Unknown static IID type");
                    return IID.Invalid;
            }
        }

        public void AddEntityClone(IID iid, SEntity entity)
        {
			// Rejects an invalid IID, a null entity and the shared NullSEntity placeholder through
			// Verify; an IID already in the lookup makes SortedList.Add throw. AddEntity below
			// performs the same check and insert.
			if ( XDebug.Verify( iid.IsValid && entity != null && (ISEntity)entity != NullSEntity.Instance ) )
			{
				entityLookup.Add( iid, entity );
			}
        }
        public void AddEntity(IID iid, SEntity entity)
        {
			if ( XDebug.Verify( iid.IsValid && entity != null && (ISEntity)entity != NullSEntity.Instance ) )
			{
				entityLookup.Add( iid, entity );
			}
        }

        /// <summary>
        /// Restore an entity that was previously removed (eg. used by undo)
        /// </summary>
        /// <param name="iid">Iid of the entity to restore</param>
        /// <param name="entity">The entity to restore</param>
        public void RestoreEntity( IID iid, SEntity entity )
        {
            // After re-adding, the counter is raised to the restored IID if that IID is higher, so
            // the counter is not left below an IID that is back in the lookup.
            AddEntity(iid, entity);
            if (iid.value > curIid.value)
            {
                curIid = iid;
            }
        }

        public void RemoveEntity(IID iid)
        {
			// Actually let us fail here.  If we cannot find the entity, we are seriously screwed up.
			
			var removed = entityLookup.Remove( iid );
			// Remove returns false for an unknown IID; that case is only reported through Verify
			// and does not throw.
			XDebug.Verify( removed, "Failed to remove entity: {0}", iid );
        }

        public T GetEntity<T>(IID iid) where T : SEntity
        {
            // ReSharper disable once MergeConditionalExpression
            return GetEntity(iid) is T e ? e : null;
        }

		/// <summary>
		/// Returns true if we consider an anonymous enemy to be a singular entity
		/// </summary>
		/// <returns></returns>
		public bool SinglularEnemy
		{
			get
			{
				// FreeForAll treats the enemy as one entity; TwoHeadedGiant and any other mode
				// answer false.
				switch ( GameMode )
				{
					case GameMode.FreeForAll:
					{
						return true;
					}
					case GameMode.TwoHeadedGiant:
					{
						return false;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Retrieves the opposite player index, based on game settings as well as the player index passed in.
		/// </summary>
		/// <param name="player">Player index of player to reference</param>
		/// <returns>
		/// Index of the player to the opposite side of the table from player passed in, or -1 if invalid.  
		/// </returns>
		public static int GetOppositePlayerIndex(GameSetup gameSetup, int player)
		{
			// FreeForAll picks the next seat: with 2 players, 0 maps to 1 and 1 maps to 0.
			// TwoHeadedGiant skips two seats to the same-side player of the other team: 0 maps to
			// 2, 1 to 3, 2 to 0 and 3 to 1. Any other mode returns -1.
			switch ( gameSetup.gameMode )
			{
				case GameMode.FreeForAll:
				{
					return (player + 1) % gameSetup.players.Count;
				}
				case GameMode.TwoHeadedGiant:
				{
					return ( player + 2) % gameSetup.players.Count;
				}
			}

			return -1;
		}
        public int GetOppositePlayerIndex(int player)
        {
            return GetOppositePlayerIndex(this.gameSetup, player);
        }
        public SPlayer GetOppositePlayer(int player)
        {
            var oppositePlayer = GetOppositePlayerIndex(player);
            if (oppositePlayer < 0)
                return null;

            return GetPlayer(oppositePlayer);
        }

        /// <summary>
        /// Gets the index of the player allied with the one passed in.  
        /// </summary>
        /// <param name="player">Index of player to use as a base</param>
        /// <returns>Index of the allied player, or -1 if there are none</returns>
		public static int GetAlliedPlayerIndex(GameSetup gameSetup, int player)
		{
			switch ( gameSetup.gameMode )
			{
				case GameMode.TwoHeadedGiant:
				{
					// Flips the low bit within the pair: 0 maps to 1, 1 to 0, 2 to 3 and 3 to 2.
					// Every other mode, FreeForAll included, logs an error and returns -1.
					return player / 2 * 2 + ( 1 - (player % 2));
				}
			}

			XDebug.LogError( "No allied player for this game mode." );
			return -1;
		}
        public int GetAlliedPlayerIndex(int player)
        {
            return GetAlliedPlayerIndex(gameSetup, player);
        }
        public SPlayer GetAlliedPlayer(int player)
        {
            int alliedPlayer = GetAlliedPlayerIndex(player);
            if (alliedPlayer < 0)
                return null;

            return GetPlayer(alliedPlayer);
        }

        /// <summary>
        /// Retrieve the relative relationship between player 1 and player 2
        /// </summary>
        /// <param name="player1">First player to reference</param>
        /// <param name="player2">Second player</param>
        /// <returns>
        /// Owner - player index is same
        /// Ally - allies the players are allied
        /// Opponent - they are opponents
        /// OpponentAlly - the players are allied but both opponents of player index passed in
        /// </returns>
		public Relation GetRelation(int player1, int player2)
		{
			// Negative indices, such as the -1 returned for unresolved entities, map to Invalid
			// before the mode is checked.
			if (player1 < 0 || player2 < 0)
			{
				return Relation.Invalid;
			}

			switch ( GameMode )
			{
				case GameMode.FreeForAll:
				{
					if (player1 == player2)
					{
						return Relation.Owner;
					}
					else
					{
						return Relation.Opponent;
					}
				}
				case GameMode.TwoHeadedGiant:
				{
					// since all shared lanes have a valid sequential player index, we don't need special helper stuff here anymore...

                    if (player1 / 2 == player2 / 2) // if player1 and player2 are on the same team (2HG)
                    {
                        if (player1 == player2)
						{
							return Relation.Owner;
						}
						else
						{
							return Relation.Ally;
						}
					}
					else if ( ( player1 % 2 ) != ( player2 % 2 ) ) 
					{
						return Relation.OpponentAlly;
					}
					else
					{
						return Relation.Opponent;
					}
				}
				// Any mode other than the two handled ones treats every pair as Owner.
				default:
				{
					return Relation.Owner;
				}
			}
		}
        /// <summary>
        /// Convert for type, team, and lane to playerIdx.
        /// </summary>
        /// <param name="type"></param>
        /// <param name="team"></param>
        /// <param name="lane"></param>
        /// <returns></returns>
        internal int getPlayerIdx(ActionTarget.Type type, int team, int lane)
		{
			if (!XDebug.Verify(type == ActionTarget.Type.Creature || type == ActionTarget.Type.LaneEnchantment || type == ActionTarget.Type.Lane))
			{
				return -1; // must be one of these!!!
			}
			// Only creature, lane-enchantment and lane targets have a lane-based owner; other
			// types return -1 after a failed verify.
			switch (GameMode)
			{
                case GameMode.TwoHeadedGiant:
                    if (lane < 6)
                    {  // on the left length shared lanes, use the left musician
                        return team * 2;
                    }
                    else if (lane > 6)
                    {  // on the right length shared lanes, use the right musician
                        return team * 2 + 1;
                    }
                    // the middle lane - select by actingPlayer or (if that's not set) by turn
                    var actingPlayer = this.ActingPlayer;
                    return (actingPlayer >= 0)
                        ? ((actingPlayer / 2 == team) ? actingPlayer : team * 2 + (actingPlayer % 2))
                        : team * 2 + (turn / 2 % 2);
                default: // FreeForAll just uses team.
                    return team;
			}
		}

		public Relation GetRelation(ISEntity entity1, ISEntity entity2)
		{
			if ( entity1 == null || entity2 == null || entity1.ActionTargetType == ActionTarget.Type.Invalid || entity2.ActionTargetType == ActionTarget.Type.Invalid)
			{
				return Relation.Invalid;
			}

			// Each entity is resolved to its controlling player index, which for lane entities can
			// depend on ActingPlayer and turn through getPlayerIdx.
			int playerIndex1 = entity1.GetPlayerIdx(this);
			int playerIndex2 = entity2.GetPlayerIdx(this);

			return GetRelation( playerIndex1, playerIndex2 );
		}

		public Relation GetRelation(int player1, ISEntity entity2)
		{
			if ( !XDebug.Verify( entity2 != null ) || entity2.ActionTargetType == ActionTarget.Type.Invalid)
			{
				return Relation.Invalid;
			}

			int playerIndex2 = entity2.GetPlayerIdx(this);

			return GetRelation( player1, playerIndex2 );
		}
	
        public STeam GetTeam(int team)
        {
            // No range check is made; the index must be 0 or 1, or the array access throws.
            return teams[team];
        }
        public STeam GetOpposingTeamFromPlayerIndex(int playerIdx)
        {
            // The player index must have an opposite player in the current mode, since the result
            // of GetOppositePlayer is dereferenced directly.
            return GetTeam(GetOppositePlayer(playerIdx).TeamIndex);
        }
        public void AddPlayer(SPlayer pl)
        {
            players.Add(pl);
        }


        public SPlayer GetPlayer(int idx)
        {
            if(!XDebug.Verify(this.players != null))
            {
                return null;
            }
            if(!XDebug.Verify(idx >= 0 && idx < this.players.Count, "Invalid player index:{0}", idx))
            {
                return null;
            }
            return this.players[idx];
        }
        public int GetPlayer(DBID accountId)
        {
            var playerIndex = -1;
            if(XDebug.Verify(this.players != null))
            {
                // The index is looked up in the setup's player list, so setup order and the
                // players list are treated as the same order; an unknown account gives -1 after a
                // failed verify.
                playerIndex = this.GameSetup.players.FindIndex(ii => ii.id == accountId);
                XDebug.Verify(playerIndex >= 0);
            }
            return playerIndex;
        }

        public int GetTeamIndex(int playerIndex)
        {
            // In TwoHeadedGiant each pair of seats forms a team (player 3 is on team 1); in other
            // modes each player is its own team.
            switch(GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    return playerIndex / 2;
                default:
                    return playerIndex;
            }
        }
        public bool IsSharedLane(int laneIndex)
        {
            switch (GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    return (laneIndex == 6);
                default:
                    return false;
            }
        }
        public bool CanControl(int player, int lanePlayer, int laneTeam, int laneIndex)
        {
            // Control is granted for your own lane, or for the shared middle lane of your own
            // team. Example in TwoHeadedGiant: player 1 controls lane 6 of player 0 on team 0, but
            // not lane 5.
            if (player == lanePlayer)
                return true;
            if (!IsSharedLane(laneIndex))
                return false;
            return GetTeamIndex(player) == laneTeam;
        }

        public bool CanControlLane(int player, int team, int lane)
        {
            switch (GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    if (player / 2 != team) // if not on the same team.
                    {
                        return false;
                    }
                    else if (lane < 6)
                    {
                        return (player == team * 2);
                    }
                    else
                    {
                        return (lane <= 6 || player == team * 2 + 1);
                    }
                default:
                    return team == player;
            }
        }

        /// <summary>
        /// Returns true if the source lane and target lane are valid for dealing and receiving a persistent owner ability.
        /// For example, in TwoHeadedGiant, the middle lane is a special case that can always deal or receive the ability.
        /// </summary>
        /// <param name="sourceLane"></param>
        /// <param name="targetLane"></param>
        /// <returns></returns>
        public bool CanApplyPersistentOwnerAbility(int sourceLane, int targetLane)
        {
            switch(GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    // The middle lane pairs with either side. Example: source lane 3 with target 9
                    // fails, while source 3 with target 6 passes.
                    if(sourceLane == 6 || targetLane == 6)
                    {
                        return true;
                    }
                    return (sourceLane < 6) == (targetLane < 6); // if both are on the left, or both are on the right.  (This is a requirement of the 2HG "speak with one voice" core rule.)
                default:
                    return true;
            }
        }

        public int GetPrimaryPlayerIndex(int playerIndex)
        {
            switch(GameMode)
            {
                case GameMode.FreeForAll:
                    return playerIndex;
                case GameMode.TwoHeadedGiant:
                    // The primary player is the even seat of the team: 3 maps to 2 and 1 maps to
                    // 0. Unknown modes log an error and return -1.
                    var teamIndex = playerIndex / 2;
                    return teamIndex * 2;
                default:
                    XDebug.LogError("Invalid game mode");
                    return -1;
            }
        }
        SPlayer getPrimaryPlayer(int playerIndex)
        {
            switch (GameMode)
            {
                case GameMode.FreeForAll:
                    return GetPlayer(playerIndex);
                case GameMode.TwoHeadedGiant:
                    var teamIndex = playerIndex / 2;
                    return GetPlayer(teamIndex * 2);
                default:
                    XDebug.LogError("Invalid game mode");
                    return null;
            }
        }

        public bool IsPlayerAlive(int playerIndex)
        {
            // Indexes the list directly, so an out-of-range index throws rather than answering
            // false.
            return players[playerIndex].IsAlive;
        }

        public bool IsTeamsTurn(int idx)
        {
            switch (GameMode)
            {
                case GameMode.FreeForAll:
                    return curPlayerIdx == idx;
                case GameMode.TwoHeadedGiant:
                    // Here idx is a team index; the check relies on curPlayerIdx always holding
                    // the team's even seat in TwoHeadedGiant. Unknown modes fall through to a
                    // failed verification.
                    return curPlayerIdx == idx * 2;
            }
            return XDebug.Verify(false);
        }
        public bool IsPlayersTurn(int idx)
        {
            switch (GameMode)
            {
                case GameMode.FreeForAll:
                    return curPlayerIdx == idx;
                case GameMode.TwoHeadedGiant:
                    // Both teammates count as on turn when the current index is their team's even
                    // seat: player 3 is on turn when curPlayerIdx is 2.
                    return curPlayerIdx == idx / 2 * 2;
            }
            return XDebug.Verify(false);
        }
        public int GetNextTurn(int playerIndex)
        {
            switch (GameMode)
            {
                case GameMode.TwoHeadedGiant:
                case GameMode.FreeForAll:
                    // Turns alternate between the two sides, so a player who is on turn now plays
                    // again two turns later, and anyone else plays next turn. Example: at Turn 4
                    // the player on turn gets 6 and the other side gets 5.
                    return IsPlayersTurn(playerIndex) ? Turn + 2 : Turn + 1;
                default:
                    return Turn;
            }
        }
        void rollInitiativeFFA()
        {
            // Each player adds a GenerateInt(1, 20) result to their InitiativeBonus, drawing from
            // the rng in player order. Only a strictly higher total takes the lead, so ties keep
            // the lower index and player 0 wins a tie with everyone.
            curPlayerIdx = 0;
            var max = rng.GenerateInt(1, 20) + players[0].InitiativeBonus;
            for (var i = 1; i < players.Count; i++)
            {
                var result = rng.GenerateInt(1, 20) + players[i].InitiativeBonus;
                if (result > max)
                {
                    curPlayerIdx = i;
                    max = result;
                }
            }
            StartingTeam = GetTeamIndex(curPlayerIdx);
        }
        /// <summary>
        /// Rolls across all four seats as in FreeForAll, then folds an odd winner onto its team's
        /// even seat, which is the seat the turn logic tracks. Example: winner 3 becomes 2, and
        /// StartingTeam is 1.
        /// </summary>
        void rollInitiative2HG()
        {
            rollInitiativeFFA();
            if (curPlayerIdx == 1)
            {
                curPlayerIdx = 0;
            }
            else if (curPlayerIdx == 3)
            {
                curPlayerIdx = 2;
            }
            StartingTeam = GetTeamIndex(curPlayerIdx);
        }

        public void RollInitiative()
        {
            // Modes other than the two handled here roll nothing, leaving curPlayerIdx and
            // StartingTeam unchanged.
            switch (GameMode)
            {
                case GameMode.FreeForAll:
                    rollInitiativeFFA();
                    break;
                case GameMode.TwoHeadedGiant:
                    rollInitiative2HG();
                    break;
            }
        }
        public void NextTurn()
        {
            turn++;
            // In TwoHeadedGiant the index steps by 2 modulo 4 (0, 2, 0, ...), moving between the
            // teams' even seats; FreeForAll steps by 1 modulo the player count.
            curPlayerIdx += (GameMode == GameMode.TwoHeadedGiant) ? 2 : 1;
            curPlayerIdx %= players.Count;
        }

        /// <summary>
        /// Given a card and a trigger, finds all possible targets that can be targeted by that card on that trigger.
        /// </summary>
        /// <param name="splayer"></param>
        /// <param name="sactor"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public IEnumerable<ISEntity> GetTargets(SPlayer splayer, ISEntity sactor, SCardAbility ability, int abilityIndex, IDictionary<string, object> valueStore = null)
        {            
            // This is an iterator, so ActingPlayer is set only when enumeration starts, not when
            // the method is called; the assignment persists on the game afterwards.
            ActingPlayer = splayer.Index;
            // Only abilities triggered by Activate or TriggeredActivation produce targets; any
            // other ability yields nothing at all.
            if (!ability.IsTriggered(new TriggerSet(Trigger.Activate, Trigger.TriggeredActivation)))
            {
                yield break;
            }
            if (ability.Data.targetFlags == TargetFlagPreset.None)
            {
                // An ability without target flags yields exactly one NullSEntity, so callers see
                // one target-free activation instead of an empty list.
                yield return NullSEntity.Instance;
                yield break;
            }
            if (ability.Data.targetFlags.TargetsEffectController)
            {
                yield return splayer;
                yield break;
            }
            if (ability.Data.targetFlags.TargetsOpposingPlayer)
            {
                yield return GetPlayer(GetOppositePlayerIndex(splayer.Index));
                yield break;
            }
            if (ability.Data.targetFlags.TargetsActivator)
            {
                // An activator of an unsuitable type yields nothing, and the player and lane scans
                // below are skipped in either case.
                if (ability.Data.targetFlags.IsValidActivatorTarget(sactor.ActionTargetType))
                {
                    yield return sactor;
                } //Done. Only one thing to target. So Early exits.
            }
            else //Go through this loop every time except for activator targeting
            {
                var triggers = ability.Data.triggerFlags;
                var targetFlags = ability.Data.targetFlags;
                // foreach players...
                foreach (var sPlayer in players)
                {
                    // Evaluate the additional queries
                    var relation = GetRelation(splayer.Index, sPlayer.Index);
                    // Validate the relationship of the player
                    if (!targetFlags.CanTargetRelation(relation))
                    {
                        continue;
                    }
                    foreach (var sentity in GetTargets(sPlayer, targetFlags, sentity => ability.IsTriggeredOnTarget(new SActivationContext(this, sactor, triggers, sentity, relation, valueStore))))
                    {
                        yield return sentity;
                    }
                }

                //foreach lane...
                if (targetFlags.HasAnyFlags(TargetFlag.Creature, TargetFlag.LaneEnchantment, TargetFlag.Lane) && !targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlagPreset.CardsInHand | TargetFlagPreset.CardsInLibrary | new TargetFlagSet(TargetFlag.Card, TargetFlag.InLibrary, TargetFlag.InGraveyard, TargetFlag.Library, TargetFlag.Graveyard)))
                {
                    foreach (var team in teams)
                    {
                        foreach (var sentity in GetTargets(this, splayer.Index, team, targetFlags, (sentity, relation) => ability.IsTriggeredOnTarget(new SActivationContext(this, sactor, triggers, sentity, new ACTargets(sentity), relation, sactor.Lane, sentity.Lane, sactor.Lane, sentity.Lane, valueStore))))
                        {
                            yield return sentity;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Given a card and a trigger, finds all possible targets that can be targeted by that card on that trigger.
        /// </summary>
        /// <param name="scard"></param>
        /// <param name="trigger"></param>
        /// <returns></returns>
        public IEnumerable<ISEntity> GetTargets(SCard scard, Trigger trigger)
        {
            var aggregateTargetFlags = TargetFlagPreset.None;
            var ownerTargetFlags = TargetFlagPreset.None;
            var allyTargetFlags = TargetFlagPreset.None;
            var opponentTargetFlags = TargetFlagPreset.None;
            var opponentAllyTargetFlags = TargetFlagPreset.None;
            // Only living abilities with the given trigger contribute. Each one's flags go into
            // the aggregate and into the union for every relation it can target, so a player is
            // later scanned with just the flags of abilities able to reach them.
            foreach (var ability in scard.GetAbilities())
            {
                if(!(ability.IsAlive && ability.Data.triggerFlags.HasTrigger(trigger)))
                    continue;

                aggregateTargetFlags |= ability.Data.targetFlags;
                if (ability.Data.targetFlags.CanTargetRelation(Relation.Owner))
                    ownerTargetFlags |= ability.Data.targetFlags;
                if (ability.Data.targetFlags.CanTargetRelation(Relation.Ally))
                    allyTargetFlags |= ability.Data.targetFlags;
                if (ability.Data.targetFlags.CanTargetRelation(Relation.Opponent))
                    opponentTargetFlags |= ability.Data.targetFlags;
                if (ability.Data.targetFlags.CanTargetRelation(Relation.OpponentAlly))
                    opponentAllyTargetFlags |= ability.Data.targetFlags;
            }
            if (aggregateTargetFlags == TargetFlagPreset.None)
            {
                // No contributing ability yields a single NullSEntity, so the caller still gets
                // one entry.
                yield return NullSEntity.Instance;
                yield break;
            }
            var ownerPlayer = players[scard.owner];

            // These shortcuts apply only when the aggregate equals exactly the controller set or
            // the opposing set; any extra flag falls through to the full scan.
            if (aggregateTargetFlags.TargetsEffectController && aggregateTargetFlags == new TargetFlagSet(TargetFlag.EffectController, TargetFlag.Owner, TargetFlag.Player))
            {
                yield return ownerPlayer;
                yield break;
            }
            if (aggregateTargetFlags.TargetsOpposingPlayer && aggregateTargetFlags == new TargetFlagSet(TargetFlag.OpposingPlayer, TargetFlag.Opponent, TargetFlag.Player))
            {
                yield return players[GetOppositePlayerIndex(scard.owner)];
                yield break;
            }

            //foreach players...
            foreach (var sPlayer in players)
            {
                // Evaluate the additional queries
                TargetFlagSet targetFlags;
                // The relation here runs from the scanned player to the card's owner, and selects
                // which per-relation flag union applies.
                switch (GetRelation(sPlayer.Index, ownerPlayer.Index))
                {
                    case Relation.Owner: targetFlags = ownerTargetFlags; break;
                    case Relation.Ally: targetFlags = allyTargetFlags; break;
                    case Relation.Opponent: targetFlags = opponentTargetFlags; break;
                    case Relation.OpponentAlly: targetFlags = opponentAllyTargetFlags; break;
                    default: targetFlags = TargetFlagPreset.None; break;
                }
                // Validate the relationship of the player
                if(targetFlags == TargetFlagPreset.None)
                {
                    continue;
                }
                foreach (var sentity in GetTargets(sPlayer, targetFlags, sentity => scard.CanTarget(this, sentity)))
                {
                    yield return sentity;
                }
            }

            //foreach lane...
            foreach(var team in teams)
            {
                // The lane scan uses the aggregate flags; the static helper filters each lane
                // entity by its relation to the owner.
                foreach (var sentity in GetTargets(this, scard.owner, team, aggregateTargetFlags, (sentity, relation) => scard.CanTarget(this, sentity)))
                {
                    yield return sentity;
                }
            }
        }
        static IEnumerable<ISEntity> GetTargets(SPlayer splayer, TargetFlagSet targetFlags, Func<ISEntity, bool> canTarget)
        {
            // Card targeting in the graveyard or library is enabled either by the preset groups or
            // by a card-type flag combined with the matching location flag.
            var canTargetCardInGraveyard = targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard) || (targetFlags.CanTargetCardType && targetFlags.HasFlags(TargetFlag.InGraveyard));
            var canTargetCardInLibrary = targetFlags.HasAnyFlags(TargetFlagPreset.CardsInLibrary) || (targetFlags.CanTargetCardType && targetFlags.HasFlags(TargetFlag.InLibrary));

            if(canTargetCardInGraveyard)
            {
                foreach(var sentity in splayer.Graveyard.Cards)
                {
                    if (canTarget(sentity))
                    {
                        yield return sentity;
                    }
                }
            }
            if(canTargetCardInLibrary)
            {
                foreach (var sentity in splayer.library)
                {
                    // Library entries are wrapped in a new SLibCardEntity on each enumeration, so
                    // two enumerations never yield the same wrapper object for one card.
                    var wrappedCard = new SLibCardEntity(splayer.Index, sentity.iid, sentity.Data);
                    if (canTarget(wrappedCard))
                    {
                        yield return wrappedCard;
                    }
                }
            }
            // Hand cards are offered only when neither graveyard nor library cards are targetable,
            // so a location-specific ability never also sees the hand.
            if (!canTargetCardInGraveyard && !canTargetCardInLibrary)
            {
                for (var ii = 0; ii < splayer.hand.Count; ii++) // changed to index rather than foreach to make the non-alloc enumerator work
                {
                    if (canTarget(splayer.hand[ii]))
                    {
                        yield return splayer.hand[ii];
                    }
                }
            }
			if (targetFlags.CanTargetType(ActionTarget.Type.Player))
            {
                if (canTarget(splayer))
                {
                    yield return splayer;
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.PlayerModifier))
            {
                // Player modifiers and brands share one collection and are told apart by
                // ActionTargetType; null entries are skipped.
                foreach (var sentity in splayer.PlayerModifiers)
                {
					if(sentity != null && sentity.ActionTargetType == ActionTarget.Type.PlayerModifier)
						if (canTarget(sentity))
						{
							yield return sentity;
						}
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.Brand))
            {
                foreach (var sentity in splayer.PlayerModifiers)
                {
					if (sentity != null && sentity.ActionTargetType == ActionTarget.Type.Brand)
						if (canTarget(sentity))
						{
							yield return sentity;
						}
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.PlayerModifierSlot))
            {
                foreach (var sentity in splayer.PlayerModifierSlots)
                {
					if (canTarget(sentity))
					{
						yield return sentity;
					}
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.Path))
            {
				if (splayer.Path != null)
				{
					if (canTarget(splayer.Path))
					{
						yield return splayer.Path;
					}
				}
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.Power))
            {
                if (splayer.Power != null)
				{
					if (canTarget(splayer.Power))
					{
						yield return splayer.Power;
					}
				}
            }
            // The graveyard and library containers themselves are offered only when the cards
            // inside them are not, so one ability never targets both a container and its contents.
            if (!canTargetCardInGraveyard && targetFlags.CanTargetType(ActionTarget.Type.Graveyard))
            {
                if (canTarget(splayer.Graveyard))
                {
                    yield return splayer.Graveyard;
                }
            }
            if (!canTargetCardInLibrary && targetFlags.CanTargetType(ActionTarget.Type.Library))
            {
                if (canTarget(splayer.Library))
                {
                    yield return splayer.Library;
                }
            }
        }
        /// <summary>
        /// Walks one team's lanes in index order, creatures first, then enchantments, then the
        /// lanes themselves. Each entity's relation to the acting player must pass the flags before
        /// canTarget sees it.
        /// </summary>
        static IEnumerable<ISEntity> GetTargets(SGame sgame, int actingPlayer, STeam team, TargetFlagSet targetFlags, Func<ISEntity, Relation, bool> canTarget)
        {
            if (targetFlags.CanTargetType(ActionTarget.Type.Creature))
            {
                for (var ii = 0; ii < team.lanes.Count; ii++) // changed to index rather than foreach to make the non-alloc enumerator work
                {
                    var creature = team.lanes[ii].creature;
                    if (creature == null)
                        continue;
                    var creatureRelation = sgame.GetRelation(actingPlayer, creature);
                    if (!targetFlags.CanTargetRelation(creatureRelation))
                        continue;

                    if (canTarget(creature, creatureRelation))
                    {
                        yield return creature;
                    }
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.LaneEnchantment))
            {
                for (var ii = 0; ii < team.lanes.Count; ii++) // changed to index rather than foreach to make the non-alloc enumerator work
                {
                    var sentity = team.lanes[ii].enchantment;
                    if (sentity == null)
                        continue;

                    var relation = sgame.GetRelation(actingPlayer, sentity);
                    if (!targetFlags.CanTargetRelation(relation))
                        continue;

                    if (canTarget(team.lanes[ii].enchantment, relation))
                    {
                        yield return team.lanes[ii].enchantment;
                    }
                }
            }
            if (targetFlags.CanTargetType(ActionTarget.Type.Lane))
            {
                for (var ii = 0; ii < team.lanes.Count; ii++) // changed to index rather than foreach to make the non-alloc enumerator work
                {
                    // Unlike creatures and enchantments, every lane is considered; the lane entity
                    // itself is never skipped as empty.
                    var sentity = team.GetLaneEntity(ii);
                    var relation = sgame.GetRelation(actingPlayer, sentity);
                    if (!targetFlags.CanTargetRelation(relation))
                        continue;

                    if (canTarget(sentity, relation))
                    {
                        yield return sentity;
                    }
                }
            }
        }

		public static ActionTarget GetAttackTarget(SPlayer defendingPlayer, int lane)
		{
			SCreature defendingCreature = defendingPlayer.Team.GetCreatureFromLane(lane);
			// A lane holding a valid creature is attacked through the creature; an empty lane
			// sends the attack to the defending player, tagged with that lane.
			if (SCreature.IsValid(defendingCreature))
			{
				return ActionTarget.BuildCreature(defendingCreature);
			}
			else
			{
                return ActionTarget.BuildPlayer(defendingPlayer, lane);
            }
        }

		public bool Verify(SGame other, string thisGameLabel, string otherGameLabel)
        {
            // Both checksums start from seed 0. On a mismatch both games are printed, and because
            // Print writes the running CRC after every field, the first differing line shows where
            // the states diverge.
            if(this.Checksum(0) == other.Checksum(0))
            {
                return true;
            }
            this.DebugLog(thisGameLabel);
            other.DebugLog(otherGameLabel);
            return false;
        }
		public bool IsTriggerQueueEmpty => this.TriggerQueue.Count == 0;
        public void Schedule(TriggerQueueNode.Type type, SActivationContext context)
        {
            var node = new TriggerQueueNode(type, context);
            TriggerQueue.Enqueue(node);
        }
        public string ExecuteOrScheduleTriggeredActivation(SActivationContext context, SCardAbility ability)
        {
            // An immediate ability runs now, and if it reports no error and says it was consumed,
            // it is removed at once. The returned string is the error, and null means success.
            if (ability.IsExecuteImmediate)
            {
                var error = ability.Activate(context, out var consumed);
                if (error == null && consumed)
                {
                    error = RemoveAbility(ref context, ability.Data, ability.Source);
                }
                return error;
            }

            // Deferred abilities join the back of the FIFO queue; null is returned because no
            // error can be known until the node runs.
            var node = new TriggerQueueNodeActivateAbility(context, ability);
            TriggerQueue.Enqueue(node);
            return null;
        }
        public void ScheduleUpdateAbilityId(TriggerQueueNode.Type type, ISEntity source, HashSet<GUID> abilityGuids)
        {
            // Builds a fresh activation context from the source and carries its IID with the
            // ability GUIDs to update.
            var node = new TriggerQueueNodeUpdateAbilities(type, new SActivationContext(this, source), source.Iid, abilityGuids);
            TriggerQueue.Enqueue(node);
        }
        public void ScheduleDamageArtifacts(ISEntity sactor, ISEntity starget, int damage)
        {
            // Captures the actor, the target and the damage amount in a node with no triggers, to
            // be handled when the queue reaches it.
            var node = new TriggerQueueNodeDamageArtifacts(new SActivationContext(this, sactor, TriggerSet.None, starget), damage);
            TriggerQueue.Enqueue(node);
        }

		public uint Checksum( uint cur, ChecksumFlags checksumFlags = 0 )
		{
            // The CRC chain is order-sensitive: phase, teams, players, turn, current player, IID
            // counter (unless IgnoreIid is set) and then phase states. Setup, LastAction, the
            // entity lookup, rng, StartingTeam and flags are not folded in. Print must follow the
            // same order.
            var seed = cur;

            seed = CRC32.Add((uint)GamePhase, seed);
			for (int i = 0; i < teams.Length; ++i)
			{
				seed = teams[i].Checksum(seed, checksumFlags);
			}
            for (int i = 0; i < players.Count; ++i)
            {
                seed = players[i].Checksum(seed, checksumFlags);
            }

            seed = CRC32.Add((uint)turn, seed);
            seed = CRC32.Add((uint)curPlayerIdx, seed);
            if ((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
            {
                seed = CRC32.Add((uint)curIid, seed);
            }
            if (PhaseStates != null)
            {
                foreach (var ps in PhaseStates)
                {
                    if (XDebug.Verify( ps != null ))
                    {
                        seed = ps.Checksum(seed, checksumFlags);
                    }
                }
            }

            return seed;
		}

		public void DebugLog( string label, ChecksumFlags checksumFlags = 0 )
		{
			// Writes a separator and label, then the Print output, as a single log entry.
			var builder = new StringBuilder();

			builder.AppendFormat( "==============================================================\n{0}:\n", label );
            Print(builder, 0, checksumFlags);
			XDebug.Log( builder.ToString() );
		}

        public uint Print(StringBuilder strb, uint cur, ChecksumFlags checksumFlags = 0)
        {
            var seed = cur;

            // Each field is appended together with the CRC value after folding it in, so
            // reordering or adding a field here must be mirrored in Checksum.
            strb.AppendFormat("GamePhase: {0} [{1:x}]\n", GamePhase, seed = CRC32.Add((uint)GamePhase, seed));
            for (int i = 0; i < teams.Length; ++i)
            {
                strb.AppendFormat("Team: {0}\n", i);
                seed = teams[i].Print(strb, seed, checksumFlags);
                strb.Append("\n");
            }
            for (int i = 0; i < players.Count; ++i)
            {
                strb.AppendFormat("Player: {0}\n", i);
                seed = players[i].Print(strb, seed, checksumFlags);
                strb.Append("\n");
            }
            strb.AppendFormat("turn: {0} [{1:x}]\n", turn, seed = CRC32.Add((uint)turn, seed));
            strb.AppendFormat("curPlayerIdx: {0} [{1:x}]\n", curPlayerIdx, seed = CRC32.Add((uint)curPlayerIdx, seed));
            if ((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
            {
                strb.AppendFormat("CurIid: {0} [{1:x}]\n", curIid, seed = CRC32.Add((uint)curIid, seed));
            }
            strb.AppendFormat("PhaseStates:");
            if (PhaseStates == null || PhaseStates.Count == 0)
            {
                strb.AppendFormat(" null\n");
            }
            else
            {
                foreach (var ps in PhaseStates)
                {
                    if (XDebug.Verify( ps != null ))
                    {
                        strb.Append("  ");
                        seed = ps.Print(strb, seed, checksumFlags);
                    }
                }
            }
            // The flags are printed but not hashed, matching Checksum.
            strb.AppendFormat("Game Flags: {0}", flags);
            // Cross-checks that the printed chain ended on the same value as Checksum, catching
            // any drift between the two methods.
            XDebug.Verify(seed == Checksum(cur, checksumFlags), "Checksum mismatch in Print");

            return seed;
        }

        public bool SaveState(GameHistory history)
        {
            // Nothing is saved unless the recorder is live; otherwise the setup's save callback
            // decides, and a missing callback counts as not saved.
            if (!GameRecorder.IsLive)
                return false;

            return gameSetup.SaveFunc != null && gameSetup.SaveFunc(this, history);
        }


        public bool IsDecisionPending
        {
            get
            {
                // These phases wait on a player decision; every other phase answers false.
                switch (GamePhase)
                {
                    case GamePhaseT.Divination:
                    case GamePhaseT.DivinationAndDraw:
                    case GamePhaseT.DrawCardAndShuffle:
                    case GamePhaseT.ActivateTargetedAbility:
                    case GamePhaseT.Pillage:
                    case GamePhaseT.PlayCardOutOfTurn:
                        return true;
                    default:
                        return false;
                }
            }
        }

        public void PushPhaseState(PhaseState state)
        {
            if (!XDebug.Verify(state != null))
                return;

            XList.GetAndCreateIfNull<PhaseState>(ref PhaseStates);

            // With an empty stack the new state becomes the top. If the game is not in Play, a
            // post-effect state recording the current phase goes beneath it so that phase resumes
            // after a pop; then GamePhase follows the new state.
            if (PhaseStates.Count == 0)
            {
                PhaseStates.Add(state);
                if (GamePhase != GamePhaseT.Play)
                {
                    // the new state is on top of whatever phase the game is currently in, so push another state to represent that phase
                    PhaseStates.Add(new PhaseState(GenerateIID(), GamePhase, postEffectPhase: true));
                }
                GamePhase = state.GamePhase;
            }
            else
            {
                // we sort the phase states with all the decision stuff on top and only one gameplay one on the bottom
                if (!(PhaseStates[PhaseStates.Count - 1] is BasePhaseState)) // if our bottom phase state is not a base state
                {
                    PhaseStates.Insert(PhaseStates.Count - 1, state);
                }
                else
                {
                    PhaseStates.Add(state);
                }
                // must be above regular play, because all the other stuff is above and we can't remove anything but top, but the bottom one is probably not top because it's below.
                GamePhase = PhaseStates[0].GamePhase;
            }
        }
        public void PushEndTurnPhaseState()
        {
            XList.GetAndCreateIfNull<PhaseState>( ref this.PhaseStates );
            // An EndTurn state is appended at the bottom unless the bottom is already a base state
            // in EndTurn, so repeated calls add only one. GamePhase is not changed here.
            if (PhaseStates.Count == 0 || !(PhaseStates[PhaseStates.Count - 1] is BasePhaseState basePhase) || basePhase.GamePhase != GamePhaseT.EndTurn)
            {
                PhaseStates.Add(new PhaseState(GenerateIID(), GamePhaseT.EndTurn, postEffectPhase: true));
            }
        }

        /// <summary>
        /// Returns the top phase state of the current stack or null if there is none.
        /// </summary>
        public PhaseState CurrentPhaseState
        {
            get
            {
                if (PhaseStates == null || PhaseStates.Count == 0)
                    return null;

                return PhaseStates[0];
            }
        }

        public void PopPhaseState()
        {
            if (!XDebug.Verify(PhaseStates != null && PhaseStates.Count > 0))
                return;

            // The popped phase is kept to choose the fallback: an empty stack stays in EndTurn or
            // GameOver if that was the last state, and otherwise returns to Play.
            var prevPhase = PhaseStates[0].GamePhase;
            PhaseStates.RemoveAt(0);
            if (PhaseStates.Count > 0)
            {
                GamePhase = PhaseStates[0].GamePhase;
            }
            else
            {
                GamePhase = prevPhase == GamePhaseT.EndTurn || prevPhase == GamePhaseT.GameOver ? prevPhase : GamePhaseT.Play;
            }
            presentEndPhaseState();
        }
        public void presentEndPhaseState()
        {
            // Only presentation games, not simulations, schedule a refresh of the game
            // controller's action indicators on all channels.
            if (IsPresentation)
            {
                using (var presentation = Presentation.Build(this, "PresentEndPhaseState"))
                {
                    if (presentation.IsActive)
                    {
                        presentation.Sequence(Globals.GameIid, PresentationChannel.All, 0, 0, () => { SceneSingleton<GameController>.Instance.UpdateActionIndicators(); });
                    }
                }
            }
        }

        public bool CanPerformAnyAction(int playerIndex)
        {
            if (!IsGameStarted)
                return false;

            if (!IsValidPlayerIndex(playerIndex))
                return false;

            // we cannot perform normal actions if we have a phase state (because a decision is pending)
            var phaseState = CurrentPhaseState;
            // A pending phase state overrides the turn and alive checks, so a player can answer a
            // decision outside their own turn.
            if (phaseState != null)
            {
                return phaseState.CanAct(this, playerIndex);
            }

            if (!IsPlayersTurn(playerIndex) || !IsPlayerAlive(playerIndex))
                return false;

            // Normal actions are also allowed in EndTurn and GameOver, which
            // CanPerformNormalTurnActions rejects for EndTurn.
            if(GamePhase != GamePhaseT.Play && GamePhase != GamePhaseT.GameOver && GamePhase != GamePhaseT.EndTurn)
                return false;

            return true;
        }
        /// <summary>
        /// Used to check the validity of any action. but shouldn't be applied to action PlayerModifierPersistent or PlayerPower
        /// </summary>
        /// <returns></returns>
        public bool CanPerformNormalTurnActions(int playerIndex)
        {
            if (!IsGameStarted)
                return false;

            if (!IsValidPlayerIndex(playerIndex))
                return false;

            // we cannot perform normal actions if we have a phase state (because a decision is pending)
            if (CurrentPhaseState != null)
                return false;

            if (!IsPlayersTurn(playerIndex) || !IsPlayerAlive(playerIndex))
                return false;

            if (GamePhase != GamePhaseT.Play && GamePhase != GamePhaseT.GameOver)
                return false;

            return true;
        }
        /// <summary>
        /// Given an index of the player in a game, returns a bitmask representing that player.
        /// To make the following code easier to read.
        /// </summary>

        public uint RevealMask(int playerIndex)
        {
            // One bit per player: player 2 gives 4.
            return (uint)(1 << playerIndex);
        }

        /// <summary>
        /// Given a teams index, returns a bitmask representing either of the players in that team (in a 2hg game), or that player (in a ffa game).
        /// To make the following code easier to read.
        /// </summary>
        /// <param name="playerIndex"></param>
        /// <returns></returns>
        public uint TeamRevealMask(int playerIndex)
        {
            switch (GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    // Multiplication binds before the shift, so this is 3 << ((playerIndex / 2) *
                    // 2): players 0 and 1 give 3 (bits 0 and 1), and players 2 and 3 give 12 (bits
                    // 2 and 3).
                    return (uint)(3 << (playerIndex / 2) * 2);
                default:
                    return (uint)(1 << playerIndex);
            }
        }

        public int GetDefaultPlayerIndexFromTeamAndLaneIndex(int teamIndex, int laneIndex)
        {
            switch (GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    // Lanes 0-6, the middle lane included, default to the team's even seat, and
                    // lanes 7-12 to its odd seat. Example: team 1, lane 6 gives 2.
                    return teamIndex * 2 + ((laneIndex <= 6) ? 0 : 1);
                default:
                    return teamIndex;
            }
        }
        public IID GenerateAbilityIid(SCardAbility.Flags flags, IID sourceIid)
        {
            // Only abilities with the AbilityIid flag consume a fresh IID, which advances curIid
            // and so the checksum; all others reuse their source's IID.
            return (flags & SCardAbility.Flags.AbilityIid) == 0 ? sourceIid : GenerateIID();
        }

        private static int fieldCount = typeof(SGame).GetFieldCount() - 2; // ignore const, static

		/// <summary>
		/// Nothing needs preparing before serialization.
		/// </summary>
		public void OnBeforeJsonSerialize( OptionFlags flags )
		{
		}

		public void OnAfterJsonDeserialize( OptionFlags flags )
		{
            if(!XDebug.Verify(gameSetup != null))
            {
                return;
            }
            // Teams are not serialized, so both are rebuilt empty before each runs its own fixup.
            teams = new STeam[2];

            for(var ii = 0; ii < teams.Length; ii++)
            {
                this.teams[ii] = new STeam(this, ii);
            }
            for(var ii = 0; ii < teams.Length; ii++)
            {
                // The first failing step returns at once, leaving the rest unrestored and the
                // version unstamped.
                if(!teams[ii].OnAfterJsonDeserialize(this, ii))
                {
                    return;
                }
            }
            // All first-pass self fixups, for players and then phase states, finish before any
            // second-pass fixup runs, and players precede phase states in each pass.
            foreach (var player in players)
            {
                if(!XDebug.Verify(player != null) || !player.OnAfterJsonDeserialize1Self(this))
                {
                    return;
                }
            }
            if(PhaseStates != null)
            {
                foreach (var ps in PhaseStates)
                {
                    if (XDebug.Verify(ps != null) && !ps.OnAfterJsonDeserialize1Self(this))
                    {
                        return;
                    }
                }
            }


			foreach (var player in players)
			{
				if (!XDebug.Verify( player != null ) || !player.OnAfterJsonDeserialize2Post(this))
				{
					return;
				}
			}
            if (PhaseStates != null)
            {
                foreach (var ps in PhaseStates)
                {
					if (XDebug.Verify( ps != null ))
					{
						// The second-pass result of a phase state is not checked, so a failure
						// there does not stop the restore.
						ps.OnAfterJsonDeserialize2Post(this);
					}
                }
            }
            // Reached only after every step succeeded; it stamps the setup with the current
            // version.
            gameSetup.Version = XVersion.Current;
        }

		public GameRecorder Recorder => GameRecorder.Instance;

		public bool ValidateHistory( GameHistory history )
		{
			// An empty or missing history is valid only for a game still at turn 0.
			if ( history == null || history.Count == 0 )
			{
				return XDebug.Verify( this.turn == 0 );
			}

            for (int ii = 0; ii < history.Count; ++ii)
			{
				if ( !XDebug.Verify( history[ii] != null) )
				{
					return false;
				}
			}

			// The game's current checksum must equal the post checksum of the last history entry;
			// earlier entries are checked only for null.
			if ( !XDebug.Verify(Checksum(0) == history[history.Count - 1].PostChecksum))
			{
				return false;
			}

			return true;
		}

        [Flags]
        enum GameFlag
        {
            /// <summary>
            /// The low three bits hold ActingPlayer + 1 (0..7); each other member is a single bit,
            /// so the booleans can be combined freely with any acting-player value.
            /// </summary>
            ActingPlayer = 1 | 2 | 4,
            Preview = 8,
            NonOmniscient = 16,
            Retry = 32,
            IsValidateAction = 64,
            PopulateOnReload = 128,
            Simulation = 256
        }
    }
}

/*
 * Runs one match in the combat scene. Start follows one of three setup paths: a new game built
 * from its setup, a replay or spectate rebuilt from recorded history, or a resumed live game. Each
 * path maps setup player slots onto scene Player and Team components relative to the front player,
 * then holds the synched game state and a preview clone that UI and rule queries read.
 * SetNextGameState replaces both after every action. Update drives resolution checks, slow motion,
 * the turn timer, input and the performer, while network handlers registered in Start and removed
 * in OnDestroy pause and resume the turn timer around disconnects.
 */
using BrisaTec.Util;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Per-scene singleton reached through Instance by static helpers such as GetPlayer, GetTeam,
    /// AddEntity, SwitchViewpoint and TrackCard. Those helpers check IsInstantiated first and
    /// return null, -1 or do nothing without an instance, so they can be reached during scene load
    /// and teardown without a null instance.
    /// </summary>
    public class GameController : SceneSingleton<GameController>, ILinkedChildren
    {
        #region FrontEnd Insepctor Variables
        /// <summary>
        /// initGameBoard puts the board texture on this object's MeshRenderer and enables the
        /// renderer only after the texture is assigned.
        /// </summary>
        public GameObject battleMat;
        /// <summary>
        /// Carries instruction text from DisplayInstruction; all of its messages are cancelled at
        /// the end of each turn and when hints are disabled.
        /// </summary>
        public Marquee marquee;
        /// <summary>
        /// A separate marquee for DisplayError, so showing an error cancels only earlier errors and
        /// leaves instructions on the main marquee untouched.
        /// </summary>
        public Marquee ErrorMessage;
        public Transform screenCanvas;
        public Transform MidBoardTarget;
        /// <summary>
        /// The static ZoomTarget property returns this one for two-player games and zoomTarget2v2
        /// for four-player games; positionTargets moves both whenever the resolution changes.
        /// </summary>
        public ZoomTarget zoomTarget1v1;
        public ZoomTarget zoomTarget2v2;
        public CardTarget summonTarget;
        public CardWheel CardWheel;
        public EscapeMenu EscapeMenu;
        public Canvas FrontPortraitCanvas;
        public Canvas BackPortraitCanvas;

        public float SummonLocalDz;

        /// <summary>
        /// Fallback drag surface: when the drag ray in DragScreenPosToWorldPos misses every
        /// drag-guide collider, the dragged card is placed over the plane through this transform
        /// along its up axis.
        /// </summary>
        public Transform BattleMat;
        public Transform CreatureSpringAnchorParent;
        public Transform CreaturePersistentFxParent;

        public Intro IntroController;
        public StorySequencePlayer StoryController;
        /// <summary>
        /// Notified when game results arrive, when the game ends through OnEndGame, and on every
        /// play-again change.
        /// </summary>
        public WinLoseController WinLoseController;
        public Hints Hints;
        /// <summary>
        /// Populated from History in the replay, spectate and resume paths; AddVisualHistory then
        /// adds one tile per performed action.
        /// </summary>
        public VisualHistory VisualHistory;
        /// <summary>
        /// May be left unassigned; the static TrackCard forwards to it only when it is present.
        /// </summary>
        public CardTracker CardTracker;

        public RectTransform LoadInPanelParent;

        public CastingChoicePanel CastingChoicePanel;

        public XPanel MatchIdPanel;
        public Text MatchIdText;

        /// <summary>
        /// Hidden at Start unless this is a replay, and shown once the replay is running, so it
        /// does not flash in live or spectated games.
        /// </summary>
        public ReplayUi ReplayUi;

        /// <summary>
        /// Only the notification matching the player count is kept; initSocialNotification destroys
        /// the other one at Start.
        /// </summary>
        public GameObject SocialNotification1v1;
        public GameObject SocialNotification2v2;

        /// <summary>
        /// DisplayStartGameMarquee and DisplayBeginTurnMarquee write the same string into this and
        /// OpponentsTurnChangeText, then fire a trigger on TurnChangeAnimator chosen by whether the
        /// front player is the current one.
        /// </summary>
        public TextMeshProUGUI YourTurnChangeText;
        public TextMeshProUGUI OpponentsTurnChangeText;
        public Animator TurnChangeAnimator;

        /// <summary>
        /// Clock and BatteryIndicator must both be assigned for initBatteryIndicator to set the
        /// indicator's visibility from showBatteryIndicator.
        /// </summary>
        public GameObject Clock;
        public GameObject BatteryIndicator;

        /// <summary>
        /// DeclineActionPanelTarget picks between these two by IsFourPlayer.
        /// </summary>
        public RectTransform DeclineActionPanelTarget1v1;
        public RectTransform DeclineActionPanelTarget2v2;
        #endregion

        #region Inspector accessors
        /// <summary>
        /// Filled by connectPlayerAndTeamObjects: teams[i] is the Team for setup team i, and the
        /// front player's team is mapped to the first Team component found.
        /// </summary>
        private List<Team> teams = new List<Team>();
        /// <summary>
        /// Ordered by setup index: players[i] is the scene Player component chosen to display
        /// GameSetup.players[i], not the i-th component in the hierarchy.
        /// </summary>
        private List<Player> players = new List<Player>();

        /// <summary>
        /// RemoveEntity drops an entry here when its entity unregisters, so no IID stays pending
        /// after its entity is gone.
        /// </summary>
        public HashSet<IID> PendingDestruction = new HashSet<IID>();
        #endregion

        /// <summary>
        /// Persistent FX keyed by name; AddKeyedPersistentFx keeps the first FX for a key and
        /// ignores later requests until the key is removed.
        /// </summary>
        private Dictionary<string, FxRoot> FxLookup = new Dictionary<string, FxRoot>();

        /// <summary>
        /// An action that arrives before startGame has run, stored with the checksums reported for
        /// it so it can be performed later exactly as if it had just arrived.
        /// </summary>
        public class BufferedAction
        {
            public readonly Player Player;
            public readonly GameAction GameAction;
            public readonly uint PreChecksum;
            public readonly uint PostChecksum;

            public BufferedAction(Player player, GameAction gameAction, uint preChecksum, uint postChecksum)
            {
                Player = player;
                GameAction = gameAction;
                PreChecksum = preChecksum;
                PostChecksum = postChecksum;
            }
        }
        /// <summary>
        /// Set to null in startGame after its contents are performed, so any later
        /// AddBeforeGameAction call fails its check and the action is not buffered.
        /// </summary>
        private List<BufferedAction> BeforeGameStartActions = new List<BufferedAction> ();

        public event EventHandler OnBeginTurnEvent;
        public event EventHandler<BurnEventArgs> OnBurnedEvent;

        /// <summary>
        /// Setting this to true also tells the WinLoseController that results are in; Start resets
        /// the backing field directly, so that reset raises no notification.
        /// </summary>
        public bool ReceivedGameResults
        {
            get
            {
                return receivedGameResults;
            }
            set
            {
                receivedGameResults = value;
                if (receivedGameResults && WinLoseController != null)
                {
                    WinLoseController.OnGameResultsReceived();
                }
            }
        }

        /// <summary>
        /// Each assignment pushes the new value through ClientController.UpdateTimeScale;
        /// updateSloMo sets it every frame while slow motion ramps in.
        /// </summary>
        public float TimeScale
        {
            get => timeScale;
            set
            {
                timeScale = value;
                ClientController.UpdateTimeScale();
            }
        }

        /// <summary>
        /// SetNextGameState fills this with the state from before the latest action;
        /// AddVisualHistory builds its tile against it.
        /// </summary>
        [NonSerialized]
        public SGame previousSgame;    //Only valid kept for a frame at the beginning of the action handling process
        [NonSerialized]
        public SGame synchedSgame;     //Used to play back a history. Does not include mid-turn states.
        /// <summary>
        /// Rebuilt as a clone of synchedSgame after every state change, with visibility copied and
        /// IsPreview and IsNonOmniscient set; SGame, IsGameValid and the rule queries read this
        /// state.
        /// </summary>
        [NonSerialized]
        public SGame previewSgame;     //Used for UI
        /// <summary>
        /// Action log used to time turns, to jump through replays and to feed VisualHistory; each
        /// Start path either creates it, clones it from a recording or takes it over from scene
        /// parameters.
        /// </summary>
        [NonSerialized]
        public GameHistory History;
        [NonSerialized]
        public GameMetrics Metrics;

        public GamePerformer gamePerformer;

        /// <summary>
        /// Built in getGameSetup from the setup's seed on every Start path, after a new game has
        /// had a seed filled in.
        /// </summary>
        public Rng RandomNumberGenerator; // This is the instance of Rng used during the game.
        #region Private Variables

        /// <summary>
        /// Registry of live scene entities. AddEntity uses Dictionary.Add, so registering an IID
        /// that is already present throws, and entities whose IID is invalid are never stored.
        /// </summary>
        Dictionary<IID, IEntity> objectsByIID = new Dictionary<IID, IEntity>();

        //Only for non-sim games
        int resolutionWidth, resolutionHeight;
        /// <summary>
        /// Screen size and camera aspect from the last check; detectResolutionChange compares the
        /// current values against these every frame.
        /// </summary>
        float aspect;

        /// <summary>
        /// Handle of the open disconnect dialog, 0 when none; hideDisconnectDialog closes it and
        /// stops the pending coroutine that would open it.
        /// </summary>
        int disconnectDialog;
        Coroutine disconnectDialogCoroutine;
        /// <summary>
        /// Seconds to wait after a disconnect before showing the dialog, so a short drop that
        /// reconnects in time never shows it.
        /// </summary>
        const float reconnectDialogDelay = 3;

        /// <summary>
        /// Objects queued by ScheduleForDestruction stay alive until ProcessDestroyQueue destroys
        /// them in queue order.
        /// </summary>
        private Queue<GameObject> destroyQueue = new Queue<GameObject>();
        private HashSet<IID> destroyedEntities = new HashSet<IID>();

        private ReplayType replayType;

        /// <summary>
        /// Slow-motion ramp state: BeginSloMo stamps the start time, and updateSloMo clears both
        /// fields when the ramp finishes.
        /// </summary>
        bool beginSloMo = false;
        float beginSloMoTime = 0;
        float timeScale = 1f;

        /// <summary>
        /// DateTime.MinValue means the current-turn player is not disconnected; any other value is
        /// the UTC moment that disconnect pause began.
        /// </summary>
        DateTime disconnectedTurnTimerTimestamp = DateTime.MinValue;
        /// <summary>
        /// DateTime.MinValue means no decision pause is running; any other value is the UTC moment
        /// the current one began.
        /// </summary>
        DateTime turnTimerPausedTimestamp = DateTime.MinValue;

        /// <summary>
        /// Disconnect pause already accumulated this turn. It is seeded from scene parameters on
        /// resume, replaced by server aux info, capped at the game setting's maximum when a pause
        /// closes, and zeroed in OnEndTurn.
        /// </summary>
        TimeSpan disconnectedEndTurnPauseTime;
        /// <summary>
        /// Decision pause already accumulated this turn, with the same sources and reset as the
        /// disconnect total but without a cap.
        /// </summary>
        TimeSpan endTurnPauseTime;

        /// <summary>
        /// Bit i set means setup player i wants a rematch; PlayAgain and HandleExitGame change
        /// whole groups of bits that share a controller.
        /// </summary>
        private uint playAgain; //bitfield
        /// <summary>
        /// Bit i set means setup player i is present; Start sets the low PlayerCount bits, e.g.
        /// 0b11 for two players and 0b1111 for four.
        /// </summary>
        private uint present; //bitfield

        bool showBatteryIndicator;

        #endregion

        #region Lifecycle

        public List<GameObject> Links => links;
        readonly List<GameObject> links = new List<GameObject>();

        /// <summary>
        /// Reads false and ignores writes when there is no instance; ExitGame and a failed
        /// reconnect clear it before leaving, which makes ScheduleForDestruction ignore new
        /// requests.
        /// </summary>
        public static bool IsActive
        {
            get
            {
                return IsInstantiated && Instance.isActive;
            }
            set
            {
                if (IsInstantiated)
                    Instance.isActive = value;
            }
        }

        bool isActive;
        bool receivedGameResults;

        /// <summary>
        /// Created lazily and only when at least one mission is in progress at Start, so it can
        /// stay null for the whole match.
        /// </summary>
        private Dictionary<GUID, DailyMissionProgress> DailyMissionsProgress;

        public bool IsLive
        {
            get
            {
                return replayType == ReplayType.Live;
            }
        }
        public bool IsReplay
        {
            get
            {
                return replayType == ReplayType.Replay;
            }
        }
        public bool IsSpectator
        {
            get
            {
                return replayType == ReplayType.Spectate;
            }
        }
        public bool ShowCastingArrows
        {
            get
            {
                return true;
            }
        }

        //0,1
        public List<Team> Teams
        {
            get { return teams; }
        }
        //0,1 or 0,1,2,3
        public List<Player> Players
        {
            get { return players; }
        }
        public int PlayerCount
        {
            get
            {
                return players.Count;
            }
        }

        /// <summary>
        /// Setup index of the viewing player, taken from scene parameters in
        /// connectPlayerAndTeamObjects; the component mapping and the team mapping both depend on
        /// it.
        /// </summary>
        public int FrontPlayerIdx { get; private set; }

        public Player FrontPlayer
        {
            get
            {
                return players[FrontPlayerIdx];
            }
        }

        /// <summary>
        /// The setup index SGame reports as opposite the front player; in four-player games the
        /// front player's ally is reached through GetAlliedPlayer instead.
        /// </summary>
        public int BackPlayerIdx { get; private set; }

        public Player BackPlayer
        {
            get
            {
                return players[BackPlayerIdx];
            }
        }

        public uint AllPlayersRevealedFlags { get => SGame.AllPlayersRevealedFlags; }

        public bool HasTurnBegun { get; private set; } = false;

        public ModalState ModalInputState { get => ModalStates.Instance.Mode; }

        /// <summary>
        /// Before a game state exists IsFourPlayer is false, so this returns the two-player target
        /// until initGameState has run.
        /// </summary>
        public static ZoomTarget ZoomTarget
        {
            get
            {
                return Instance.IsFourPlayer ? Instance.zoomTarget2v2 : Instance.zoomTarget1v1;
            }
        }

        public SGame PreviousSGame => previousSgame;
        public SGame SynchedSGame => synchedSgame;

        /// <summary>
        /// Only true once initGameState has built a preview, which happens after the UI setup in
        /// each Start path.
        /// </summary>
        static public bool IsGameValid { get { return IsInstantiated && Instance.previewSgame != null; } }
        public SGame SGame { get { return previewSgame; } }

        public GameSetup GameSetup { get; private set; }

        /// <summary>
        /// The null test uses Unity's object truth check, so a destroyed Player component also
        /// yields null.
        /// </summary>
        public PlayerSetup FrontPlayerSetup
        {
            get
            {
                Player fp = FrontPlayer;
                return fp ? fp.SetupData : null;
            }
        }
        /// <summary>
        /// Reads the synched state rather than the preview, so it changes only when
        /// SetNextGameState installs a started game.
        /// </summary>
        public bool IsGameStarted
        {
            get
            {
                return synchedSgame != null && synchedSgame.IsGameStarted;
            }
        }

        /// <summary>
        /// Will return one of MatchType.Vs_CPUx, MatchType.Vs_PLAYER, MatchType.Vs_Solo, MatchType.Vs_Friend in our current use cases
        /// </summary>
        public MatchType MatchType
        {
            // Reads the preview, so this throws when it is called before the game state exists.
            get { return previewSgame.GameSetup.MatchType; }
        }
        #endregion

        #region Class Interface

        #region Objects
        /// <summary>
        /// Index in GameSetup. 0-3 for 2v2. 
        /// Returns null if called before BeginSetup
        /// </summary>
        public static Player GetPlayer(int index)
        {
            // The list is created empty at construction, so before connectPlayerAndTeamObjects any
            // index throws, as does the -1 that GetPlayerIndex returns for an unknown account.
            if (IsInstantiated && Instance.players != null)
                return Instance.players[index];
            return null;
        }
        public static Team GetTeam(int teamIndex)
        {
            if (IsInstantiated && Instance.teams != null)
                return Instance.teams[teamIndex];
            return null;
        }
        public Marquee Marquee { get { return marquee; } }

        public RectTransform DeclineActionPanelTarget =>
            IsFourPlayer ? DeclineActionPanelTarget2v2 : DeclineActionPanelTarget1v1;

        /// <summary>
        /// Looks the component up on each call from whichever notification object matches the
        /// player count; returns null if that object has been destroyed or was never assigned.
        /// </summary>
        public SocialNotification SocialNotification
        {
            get
            {
                GameObject obj = IsFourPlayer ? SocialNotification2v2 : SocialNotification1v1;
                if (obj != null)
                    return obj.GetComponentInChildrenCreateProxies<SocialNotification>();
                else
                    return null;
            }
        }
        #endregion

        #region Rules

        /// <summary>
        /// These rule queries forward to the preview state, so they see the same state that UI code
        /// sees.
        /// </summary>
        public bool IsPlayersTurn(int playerIndex)
        {
            return SGame.IsPlayersTurn(playerIndex);
        }

        public Relation GetRelation(int player1, int player2)
        {
            return SGame.GetRelation(player1, player2);
        }
        public Relation GetRelation(ISEntity player1, ISEntity player2)
        {
            return SGame.GetRelation(player1, player2);
        }

        /// <summary>
        /// returns -1 if no player found
        /// </summary>
        public int GetPlayerIndex(DBID accountId)
        {
            // Returns -1 when no player in the preview state has this account.
            return SGame.GetPlayer(accountId);
        }
        public int GetOppositePlayerIndex(int player)
        {
            return SGame.GetOppositePlayerIndex(player);
        }
        public Player GetOppositePlayer(int player)
        {
            return GetPlayer(GetOppositePlayerIndex(player));
        }
        public int GetAlliedPlayerIndex(int player)
        {
            return SGame.GetAlliedPlayerIndex(player);
        }
        public Player GetAlliedPlayer(int player)
        {
            return GetPlayer(GetAlliedPlayerIndex(player));
        }
        /// <summary>
        /// The ally of the opposite player: in a four-player game this is the opposing team's
        /// second player, and in a two-player game it depends on how SGame answers for a player
        /// without an ally.
        /// </summary>
        public int GetOppositeAllyPlayerIndex(int player)
        {
            return SGame.GetAlliedPlayerIndex(GetOppositePlayerIndex(player));
        }
        public Player GetOppositeAllyPlayer(int player)
        {
            return GetPlayer(GetOppositeAllyPlayerIndex(player));
        }
        /// <summary>
        /// Set from outside; the Space and Enter key handling and SecondaryPlayer read it, and each
        /// treats null as nothing in view.
        /// </summary>
        public Player CurrentInViewPlayer { get; set; }

        private Rewards Rewards { get; set; }

        public bool IsDecisionPending => SGame.IsDecisionPending;

        public Action<float> OnScrollWheel { get; set; }

        public bool DontExpectResults { get; set; }

        #endregion //Rules

        /// <summary>
        /// Both checks take the player count from MatchType on the preview state, while IsVsHuman
        /// reads the synched setup's IsMultiplayer flag instead.
        /// </summary>
        public bool IsSinglePlayer
        {
            get
            { return GameSetup.GetPlayerCountFromMatchType(MatchType) <= 1; }
        }

        public bool IsMultiPlayer
        {
            get
            {
                return GameSetup.GetPlayerCountFromMatchType(MatchType) > 1;
            }
        }

        public bool IsVsHuman
        {
            get { return synchedSgame != null && synchedSgame.GameSetup != null && synchedSgame.GameSetup.IsMultiplayer; }
        }


        /// <summary>
        /// False until a preview state exists, so mode-dependent choices made before initGameState
        /// fall back to two-player values.
        /// </summary>
        public bool IsFourPlayer
        {
            get { return IsGameValid && SGame.GameSetup.IsFourPlayer; }
        }

        public bool UseTrueClientServer
        {
            get { return IsGameValid && SGame.GameSetup.UseTrueClientServer; }
        }

        public int PlayAgainCount
        {
            get { return BitMath.CountSetBits(playAgain); }
        }

        /// <summary>
        /// Compares against a mask of PlayerCount low bits: with four players the mask is (1
        /// &lt;&lt; 4) - 1 = 15, so present must have bits 0 to 3 all set.
        /// </summary>
        public bool EveryonePresent
        {
            get { return present == ((1u << PlayerCount) - 1u); }
        }

        #endregion //Class Interface

        #region Object Initiation
        /// <summary>
        /// Marshal Game State data between the CombatScene and MainMenu Scene
        /// Only for use at the beginning of CombatScene and the game sim
        /// Returns the GameSetup object to use with this game.
        /// </summary>
        private GameSetup getGameSetup(bool replay, bool reload)
        {
            // Every path takes the setup stored in scene parameters; only a brand new game also
            // gets its scenario loaded and its seed filled in here.
            GameSetup setup = CombatSceneParameters.Instance.GameSetup;

            if (replay || reload)
            {
                if (!XDebug.Verify(setup != null))
                    return null;
            }
            else
            {
                if (!XDebug.Verify(setup != null))
                    return null;

                // Loads the scenario from its JSON resource only when the setup names a script and
                // no scenario is attached yet.
                if (setup.Scenario == null && !string.IsNullOrEmpty(setup.ScenarioScript))
                    setup.Scenario = Json.FromJsonResouceFile<ScenarioScript>(setup.ScenarioScript);

                // A seed of 0 counts as unset and is replaced by a value from the client's
                // generator bounded by 1000000u; writing it back to the setup makes the stored
                // seed the one this match uses.
                if (setup.rngSeed == 0)
                    setup.rngSeed = ClientController.Instance.Rng.GenerateUint(1000000u);
            }

            // Every path builds the match generator from the setup's stored seed, whether that
            // seed came with the setup or was just filled in.
            RandomNumberGenerator = new Rng((uint)setup.rngSeed);

            return setup;
        }

        /// <summary>
        /// Maps setup index ii to a Player component slot. Other modes rotate: 1v1 with
        /// FrontPlayerIdx 1 puts setup 0 on component 1 and setup 1 on component 0. In two-headed
        /// giant, if the front player is on team 0 (index 0 or 1), setups 0,1,2,3 go to components
        /// 0,2,1,3; if it is on team 1, they go to 1,3,0,2. Either way the front team's two players
        /// take components 0 and 2.
        /// </summary>
        private int getComponentIndexFromPlayerSetupIndex(GameSetup gameSetup, int ii)
        {
            switch (gameSetup.gameMode)
            {
                case GameMode.TwoHeadedGiant:
                    switch (ii)
                    {
                        case 0:
                        default:
                            return FrontPlayerIdx / 2 == 0 ? 0 : 1;

                        case 1:
                            return FrontPlayerIdx / 2 == 0 ? 2 : 3;

                        case 2:
                            return FrontPlayerIdx / 2 == 0 ? 1 : 0;

                        case 3:
                            return FrontPlayerIdx / 2 == 0 ? 3 : 2;
                    }

                default:
                    return (FrontPlayerIdx + ii) % gameSetup.players.Count;
            }
        }

        /// <summary>
        /// Maps a component slot back to a setup index. In two-headed giant it inverts the table in
        /// getComponentIndexFromPlayerSetupIndex: for a front player on team 0, components 0,1,2,3
        /// hold setups 0,2,1,3, and for team 1 they hold 2,0,3,1. Other modes apply the same
        /// rotation by FrontPlayerIdx.
        /// </summary>
        private int getPlayerSetupIndexFromComponentIndex(GameSetup gameSetup, int ii)
        {
            switch (gameSetup.gameMode)
            {
                case GameMode.TwoHeadedGiant:
                    switch (ii)
                    {
                        case 0:
                        default:
                            return FrontPlayerIdx / 2 == 0 ? 0 : 2;

                        case 1:
                            return FrontPlayerIdx / 2 == 0 ? 2 : 0;

                        case 2:
                            return FrontPlayerIdx / 2 == 0 ? 1 : 3;

                        case 3:
                            return FrontPlayerIdx / 2 == 0 ? 3 : 1;
                    }

                default:
                    return (FrontPlayerIdx + ii) % gameSetup.players.Count;
            }
        }

        /// <summary>
        /// Returns null when visualIndex is not below the player count; otherwise the slot is
        /// turned into a setup index, which is how players is ordered.
        /// </summary>
        public static Player GetPlayerByVisualIndex(GameSetup gameSetup, int visualIndex)
        {
            if (!IsInstantiated || Instance.players == null || Instance.players.Count <= visualIndex)
                return null;

            return Instance.players[Instance.getPlayerSetupIndexFromComponentIndex(gameSetup, visualIndex)];
        }

        /// <summary>
        /// Connect the player and team objects with the game description object.
        /// This disables unused player and team scripts, remaps and rotates objects for 2v2 matches.
        /// Sets client player objects correctly so that they appear correctly in 2v2 matches.
        /// </summary>
        private void connectPlayerAndTeamObjects(GameSetup gameSetup)
        {
            // Both indices are set before the loops below, because the index-mapping helpers read
            // FrontPlayerIdx.
            FrontPlayerIdx = CombatSceneParameters.Instance.PlayerIndex;
            BackPlayerIdx = SGame.GetOppositePlayerIndex(gameSetup, FrontPlayerIdx);

            // Unity's default overload returns only Players on active objects, so the inactive
            // ones are never candidates for a slot.
            Player[] allPlayers = GetComponentsInChildren<Player>();
            players.Clear();

            XDebug.Verify(gameSetup.players.Count <= allPlayers.Length);

            // Enable needed players components. Figure out their SetupData by using local player id.
            int ii = 0;
            // Builds players in setup order, each entry being the component picked for that setup
            // index and switched on. The loop after it continues from ii = player count and
            // deactivates components by their own index; in a two-player game that turns off
            // components 2 and up, which the rotation never picks.
            for (; ii < gameSetup.players.Count; ++ii)
            {
                int cIdx = getComponentIndexFromPlayerSetupIndex(gameSetup, ii);
                allPlayers[cIdx].gameObject.SetActive(true);
                XDebug.Log("Mapping player {0} to component {1}", ii, allPlayers[cIdx].gameObject.name);
                players.Add(allPlayers[cIdx]);
            }

            // Disable excess components
            for (; ii < allPlayers.Length; ++ii)
                allPlayers[ii].gameObject.SetActive(false);



            // The scene is expected to hold exactly two Team components.
            Team[] allTeams = GetComponentsInChildren<Team>();
            XDebug.Verify(allTeams.Length == 2);
            teams.Clear();
            // In four-player games setup indices 0 and 1 form the first team, otherwise only index
            // 0 does; the front player's team goes to the first Team component whichever setup
            // team it is.
            int secondTeamIndx = gameSetup.IsFourPlayer ? 2 : 1;
            teams.Add(allTeams[FrontPlayerIdx < secondTeamIndx ? 0 : 1]);
            teams.Add(allTeams[FrontPlayerIdx < secondTeamIndx ? 1 : 0]);
        }

        /// <summary>
        /// Apply timers from match making
        /// </summary>
        private void setupLocalPlayer()
        {
            // Copies the grace period and end-turn bonus time from matchmaking onto the front
            // player's component, and the accumulated pause totals onto this controller, so a
            // resumed turn keeps what it had. It needs players to be filled, so it runs after
            // connectPlayerAndTeamObjects.
            Player local = GetPlayer(CombatSceneParameters.Instance.PlayerIndex);
            local.DisconnectedGracePeriodRemaining = CombatSceneParameters.Instance.PlayerDisconnectedGracePeriodRemaining;
            local.EndTurnBonusTime = CombatSceneParameters.Instance.PlayerEndTurnBonusTime;
            disconnectedEndTurnPauseTime = CombatSceneParameters.Instance.ResumeDisconnectedEndTurnPauseTime;
            endTurnPauseTime = CombatSceneParameters.Instance.ResumeEndTurnPauseTime;
        }

        /// <summary>
        /// Changes anything that may differ between 1v1 and 2v2 modes, cameras, 
        /// client sided player objects etc.
        /// </summary>
        private void setupGameModeDependentUI(GameSetup gameSetup)
        {
            // Counts setup players directly because no preview state exists yet at this point in
            // Start, so IsFourPlayer would still report false.
            bool isFourPlayer = gameSetup.players.Count == 4;

            if (XDebug.Verify(FrontPortraitCanvas != null) && isFourPlayer)
            {
                CameraDistanceScalar scalar = FrontPortraitCanvas.GetComponentInChildren<CameraDistanceScalar>();
                if (XDebug.Verify(scalar != null))
                    scalar.UpdateCameraPosition();
            }

            if (XDebug.Verify(BackPortraitCanvas != null) && isFourPlayer)
            {
                SafeAreaFitter fitter = BackPortraitCanvas.GetComponentInChildren<SafeAreaFitter>();
                if (XDebug.Verify(fitter != null))
                    fitter.Margin = new Margin(fitter.Margin.Left, fitter.Margin.Right, fitter.Margin.Top + 80, fitter.Margin.Bottom);
            }
        }

        /// <summary>
        /// Chains the opening presentation by callback: for a mission that is not a retry, the
        /// mission's intro story plays, then the intro, then startGame; otherwise only the intro
        /// and startGame run. startGame therefore runs later, not inside Start.
        /// </summary>
        private void showIntro(SGame sgame)
        {
            // If it is not a mission retry, then show the intro story for this mission
            if (!CombatSceneParameters.Instance.IsStoryModeMissionRetry && 
                sgame.GameSetup.MissionGuid != GUID.Invalid )
            {
                showStory(sgame.GameSetup.MissionGuid, StoryTriggerEvent.Intro, () => { showIntro(startGame); });
                return;
            }
            showIntro(startGame);
        }

        /// <summary>
        /// Null for spectators, so callers that act on the local player do nothing while
        /// spectating.
        /// </summary>
        public Player LocalPlayer
        {
            get
            {
                return IsSpectator ? null : FrontPlayer;
            }
        }

        /// <summary>
        /// Returns the front setup player's account id only in live games and DBID.Invalid
        /// otherwise; it depends on replayType, which Start assigns before any path calls this.
        /// </summary>
        public DBID GetLocalController(GameSetup gameSetup)
        {
            if (!IsLive || !XDebug.Verify(gameSetup != null && FrontPlayerIdx < gameSetup.players.Count))
                return DBID.Invalid;
            return gameSetup.players[FrontPlayerIdx].id;
        }

        public void Start()
        {
            // Runs before anything else so that the client singletons used below are set up.
            ClientController.ApplicationInitialize();
        
            // Removing before adding leaves exactly one subscription even if this handler was
            // already attached.
            ClientController.Instance.BeforeSceneLoad -= onBeforeSceneLoad;
            ClientController.Instance.BeforeSceneLoad += onBeforeSceneLoad;

            // Starts the match with no modal input state left over from the previous scene.
            ModalStates.Instance.HardReset();

            // Keep the screen awake during the match
            Screen.sleepTimeout = SleepTimeout.NeverSleep;

            //fade screen back in
            FullScreenOverlay.Instance.FadeInScene();

            isActive = true;

            gamePerformer = new GamePerformer();

            // Baseline for detectResolutionChange, taken before positionTargets so the first frame
            // does not count as a change.
            resolutionWidth = Screen.width;
            resolutionHeight = Screen.height;
            aspect = Camera.main.aspect;

            positionTargets();

            // Per-match state is cleared explicitly here rather than relying on field
            // initializers.
            Rewards = null;
            DontExpectResults = false;
            beginSloMo = false;
            beginSloMoTime = 0;
            destroyedEntities.Clear();
            ClientController.UpdateTimeScale();

            // Created before the setup paths because the new-game and resume paths call
            // Metrics.BeginGame.
            Metrics = new GameMetrics();

            // Snapshots mission values before the message handlers are registered on the next
            // line, so a progress update can always find its starting value.
            recordDailyMissionsInProgressAtStart();
            registerMessageHandlers();

            receivedGameResults = false;
            // Assigned before hideReplayUi and GetLocalController, which both read the replay
            // type.
            replayType = CombatSceneParameters.Instance.ReplayType;
            hideReplayUi();

            // No carried-over state means a fresh game built from its setup, which is the case for
            // puzzle and browser games.
            if (CombatSceneParameters.Instance.SGame == null)
            {
                // Two special cases where gamestate is not preserved from the main menu: 
                //  1) Puzzle games
                //  2) Browser game
                GameSetup = getGameSetup(false, false);
                // Order matters: components are mapped and the local player's timers applied
                // before the game state exists, and initGameState comes last so the preview is
                // built from the fully set-up state.
                connectPlayerAndTeamObjects(GameSetup);
                setupLocalPlayer();
                setupGameModeDependentUI(GameSetup);

                SGame sgame = new SGame(GameSetup, false);
                // simulation is false here, while the replay and resume paths pass true for state
                // they received already built.
                GameSimulator.SetupGame(sgame, GetLocalController(sgame.GameSetup), false);

                initGameBoard(GameSetup);
                initGameState(sgame);
                GameRecorder.Instance.Reset();

                History = new GameHistory();
                // A new game starts its history with a time offset of 0; the resume path passes
                // the saved offset instead.
                History.Init(0);

                Metrics.BeginGame(sgame);
                ClientController.Instance.EnterGame(GameSetup);
                // The game is not started here: showIntro eventually calls startGame, and actions
                // arriving before then go to BeforeGameStartActions.
                showIntro(sgame);
            }
            else if (CombatSceneParameters.Instance.ReplayType != ReplayType.Live)
            {
                // Replay and spectate: the recorded state and history are taken from scene
                // parameters and handed to the recorder.
                GameSetup = getGameSetup(true, false);
                connectPlayerAndTeamObjects(GameSetup);
                setupGameModeDependentUI(GameSetup);

                // Reset -> Prep -> Sim -> Resume
                // Reset:   Reset recorder.
                // Prep:    Create SGame_pre from GameSetup/History
                // Sim:     Simulate from SGame_pre
                //          Simulation has to create history tiles from GameHistory
                // Resume:  Resume sim from SGame_full
                //          Marshal data back to game controller and set myself up.
                //          Not connected to network. 
                //          Connected to history tiles Resume time

                SGame sgame = CombatSceneParameters.Instance.SGame;
                // Scene parameters are cleared once read, so the same state and history are
                // consumed only once.
                CombatSceneParameters.Instance.SGame = null;
                initGameBoard(GameSetup);

                GameHistory history = CombatSceneParameters.Instance.History;
                CombatSceneParameters.Instance.History = null;
                ReplayType replayType = CombatSceneParameters.Instance.ReplayType;
                ReplaySpeed replaySpeed = CombatSceneParameters.Instance.ReplaySpeed;
                int targetAction = CombatSceneParameters.Instance.TargetGameActionIndex;
                int replayToTurn = CombatSceneParameters.Instance.ReplayToTurn;
                bool ignoreChecksums = CombatSceneParameters.Instance.IgnoreChecksums;
                DBID accountId = GetLocalController(GameSetup);

                // A negative target means playing to the end: resume at history.Count, or at 0
                // with no history, e.g. target -1 with 40 recorded actions resumes at 40.
                int resumeAction = targetAction;
                if (resumeAction < 0)
                    resumeAction = history != null ? history.Count : 0;

                // BeginReplay returns the state to continue from; a null result takes the error
                // dialog branch below, which exits the game.
                sgame = GameRecorder.Instance.BeginReplay(sgame, history, replayType, replaySpeed, resumeAction, replayToTurn, accountId, ignoreChecksums);
                if (XDebug.Verify(sgame != null)) // No error, go about business of replaying game
                {
                    if (replayType == ReplayType.Replay)
                    {
                        // With no target or no history the replay restarts from a fresh state
                        // built from the setup, including the intro, so only the recorded setup is
                        // reused.
                        if (targetAction < 0 || history == null) // Start from the game setup and replay from the beginning
                        {
                            sgame = new SGame(sgame.GameSetup, false);
                            GameSimulator.SetupGame(sgame, accountId, simulation: false);

                            initGameState(sgame);
                            History = new GameHistory();
                            History.Init(0);
                            showIntro(sgame);
                        }
                        else
                        {
                            initGameBoard(GameSetup);

                            // Fix up the gamestate
                            sgame.IsSimulation = false;
                            // IsSimulation is cleared before SetupGame, as in the resume path, and
                            // simulation is passed as true for this received state.
                            GameSimulator.SetupGame(sgame, accountId, simulation: true);

                            initGameState(sgame);
                            // The local history is cut to the target action, so later jumps
                            // compare its Count against the recorder's full history.
                            History = history.Clone(targetAction);
                            History.Init(0);

                            if (XDebug.Verify(VisualHistory != null))
                                VisualHistory.Populate(GameSetup, History);

                            // Continues from the rebuilt state without the intro and shows the
                            // replay controls straight away.
                            GameSimulator.ResumeGame(sgame);

                            showReplayUi();
                        }
                    }
                    else if (XDebug.Verify(replayType == ReplayType.Spectate))
                    {
                        initGameBoard(GameSetup);

                        // Fix up the gamestate
                        sgame.IsSimulation = false;
                        // Spectating follows the same steps as a mid-replay jump but never shows
                        // the replay UI.
                        GameSimulator.SetupGame(sgame, accountId, simulation: true);
                        initGameState(sgame);

                        // A spectator may join with no history, in which case the log starts
                        // empty.
                        History = history == null ? new GameHistory() : history.Clone(targetAction);
                        History.Init(0);

                        if (XDebug.Verify(VisualHistory != null))
                            VisualHistory.Populate(GameSetup, History);

                        GameSimulator.ResumeGame(sgame);
                    }
                }
                else
                {
                    GameDialog.Show(Localization.Get("ReplayError"), Localization.Get("OK"), (tok) => { ExitGame(); });
                }
            }
            else  // Resume a normal game
            {
                // Resuming a live game: this path also applies the local player's timers and
                // re-enters the game on the client.
                GameSetup = getGameSetup(false, true);
                connectPlayerAndTeamObjects(GameSetup);
                setupLocalPlayer();
                setupGameModeDependentUI(GameSetup);

                SGame sgame = CombatSceneParameters.Instance.SGame;
                // Flag cleared before SetupGame because setup behaves according to it.
                sgame.IsSimulation = false; // Has to be done before setting up the game

                CombatSceneParameters.Instance.SGame = null;

                initGameBoard(GameSetup);
                GameSimulator.SetupGame(sgame, GetLocalController(sgame.GameSetup), simulation: true);

                History = CombatSceneParameters.Instance.History == null ? new GameHistory() : CombatSceneParameters.Instance.History;
                // The offset restores turn timing for a game resumed mid-turn.
                History.Init(CombatSceneParameters.Instance.ResumeTurnTimeOffset);
                CombatSceneParameters.Instance.History = null;

                GameRecorder.Instance.Reset();

                Metrics.BeginGame(sgame);

                initGameState(sgame);

                if (XDebug.Verify(VisualHistory != null))
                    VisualHistory.Populate(sgame.GameSetup, History);

                // Resumes the state, re-enters the game and then flushes actions queued during
                // scene load, so they apply to the resumed state.
                GameSimulator.ResumeGame(sgame);
                ClientController.Instance.EnterGame(GameSetup);
                ClientController.Instance.FlushPregameActionQueue(); // flush any actions that came over while we were loading the scene
            }

            // Hints start only when not running on mobile, the hints object is assigned and hint
            // data is loaded on the client.
            if (!ClientController.Instance.IsMob && XDebug.Verify(Hints != null) && ClientController.Instance.SHints != null)
            {
                Hints.Init(marquee);
            }

            //Post initialization
            TutorialController.Instance.Init();
            // Post-initialization runs after every path, including the replay error path.
            initSocialNotification();
            initBatteryIndicator();
            initSpecialEvents();

            // Marks every player present, e.g. 0b11 for two players and 0b1111 for four.
            present = (1u << PlayerCount) - 1;
        }

        private void initBatteryIndicator()
        {
            if (XDebug.Verify(BatteryIndicator != null && Clock != null))
                BatteryIndicator.SetActive(showBatteryIndicator);
        }

        private void initSocialNotification()
        {
            // Destroying the unused notification keeps only the one that matches the player count.
            GameObject active = (IsFourPlayer ? SocialNotification2v2 : SocialNotification1v1);
            GameObject inactive = (IsFourPlayer ? SocialNotification1v1 : SocialNotification2v2);

            // Destroy The unused social notifications, to prevent trying to get ajax data
            // on the middle of the battle mat twice
            if (XDebug.Verify(inactive != null))
                Destroy(inactive);

            if (XDebug.Verify(active != null))
            {
                SocialNotification notification = active.GetComponentInChildrenCreateProxies<SocialNotification>();

                if (XDebug.Verify(notification != null))
                    notification.Initialize();
            }
        }

        /// <summary>
        /// This is run when the abject is destroyed.
        /// It may be destroyed as the result of scene change, via the exit button, or handle
        /// exiting the game through other means. We have to detect this and setup the
        /// clientController correctly so we can rejoin a game using the game menu. 
        /// </summary>
        override public void OnDestroy()
        {
            //This is a last resort fail safe. Any error just before a crash can turn it back off and leave the battery dead.
            Screen.sleepTimeout = SleepTimeout.SystemSetting;

            // The handler may belong to a client that outlives this scene, so it is detached
            // before this object goes away; the message handlers follow.
            if (ClientController.IsInstantiated)
            {
                ClientController.Instance.BeforeSceneLoad -= onBeforeSceneLoad;
            }

            unregisterMessageHandlers();
            base.OnDestroy();
        }

        private void Update()
        {
            // Runs even without a game state, so layout follows resolution changes during a failed
            // setup too.
            detectResolutionChange();

            // Game setup is complete. We can now update and interactive with the game.
            if (SGame == null) return; // We have no game object. Something went very much wrong in init and there's nothing to do when we dont have a game object

            updateSloMo();
            // Runs before the music warning so the warning reads the timer after any automatic end
            // of turn.
            checkTurnTimer();

            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicController.UpdateTimerWarning(GetTurnTimeRemaining(), IsTurnTimerPaused());
            handleInput();
            gamePerformer.Update();
        }

        private void checkTurnTimer()
        {
            // Automatic end of turn applies only to a live game that is on, with the turn
            // presentation begun.
            if (GameRecorder.IsLive && IsGameValid && SGame.IsGameOn && HasTurnBegun)
            {
                int turn = SGame.Turn;
                foreach (Player player in Players)
                {
                    // The turn is snapshot before the loop because EndTurn can advance SGame.Turn;
                    // once it changes, the remaining players belong to the new turn and are
                    // skipped.
                    if (SGame.Turn != turn)
                        return;

                    // A local current player who can still act and has not already been ended by
                    // the timer is ended when no time is left; the Timer stage check makes this
                    // fire once per turn.
                    if (player.IsLocal && player.IsCurrentTurn && SGame.CanPerformAnyAction(player.Index) && player.EndTurnStage != EndTurnStage.Timer && GetTurnTimeRemaining() <= 0)
                    {
                        // The soft reset clears dangling UI only for a player whose UI is enabled.
                        if (player.IsUiEnabled)
                            SoftReset(SoftResetStyle.EndTurn);
                        player.EndTurn(EndTurnStage.Timer);
                    }
                }
            }
        }


        private void registerMessageHandlers()
        {
            // Each registration here is matched by an unregistration in unregisterMessageHandlers,
            // which OnDestroy calls.
            if (ClientController.IsInstantiated)
            {
                ClientController.Instance.OnDisconnect += onDisconnect;
                ClientController.Instance.OnReconnectFailed += onReconnectFailed;
                ClientController.Instance.OnReconnectSuccess += onReconnectSuccess;
                ClientController.Instance.MessageHandler.Register(EMessage.Disconnect, onDisconnectOther);
                ClientController.Instance.MessageHandler.Register(EMessage.ReconnectOther, onReconnectOther);
                ClientController.Instance.MessageHandler.Register(EMessage.DailyMissionProgressUpdate, onDailyMissionProgressUpdate);
            }
        }

        private void unregisterMessageHandlers()
        {
            if (ClientController.IsInstantiated)
            {
                ClientController.Instance.OnDisconnect -= onDisconnect;
                ClientController.Instance.OnReconnectFailed -= onReconnectFailed;
                ClientController.Instance.OnReconnectSuccess -= onReconnectSuccess;
                ClientController.Instance.MessageHandler.Unregister(EMessage.Disconnect, onDisconnectOther);
                ClientController.Instance.MessageHandler.Unregister(EMessage.ReconnectOther, onReconnectOther);
                ClientController.Instance.MessageHandler.Unregister(EMessage.DailyMissionProgressUpdate, onDailyMissionProgressUpdate);
            }
        }

        private void showStory(GUID missionGuid, StoryTriggerEvent storyTriggerEvent, Action action)
        {
            // Without a story controller the continuation runs at once, so the intro chain still
            // reaches startGame.
            if (XDebug.Verify(StoryController != null))
                StoryController.Show(missionGuid, storyTriggerEvent, action);
            else
                action?.Invoke();
        }

        private void showIntro(Action action)
        {
            // The continuation is handed to the intro controller and is not invoked here when that
            // controller is missing.
            if (XDebug.Verify(IntroController != null))
                IntroController.Show(action);

            // Music is stopped, then restarted in the mode for whoever's turn it is.
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicController.Stop();
            updateMusicMode (false);
        }

        private void hideReplayUi()
        {
            if (!IsReplay)
            {
                //Hide ReplayUi first, to prevent flashing
                if (XDebug.Verify(ReplayUi != null))
                    ReplayUi.Hide();
            }
        }

        private void showReplayUi()
        {
            if (IsReplay)
            {
                if (XDebug.Verify(ReplayUi != null))
                    ReplayUi.Show(withSloMoJump:false);
            }
        }

        private void startGame()
        {
            // Two clones of the set-up state: the sim copy becomes the live state, and the pre
            // copy is flagged IsValidateAction.
            SGame sgame_sim = synchedSgame.Clone(false, false);
            SGame sgame_pre = synchedSgame.Clone(true, false);
            sgame_pre.IsValidateAction = true;

            // Run begin game actions on isValidate games before replacing the original game.
            // Run on the sim game as well to continue effects
            GameSimulator.BeginGame(sgame_pre);
            // BeginGame runs on the validation copy first and then on the sim copy, so both hold
            // the same start-of-game effects before the sim copy replaces the synched state.
            GameSimulator.BeginGame(sgame_sim);

            // Installs the started game, saves its state into History and rebuilds the preview.
            SetNextGameState(sgame_sim);

            showReplayUi();

            XDebug.Log("Starting game {0}", sgame_sim.GameId);

            //Let the sim do its thing.... then show prerolls and actions
            foreach (BufferedAction action in BeforeGameStartActions)
            {
                // Actions buffered while the intro or story played are performed now, in arrival
                // order, with the checksums recorded when they arrived.
                GamePerformer.Instance.Perform(action.Player, action.GameAction, suppressPresentation: false, showTechTracker: false, preChecksum: action.PreChecksum, postChecksum: action.PostChecksum, isValidate: false);
            }
            BeforeGameStartActions = null;

            // Actions queued on the client during scene load are flushed only after the buffered
            // ones have been performed.
            ClientController.Instance.FlushPregameActionQueue(); // flush any actions that came over while we were loading into the game scene
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.GameplayMatchstartDecksDown?.Play(FrontPlayer.Library.transform.position);
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.GameplayCombatSceneAmbient?.Play2D();
        }
        #endregion //Object Initiation

        #region Music

        /// <summary>
        /// After the game the mode depends on whether the front player is alive; during play it
        /// depends on whose turn it is.
        /// </summary>
        private void updateMusicMode(bool endGamePresentation)
        {
            MusicController.BattleModeT mode;
            if (endGamePresentation) {
                mode = SGame.IsPlayerAlive(FrontPlayerIdx) ? MusicController.BattleModeT.BattleWon : MusicController.BattleModeT.BattleLost;
            } else {
                mode = IsPlayersTurn(FrontPlayerIdx) ? MusicController.BattleModeT.YourTurn : MusicController.BattleModeT.OpponentsTurn;
            }

            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicController.PlayBattle(mode);
        }

        #endregion

        #region GameFlow

        public void AddBeforeGameAction(Player player, GameAction action, uint preChecksum, uint postChecksum)
        {
            if (XDebug.Verify(BeforeGameStartActions != null))
                BeforeGameStartActions.Add(new BufferedAction(player, action, preChecksum, postChecksum));
        }

        private void initGameBoard(GameSetup setup)
        {
            if (XDebug.Verify(battleMat != null))
            {
                MeshRenderer mesh = battleMat.GetComponent<MeshRenderer>();
                if (XDebug.Verify(mesh != null))
                {
                    // Four-player games load the board texture at the same path with a 2v2 suffix.
                    string path = "Board/background_warmBronze";
                    if (setup.IsFourPlayer)
                        path += "2v2";

                    mesh.material.mainTexture = BrisaTec.Util.GlobalSingleton<AssetBundleLoader>.Instance.Load<Texture2D>(path);
                    mesh.enabled = true;
                }
            }
        }

        /// <summary>
        /// Initialize game state
        /// </summary>
        /// <param name="gameState"> State to initialize to </param>
        /// Should be used only at creation of combat scene
        private void initGameState(SGame gameState)
        {
            // Clears the previous state and installs the given one as both the synched state and
            // the source of the preview; unlike SetNextGameState it does not write to History.
            previousSgame = null;
            synchedSgame = gameState;
            previewSgame = synchedSgame.Clone(copyVisibility: true, isPreview: false);
            previewSgame.IsPreview = true;
            previewSgame.IsNonOmniscient = true;
        }

        /// <summary>
        /// nextState: The game state to use. 
        /// 
        /// Called after game action has played through the entire response chain. *Everything* that is going to happen as a result of this game action, already happened.
        /// 
        /// Takes 
        ///   (1) History is already updated with the designated game action. 
        ///   (2) Sim state has already had its latest action applied.
        /// 
        ///   Each game action applied updates both the sim and history immediately keeping the two in sync.
        /// </summary>
        /// <param name="nextGameState"></param>
        public void SetNextGameState(SGame nextGameState)
        {
            // The replaced state is kept so AddVisualHistory can describe the latest action
            // against it. SaveState records into History, and the preview is re-cloned with
            // visibility copied so that UI reads a separate object.
            previousSgame = synchedSgame;
            synchedSgame = nextGameState;
            synchedSgame.SaveState(History);

            previewSgame = synchedSgame.Clone(copyVisibility: true, isPreview: false);
            previewSgame.IsPreview = true;
            previewSgame.IsNonOmniscient = true;
        }

        private DateTime GetBeginTurnTime()
        {
            // Scans History backwards for the newest EndTurn by a player not on the current team,
            // which marks the start of the current team's turn.
            for (int ii = History.Count - 1; ii >= 0; --ii)
            {
                GameHistory.Node node = History[ii];
                if (node.Action.type == GameAction.Type.EndTurn &&
                    this.SGame.GetPlayer(node.Action.actor.PlayerIdx).TeamIndex != this.SGame.CurrentTeam)
                {
                    // History.BeginTime and node times are milliseconds; e.g. BeginTime 1,000,000
                    // and node time 45,000 give the timestamp 1,045,000.
                    return XTime.TimestampMillisecondsToDateTime(History.BeginTime + node.Time);
                }
            }

            // With no such EndTurn, e.g. on the first turn, the turn is taken to have begun when
            // History began.
            return XTime.TimestampMillisecondsToDateTime(History.BeginTime);
        }

        #endregion //GameFlow

        public void OnBeginTurn()
        {
            // A disconnect pause is never carried into a new turn; checkTurnTimerPaused then
            // starts a fresh one if the current player is still disconnected.
            disconnectedTurnTimerTimestamp = DateTime.MinValue;
            checkTurnTimerPaused();
        }

        public void OnBeginTurnPresentation(bool resumeGame)
        {
            HasTurnBegun = true;

            // Tells every child handler the play phase began, and passes whether this is a resumed
            // game.
            gameObject.ExecuteInChildren(null, (IBeginPlayPhaseHandler x, BaseEventData y) => x.OnBeginPlayPhase(resumeGame));

            RefreshDisplay();
            OnBeginTurnEvent?.Invoke(this, EventArgs.Empty);

            // Turn metrics and the performance watch start here and are closed in
            // OnTurnEndedPresentation.
            Metrics.BeginTurn(SGame, true);
            PerformanceTracker.Instance.BeginWatch();
            updateMusicMode (false);
        }

        public void OnApplyAction()
        {
            // Any applied action can open or close a decision pause, so the pause state is
            // re-evaluated after each one.
            checkTurnTimerPaused();
        }

        public void OnEndTurn()
        {
            // Clears pause totals and the decision-pause stamp; the disconnect stamp is left for
            // OnBeginTurn to clear.
            HasTurnBegun = false;
            disconnectedEndTurnPauseTime = TimeSpan.Zero;
            endTurnPauseTime = TimeSpan.Zero;
            turnTimerPausedTimestamp = DateTime.MinValue;
        }

        public void OnTurnEndedPresentation()
        {
            updateMusicMode (false);

            // Hints, tutorial and marquee are cleared before child handlers see the end of the
            // play phase.
            Hints.OnTurnEnded();
            TutorialController.OnEndTurn();

            marquee.CancelAll();

            gameObject.ExecuteInChildren(null, (IEndPlayPhaseHandler x, BaseEventData y) => x.OnEndPlayPhase());

            SoftReset(SoftResetStyle.EndTurn);

            Metrics.EndTurn(SGame, false);

            string metricDetail = string.Format("Turn: {0}", SGame.Turn);
            // Closes the watch started in OnBeginTurnPresentation, labelled with the turn number.
            PerformanceTracker.Instance.EndWatch(metricDetail);
        }

        /// <summary>
        /// How much UI a soft reset clears; each value clears more than the one before.
        /// </summary>
        public enum SoftResetStyle
        {
            EndTurn,
            EndGame,
            CardWheel
        }

        public void SoftReset(SoftResetStyle style)
        {
            //Clean up any left over zombie UI elements

            if (style == SoftResetStyle.EndTurn || style == SoftResetStyle.EndGame || style == SoftResetStyle.CardWheel)
            {
                // The card wheel is closed only if it reports that a soft reset should close it.
                if (CardWheel != null && CardWheel.CloseOnSoftReset())
                    CardWheel.HardClose();

                ModalStates.Instance.Clear(ModalState.OneStageCast);
                ModalStates.Instance.Clear(ModalState.TwoStageCast);
                ModalStates.Instance.Clear(ModalState.Targeting);
                ModalStates.Instance.Clear(ModalState.TargetingDarken);
                ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
                ModalStates.Instance.Clear(ModalState.CreatureDragging);
                ModalStates.Instance.Clear(ModalState.Gallery);
            }

            // Card dragging survives an end-of-turn reset, but is cleared when the game ends or
            // the card wheel resets.
            if (style == SoftResetStyle.EndGame || style == SoftResetStyle.CardWheel)
            {
                ModalStates.Instance.Clear(ModalState.CardDragging);
            }

            // Card zoom is cleared only when the game ends.
            if (style == SoftResetStyle.EndGame)
            {
                ModalStates.Instance.Clear(ModalState.CardZoom);
            }
        }

        public void RefreshDisplay()
        {
            foreach (Player player in players)
                player.RefreshDisplay();
        }

        /// <summary>
        /// Player-level indicators are refreshed before the creature indicators of each team.
        /// </summary>
        public void UpdateActionIndicators()
        {
            foreach (Player player in players)
                player.UpdatePlayerModifierActionIndicators();
            foreach (Team team in teams)
                team.UpdateCreatureActionIndicators();
        }

        #region Marquee
        public void DisplayStartGameMarquee(float displayTime)
        {
            // Enters the between-turns modal state. Live games show first-player text for you or
            // your opponent; other four-player games name both players of the team going first, or
            // show nothing if either is missing; other games name the single player.
            bool isFront = IsPlayersTurn(FrontPlayerIdx);
            ModalStates.Instance.Set(ModalState.BetweenTurns);
            string text, triggerName;
            if (GameRecorder.IsLive)
            {
                text = isFront ? Localization.Get("YouGoFirst") : Localization.Get("OpponentGoesFirst");
            }
            else if (IsFourPlayer)
            {
                // The current team's second player is the ally of whichever of the front or back
                // player is current.
                Player currentTeamFront = (isFront ? FrontPlayer : BackPlayer);
                Player currentTeamBack = (currentTeamFront != null ? GetAlliedPlayer(currentTeamFront.Index) : null);
                text = currentTeamFront != null && currentTeamBack != null
                    ? Localization.GetFormatted("2PlayersGoFirst", currentTeamFront.Name, currentTeamBack.Name) : "";
            }
            else
            {
                string name = isFront ? FrontPlayer.Name : BackPlayer.Name;
                text = Localization.GetFormatted("PlayerGoesFirst", name);
            }
            YourTurnChangeText.text = text;
            OpponentsTurnChangeText.text = text;
            triggerName = FrontPlayer.IsCurrentTurn ? "YourTurn" : "OpponentTurn";
            TurnChangeAnimator.SetTrigger(triggerName);
        }

        public void DisplayBeginTurnMarquee(float displayTime)
        {
            // Same text selection as the start-game marquee, with turn wording and without
            // changing the modal state.
            bool isFront = IsPlayersTurn(FrontPlayerIdx);

            string text, triggerName;
            if (GameRecorder.IsLive)
            {
                text = isFront ? Localization.Get("YourTurn") : Localization.Get("OpponentsTurn");
            }
            else if (IsFourPlayer)
            {
                Player currentTeamFront = (isFront ? FrontPlayer : BackPlayer);
                Player currentTeamBack = (currentTeamFront != null ? GetAlliedPlayer(currentTeamFront.Index) : null);
                text = currentTeamFront != null && currentTeamBack != null
                    ? Localization.GetFormatted("2PlayersTurn", currentTeamFront.Name, currentTeamBack.Name) : "";

            }
            else
            {
                string name = isFront ? FrontPlayer.Name : BackPlayer.Name;
                text = Localization.GetFormatted("PlayersTurn", name);
            }
            YourTurnChangeText.text = text;
            OpponentsTurnChangeText.text = text;
            triggerName = FrontPlayer.IsCurrentTurn ? "YourTurn" : "OpponentTurn";
            TurnChangeAnimator.SetTrigger(triggerName);
        }

        public void DisplayError(string text)
        {
            // The error sound plays even for empty text; only non-empty text is shown, after
            // earlier errors are cancelled.
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.GameplayError?.Play2D();

            if (!string.IsNullOrEmpty(text))
            {
                ErrorMessage.CancelAll();
                ErrorMessage.Display(text, TextAnchor.MiddleCenter, GameDatabase.UiData.MarqueeErrorColor,
                    GameDatabase.UiData.ErrorMessageTime);
            }
        }

        public int DisplayInstruction(string text, float duration = float.MaxValue)
        {
            // Returns the marquee id that HideInstruction needs; the default duration of
            // float.MaxValue keeps the text up until it is cancelled.
            return marquee.Display(text, TextAnchor.MiddleCenter, GameDatabase.UiData.MarqueeHintColor,
                duration);
        }

        public void HideInstruction(int id)
        {
            // Cancel takes the id by ref, but only this local copy is passed, so the caller's id
            // is left unchanged.
            marquee.Cancel(ref id);
        }
        #endregion //Marquee

        /// <summary>
        /// Used to align targets and other sexy things with the back edge of the play field at different resolutions
        /// </summary>
        private void positionTargets()
        {
            // x = 0.4 * width / height - 1, with the multiplication done first so the division is
            // in float; e.g. 1920x1080 gives 0.4 * 1.778 - 1, about -0.289, and a 4:3 screen about
            // -0.467. y and z keep their scene values.
            if (XDebug.Verify(zoomTarget1v1 != null))
                zoomTarget1v1.transform.position = new Vector3(0.4f * Screen.width / Screen.height - 1,
                    zoomTarget1v1.transform.position.y,
                    zoomTarget1v1.transform.position.z);

            if (XDebug.Verify(zoomTarget2v2 != null))
                zoomTarget2v2.transform.position = new Vector3(0.4f * Screen.width / Screen.height - 1,
                    zoomTarget2v2.transform.position.y,
                    zoomTarget2v2.transform.position.z);
        }

        #region Object Getting

        public static void AddEntity(IEntity obj)
        {
            // Objects with an invalid IID are skipped; a second registration of the same IID
            // throws from Dictionary.Add.
            if (IsInstantiated && obj.Iid != IID.Invalid)
            {
                Instance.objectsByIID.Add(obj.Iid, obj);
            }
        }

        public static void RemoveEntity(IID iid)
        {
            if (IsInstantiated)
            {
                // Casting arrows tied to the entity are cancelled before it leaves the registry
                // and the pending-destruction set.
                TargetingController.Instance.CancelCastingArrows(iid);
                Instance.PendingDestruction.Remove(iid);
                Instance.objectsByIID.Remove(iid);
            }
        }

        public T GetObject<T>(IID iid)
            where T : MonoBehaviour
        {
            IEntity entity = null;
            // A missing key and an entity of another type both produce null.
            objectsByIID.TryGetValue(iid, out entity);
            return entity as T;
        }

        public T TryGetObject<T>(IID iid)
            where T : MonoBehaviour
        {
            // Unlike GetObject, an invalid IID returns null without a lookup.
            if (iid == IID.Invalid)
                return null;

            IEntity entity = null;
            objectsByIID.TryGetValue(iid, out entity);
            if (entity == null)
                return null;

            return entity as T;
        }

        public IEntity GetEntity(ISEntity sentity)
        {
            IEntity entity = null;
            // Null or invalid input fails the check and returns null; TryGetEntity below handles
            // the same input silently.
            if (XDebug.Verify(sentity != null && sentity.Iid != IID.Invalid))
            {
                objectsByIID.TryGetValue(sentity.Iid, out entity);
            }
            return entity;
        }

        public IEntity TryGetEntity(ISEntity sentity)
        {
            IEntity entity = null;
            if (sentity != null && sentity.Iid != IID.Invalid)
            {
                objectsByIID.TryGetValue(sentity.Iid, out entity);
            }
            return entity;
        }

        public TEntity TryGetEntity<TEntity>(ISEntity sentity)
            where TEntity : class, IEntity
        {
            return TryGetEntity(sentity) as TEntity;
        }

        public IEnumerable<IEntity> Entities
        {
            // A live view of the registry, so callers must not add or remove entities while
            // enumerating it.
            get { return objectsByIID.Values; }
        }
        #endregion //Object Getting

        #region Target Positioning

        private void detectResolutionChange()
        {
            // Without a main camera nothing is checked and the stored size stays as it was.
            if (Camera.main == null)
                return;

            //Camera change is needed to catch resolution changes initiated by the OS, such as from running or maximizing in windowed mode.
            if (Screen.width != resolutionWidth || Screen.height != resolutionHeight || Camera.main.aspect != aspect)
            {
                // Own targets move first, then child handlers run; the stored values are updated
                // afterwards, so each change is handled once.
                OnResolutionChange();
                gameObject.ExecuteInChildren(null, (IResolutionChangeHandler x, BaseEventData y) => x.OnResolutionChange());
                resolutionWidth = Screen.width;
                resolutionHeight = Screen.height;
                aspect = Camera.main.aspect;
            }
        }

        public void OnResolutionChange()
        {
            positionTargets();
        }

        public void NotifySettingsChange()
        {
            gameObject.ExecuteInChildren(null, (ISettingsChangeHandler x, BaseEventData y) => x.OnSettingsChange());
        }

        #endregion //Target Poisitioning

        #region Dragging

        public Player SecondaryPlayer
        {
            get
            {
                // The in-view player's ally, or null when no player is in view.
                Player front = CurrentInViewPlayer;
                return front == null ? null : GetAlliedPlayer(front.Index);
            }
        }
        #endregion

        #region Replay
        public static void SwitchViewpoint(int playerIndex)
        {
            if (IsInstantiated)
            {
                // Viewpoint switching is only for non-live games with a recorder and a game state.
                if (!XDebug.Verify(Instance.SGame != null && GameRecorder.IsInstantiated && !GameRecorder.IsLive))
                    return;

                GameSetup gameSetup = Instance.SGame.GameSetup;
                if (!XDebug.Verify(gameSetup != null))
                    return;

                if (playerIndex < 0 || playerIndex >= gameSetup.players.Count)
                    return;

                // An index outside the setup returns quietly before any validation.
                DBID accountId = gameSetup.players[playerIndex].id;
                if (!XDebug.Verify(accountId != DBID.Invalid))
                    return;

                GameHistory history = GameRecorder.Instance.History;
                if (!XDebug.Verify(history != null && history.Count >= 0))
                    return;

                // setup context
                int resumeAction = XMath.Max(0, Instance.History.Count - 1);
                // Resumes one action before the local count, e.g. 12 actions shown validates up to
                // index 11, which must lie inside the recorded history.
                if (!XDebug.Verify(resumeAction == 0 || resumeAction < history.Count))
                    return;

                // For replays we cant do a shallow validate
                SGame sgame = GameRecord.Validate(
                        gameSetup,
                        history,
                        validateId: DBID.Invalid,
                        maxActionIndex: resumeAction,
                        shallow: false);

                // A full (not shallow) validation rebuilds the state; on failure the effect
                // invocation base is reset on the current state and the scene stays as it is.
                if (!XDebug.Verify(sgame != null))
                {
                    GamePerformer.ResetEffectInvocationBase(Instance.SGame);
                    return;
                }

                // reload the combat scene with the sgame resume point as our viewing perspective.
                ClientController.Instance.ReloadCombatScene(ClientController.Instance.ReplayType, sgame, history, accountId, resumeAction);
            }
        }

        public bool CanJumpBack
        {
            get
            {
                // Jumps exist only in replays with a recorder and a valid game state.
                if (!XDebug.Verify(Instance.SGame != null) ||
                    !GameRecorder.IsInstantiated ||
                    !GameRecorder.IsReplay)
                {
                    return false;
                }

                if (!XDebug.Verify(Instance.SGame.GameSetup != null))
                {
                    return false;
                }

                if (!XDebug.Verify(GameRecorder.Instance.History != null && Instance.History.Count >= 0))
                {
                    return false;
                }

                // Any action already shown means there is something to jump back over.
                int resumeAction = XMath.Max(0, Instance.History.Count);
                return resumeAction > 0;
            }
        }

        public bool CanJumpForward
        {
            get
            {
                if (!XDebug.Verify(Instance.SGame != null) ||
                    !GameRecorder.IsInstantiated ||
                    !GameRecorder.IsReplay)
                {
                    return false;
                }

                if (!XDebug.Verify(Instance.SGame.GameSetup != null))
                {
                    return false;
                }

                GameHistory history = GameRecorder.Instance.History;
                if (!XDebug.Verify(history != null && Instance.History.Count >= 0))
                {
                    return false;
                }

                int resumeAction = XMath.Max(0, Instance.History.Count);
                // Forward is possible while fewer actions are shown than the recording's count
                // minus one, e.g. 30 recorded with 28 shown is true, and with 29 shown is false.
                return resumeAction < history.Count - 1;
            }
        }

        public void JumpTimeline(float delta)
        {
            if (IsInstantiated)
            {
                if (!XDebug.Verify(Instance.SGame != null) ||
                    !GameRecorder.IsInstantiated ||
                    !GameRecorder.IsReplay)
                {
                    return;
                }

                GameSetup gameSetup = Instance.SGame.GameSetup;
                if (!XDebug.Verify(gameSetup != null))
                {
                    return;
                }

                // The jump keeps the current front player's account as the viewpoint.
                DBID accountId = Instance.FrontPlayer.AccountId;
                GameHistory history = GameRecorder.Instance.History;

                if (!XDebug.Verify(history != null && history.Count >= 0))
                {
                    return;
                }

                int resumeAction = XMath.Max(0, Instance.History.Count);
                // Each 0.333 of delta is one action, truncated toward zero, and the result is
                // clamped to 0 through the recorded count: delta 1.0 moves 3 actions forward,
                // delta -0.5 moves 1 back.
                resumeAction = XMath.Clamp(resumeAction + (int)(delta / 0.333f), 0, history.Count);

                SGame sgame = GameRecord.Validate(
                        gameSetup,
                        history,
                        validateId: DBID.Invalid,
                        maxActionIndex: resumeAction,
                        shallow: false);

                if (!XDebug.Verify(sgame != null))
                {
                    GamePerformer.ResetEffectInvocationBase(Instance.SGame);
                    return;
                }

                // Reloads the combat scene as a replay from the validated state, resuming at the
                // computed action.
                ClientController.Instance.ReloadCombatScene(ReplayType.Replay, sgame, history, accountId, resumeAction);
            }
        }
        #endregion

        #region Raycasts
        private void checkCheatAndDebugKeys()
        {
        }

        // detects a card in screenspace, ONLY use for visual purposes as whether or not
        // something can be raycasted onto is dependent on GameState
        private Card RaycastCard()
        {
            RaycastHit hit;
            // Hits are looked for up to 1000 units from the camera, and only a Card on the hit
            // object or one of its parents counts.
            if (Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000))
            {
                Card card = hit.transform.GetComponentInParent<Card>();
                if (card != null)
                {
                    return card;
                }
            }
            return null;
        }

        public bool IsCreatureDragging()
        {
            return ModalStates.Instance.GetActorForState(ModalState.CreatureDragging) is Creature;
        }

        public Creature GetDraggingCreature()
        {
            // Returns null unless the actor holding the creature-dragging state is a Creature.
            if (!IsCreatureDragging())
                return null;
            return ModalStates.Instance.GetActorForState<Creature>(ModalState.CreatureDragging);
        }
        #endregion //Raycast

        public void EnqueueCombatFx(float delay, FxRoot fx, FxParams fxParams)
        {
            // Unity stops the coroutine with this object, so fx queued just before the scene
            // unloads may never start; WaitForSeconds counts scaled time, so slow motion lengthens
            // the delay.
            StartCoroutine(CombatFxDelayed(delay, fx, fxParams));
        }

        private IEnumerator CombatFxDelayed(float delay, FxRoot fx, FxParams fxParams)
        {
            yield return new WaitForSeconds(delay);
            fx.StartFx(fxParams);
        }

        #region Input
        private void defaultScrollWheelHandler(float value)
        {
            // A negative scroll value unzooms and a positive one zooms, each only when the front
            // player's controller allows it.
            SelectionController controller = SelectionController.FrontPlayer;
            if (controller == null)
                return;

            if (value < 0)
            {
                if (controller.CanBeUnzoomed())
                    controller.Unzoom();
            }
            else if (value > 0)
            {
                if (controller.CanBeZoomed())
                    controller.Zoom();
            }
        }

        private void CheckScrollWheelZoom()
        {
            // Scroll input is ignored until the game has started.
            if (!IsGameStarted)
                return;
            float value = Input.GetAxis("Mouse ScrollWheel");
            if (value != 0)
            {
                // A registered OnScrollWheel handler replaces the default zoom behaviour entirely.
                if (OnScrollWheel != null)
                {
                    OnScrollWheel.Invoke(value);
                    return;
                }

                defaultScrollWheelHandler(value);
            }
        }

        private void SelectNext(int dir)
        {
            // Arrow keys move the selection within the selected creature's lane, or within the
            // container holding the selected card.
            ISelectableObject obj = SelectionController.FrontPlayer.SelectedObject;

            Creature creature = null;
            if ((creature = obj as Creature) != null)
            {
                if (creature.lane != null)
                {
                    creature.lane.SelectNext(dir);
                }
            }
            else
            {
                Card card;
                if ((card = obj as Card) != null && card.VisualContainer != null)
                {
                    card.VisualContainer.SelectNext(dir);
                }
            }
        }

        void checkControllerInput()
        {
            if (!IsGameStarted)
                return;
        }

        void checkKeyboardAndMouseInput()
        {
            // Escape goes first to the modal states; the escape menu toggles only when no modal
            // state consumed it.
            if (Input.GetKeyUp(KeyCode.Escape) && !ModalStates.TryEscape())
            {
                EscapeMenu.ToggleEscapeMenu();
            }

            SelectionController controller = SelectionController.FrontPlayer;
            // Z has a fixed priority: zoom in if possible, else click the full-screen overlay if
            // it takes clicks, else unzoom.
            if (Input.GetKeyDown(KeyCode.Z))
            {
                if (controller.CanBeZoomed())
                {
                    controller.Zoom();
                }
                else if (FullScreenOverlay.Instance.IsClickEnabled)
                {
                    FullScreenOverlay.Instance.Click();
                }
                else if (controller.CanBeUnzoomed())
                {
                    controller.Unzoom();
                }
            }

            if (Input.GetKeyDown(KeyCode.LeftArrow))
                SelectNext(-1);
            if (Input.GetKeyDown(KeyCode.RightArrow))
                SelectNext(1);


            if (Input.GetKeyDown(KeyCode.Space))
            {
                // Space first closes a card zoom; otherwise it acts on the in-view player's
                // selected card, only when the hand allows interaction and no two-stage cast is in
                // progress.
                if (ModalStates.Instance.IsActive(ModalState.CardZoom))
                {
                    ModalStates.Instance.Clear(ModalState.CardZoom);
                }
                else if (CurrentInViewPlayer != null && CurrentInViewPlayer.Hand != null && CurrentInViewPlayer.Hand.IsInteractionAllowed && !ModalStates.Instance.IsActive(ModalState.TwoStageCast))
                {
                    Card card = CurrentInViewPlayer.Hand.FrontPlayerSelectedCard;
                    // Plain Space casts the card; Shift+Space burns it. Any other modifier held
                    // with Space does neither.
                    if (card != null && !InputController.IsAnyModifier && card.CanBeCast())
                        card.CastFromUi();
                    else if (card != null && InputController.IsShiftModifier && card.CanBeBurned())
                        card.BurnFromUi();
                }
            }

            // Shift+Enter presses the in-view player's end-turn button, but only when CanEndTurn
            // finds a player able to end the turn.
            if (Input.GetKeyDown(KeyCode.Return) && InputController.IsShiftModifier && CanEndTurn())
            {
                Player player = GetPlayer(CurrentInViewPlayer.Index);
                if (XDebug.Verify(player != null && player.endTurnButton != null))
                    player.endTurnButton.OnButtonClick();
            }

            // Ctrl+Shift+1 to 4 switch the viewpoint to setup players 0 to 3, only in non-live
            // games.
            if (GameRecorder.IsInstantiated && !GameRecorder.IsLive)
            {
                bool shiftModifier = InputController.IsShiftModifier;
                bool controlModifier = InputController.IsControlModifier;

                if (Input.GetKeyDown(KeyCode.Alpha1) && controlModifier && shiftModifier)
                    SwitchViewpoint(0);

                if (Input.GetKeyDown(KeyCode.Alpha2) && controlModifier && shiftModifier)
                    SwitchViewpoint(1);

                if (Input.GetKeyDown(KeyCode.Alpha3) && controlModifier && shiftModifier)
                    SwitchViewpoint(2);

                if (Input.GetKeyDown(KeyCode.Alpha4) && controlModifier && shiftModifier)
                    SwitchViewpoint(3);
            }
        }

        private void handleInput()
        {
            // Input is read only while the application has focus, so keys pressed in another
            // window are ignored.
            if (Application.isFocused)
            {
                checkCheatAndDebugKeys();
                checkKeyboardAndMouseInput();
                checkControllerInput();
                CheckScrollWheelZoom();
            }
        }
        #endregion //Input

        private void hideDisconnectDialog()
        {
            // The stored handle is reset to 0 and any pending delayed-show coroutine is stopped,
            // so a dialog scheduled earlier cannot appear afterwards.
            GameDialog.Hide(disconnectDialog);
            disconnectDialog = 0;
            MonoBehaviourUtil.SafeStopCoroutine(this, ref disconnectDialogCoroutine);
        }

        private void onDisconnect()
        {
            hideDisconnectDialog();
            // Any earlier dialog is closed first, then the disconnected dialog is scheduled after
            // reconnectDialogDelay seconds.
            disconnectDialogCoroutine = MonoBehaviourUtil.DoAfterDelay(this, reconnectDialogDelay, () =>
            {
                disconnectDialog = GameDialog.Show(Localization.Get("Disconnected"));
            });

            // Only the player whose account matches the client's is marked disconnected, then the
            // timer pause is re-evaluated.
            foreach (Player player in Players)
            {
                if (player.AccountId == ClientController.Instance.AccountId)
                {
                    // The local player has disconnected.
                    player.OnConnectionStateChange(false);
                }
            }

            checkTurnTimerPaused();
        }

        private void onReconnectFailed(string error)
        {
            hideDisconnectDialog();

            // A failed reconnect sends the player to the main menu once the dialog is dismissed.
            disconnectDialog = GameDialog.Show(Localization.Get("ReconnectFailed"), Localization.Get("ReconnectExit"),
                (ii) =>
                {
                    //Disconnected. Send player to menu.
                    IsActive = false;
                    ClientController.Instance.LoadMainMenu();
                });
        }

        private void onReconnectSuccess(ReconnectResponseMessage message)
        {
            hideDisconnectDialog();
            // Server pause totals are applied before the local player's timers and its connection
            // state change.
            updateGameAuxInfo(message.GameAuxInfo);

            foreach (Player player in Players)
            {
                if (player.AccountId == ClientController.Instance.AccountId)
                {
                    // The local player has reconnected.
                    player.DisconnectedGracePeriodRemaining = (float)message.PlayerGameAuxInfo.DisconnectedGracePeriodRemaining.TotalSeconds;
                    // Server timers are TimeSpans and are stored on the player as float seconds.
                    player.EndTurnBonusTime = (float)message.PlayerGameAuxInfo.EndTurnBonusTime.TotalSeconds;
                    player.OnConnectionStateChange(true);
                }
            }

            checkTurnTimerPaused();
        }

        private void resyncGame(ReconnectResponseMessage message)
        {
            // Compares the server's turn counter with local History. If the server is ahead,
            // recorded remote actions are performed; if it is behind, the local player's actions
            // from that index on are sent again.
            if (message.Turn > History.Count)
            {
                GameRecord record = message.GameRecord;
                if (XDebug.Verify(record != null && record.History != null && record.History.Count > 0))
                {
                    for (int ii = 0; ii < record.History.Count; ++ii)
                    {
                        // An entry is performed only when its index equals the current History
                        // count; entries that do not match at that moment are skipped.
                        if (XDebug.Verify(record.History[ii].Index == History.Count))
                        {
                            GameAction action = record.History[ii].Action;
                            Player player = GetPlayer(action.actor.PlayerIdx);
                            if (XDebug.Verify(player != null && !player.IsLocal))
                            {
                                GamePerformer.Instance.Perform(
                                        player,
                                        action,
                                        suppressPresentation: false,
                                        showTechTracker: false,
                                        preChecksum: record.History[ii].PreChecksum,
                                        postChecksum: record.History[ii].PostChecksum,
                                        isValidate: false);
                            }
                        }
                    }
                }
            }
            else if (message.Turn < History.Count)
            {
                for (int ii = message.Turn; ii < History.Count; ++ii)
                {
                    GameAction action = History[ii].Action;
                    int playerIndex = GetPlayerIndex(History[ii].AccountId);
                    Player player = GetPlayer(playerIndex);
                    // Only actions from local players are resent, each with its stored checksums
                    // and the moves considered.
                    if (XDebug.Verify(player != null && player.IsLocal))
                    {
                        ClientController.Instance.SendGameAction(ii, playerIndex, action,
                            History[ii].PreChecksum, History[ii].PostChecksum, History[ii].MovesConsidered);
                    }
                }
            }
        }

        private void updateGameAuxInfo(GameAuxInfo gameAuxInfo)
        {
            // Aux info for another turn is ignored, so pause totals from an earlier turn cannot
            // overwrite this turn's.
            if (XDebug.Verify(SGame != null) && SGame.turn == gameAuxInfo.Turn)
            {
                disconnectedEndTurnPauseTime = gameAuxInfo.DisconnectedEndTurnPauseTime;
                endTurnPauseTime = gameAuxInfo.EndTurnPauseTime;
            }
        }

        private void onDisconnectOther(NetMessage untypedMessage)
        {
            // Messages can arrive while this object is inactive or leaving the scene; they are
            // ignored then.
            if (this.ExistsInScene() && isActiveAndEnabled)
            {
                DisconnectMessage_FeCl message = untypedMessage as DisconnectMessage_FeCl;
                if (XDebug.Verify(message != null))
                {
                    if (IsGameValid)
                    {
                        updateGameAuxInfo(message.GameAuxInfo);
                    }

                    // The player is matched by name, not by index; a message naming nobody in the
                    // match only updates the aux info.
                    Player player = Players.FirstOrDefault(p => p.Name == message.Player.Name);
                    if (player != null)
                    {
                        // The main menu flow can set this to a far bigger value (3600) if the opponent is voluntarily disconnecting
                        // from the game. For our purposes we don't distinguish between the two, however, and want to use our own number.
                        player.DisconnectedGracePeriodRemaining = (float)message.DisconnectedGracePeriodRemaining.TotalSeconds;
                        // The grace period comes from the message, then the connection change and
                        // the timer pause are applied.
                        player.OnConnectionStateChange(false);
                        checkTurnTimerPaused();
                    }
                }
            }
        }

        private void onReconnectOther(NetMessage untypedMessage)
        {
            if (this.ExistsInScene() && isActiveAndEnabled)
            {
                ReconnectOtherMessage_FeCl message = untypedMessage as ReconnectOtherMessage_FeCl;
                if (XDebug.Verify(message != null))
                {
                    if (IsGameValid)
                    {
                        updateGameAuxInfo(message.GameAuxInfo);
                    }

                    Player player = Players.FirstOrDefault(p => p.Name == message.Player.Name);
                    if (player != null)
                    {
                        player.OnConnectionStateChange(true);
                        checkTurnTimerPaused();
                    }
                }
            }
        }

        private void recordDailyMissionsInProgressAtStart()
        {
            CDailyMissionCollection collection = ClientController.Instance.DailyMissionCollection;
            if (collection != null)
            {
                // Find all in progress missions or breadcrumb progress
                foreach (CDailyMission mission in collection.DailyAndBreadcrumbMissions)
                {
                    // Start and end values both begin at the current value, so a mission that
                    // never receives an update is left out of GetRewards.
                    if (mission.Guid != GUID.Invalid && !mission.IsComplete)
                    {
                        if (DailyMissionsProgress == null)
                            DailyMissionsProgress = new Dictionary<GUID, DailyMissionProgress>();
                        DailyMissionsProgress.Add(mission.Guid,
                            new DailyMissionProgress() { ProgressStart = mission.CurrentValue, ProgressEnd = mission.CurrentValue });
                    }
                }
            }
        }

        private void onDailyMissionProgressUpdate(NetMessage untypedMessage)
        {
            DailyMissionProgressUpdate_FeCl messageDailyMissionProgress = untypedMessage as DailyMissionProgressUpdate_FeCl;
            // Updates only missions recorded at Start; progress for any other mission is dropped.
            if (XDebug.Verify(messageDailyMissionProgress != null) && DailyMissionsProgress != null &&
                DailyMissionsProgress.ContainsKey(messageDailyMissionProgress.DailyMissionGuid))
            {
                DailyMissionProgress progress = DailyMissionsProgress[messageDailyMissionProgress.DailyMissionGuid];
                progress.ProgressEnd = messageDailyMissionProgress.Progress;
                progress.IsComplete = messageDailyMissionProgress.IsComplete;
            }
        }
        #region HintsController
        public void DisableHints()
        {
            if (XDebug.Verify(Hints != null))
            {
                Hints.Enabled = false;
            }
            marquee.CancelAll();
        }

        #endregion //HintsController

        #region End game functions
        /// <summary>
        /// The time remaining on the turn timer in seconds. Returns 1000 if no turn timer.
        /// </summary>
        public float GetTurnTimeRemaining()
        {
            float turnTimeBase, turnTimeBonus, turnTimeBonusMax;
            // Returns 1000 when there is no turn timer. Otherwise base plus bonus minus elapsed,
            // floored at 0: base 60, bonus 15 and 50 elapsed give 25, and 80 elapsed gives 0.
            if (GetTurnTimeInfo(SGame.CurrentPlayerIdx, out turnTimeBase, out turnTimeBonus, out turnTimeBonusMax))
            {
                float totalTurnTimeAvailable = turnTimeBase + turnTimeBonus;
                float elapsed = GetTurnTimeElapsed();
                return XMath.Max(0f, totalTurnTimeAvailable - elapsed);
            }
            return 1000;
        }

        /// <summary>
        /// The time elapsed on the turn timer in seconds.
        /// </summary>
        public float GetTurnTimeElapsed()
        {
            // Wall-clock seconds since the turn began minus every pause: a turn begun 100 s ago
            // with 20 s of finished decision pauses and a decision pause now running for 5 s gives
            // 75.
            DateTime beginTime = GetBeginTurnTime();

            float pauseElapsed = 0;
            if (disconnectedTurnTimerTimestamp != DateTime.MinValue)
            {
                // This value can increase while we're disconnected and then
                // be reset when we reconnect, so we just accumulate up to the
                // cap for now, and do another capping when we reconnect.
                TimeSpan disconnectedPause = (DateTime.UtcNow - disconnectedTurnTimerTimestamp) + disconnectedEndTurnPauseTime;
                // A running disconnect pause counts its live duration plus the stored total,
                // capped at the game setting's maximum; reconnecting applies the cap again.
                pauseElapsed += (float)XMath.Min(disconnectedPause, ClientController.Instance.GameSettings.DisconnectedEndTurnPauseTimeMax).TotalSeconds;
            }
            else
            {
                pauseElapsed += (float)disconnectedEndTurnPauseTime.TotalSeconds;
            }

            pauseElapsed += (float)endTurnPauseTime.TotalSeconds;

            // If we're currently paused, finish accounting for it.
            if (turnTimerPausedTimestamp != DateTime.MinValue)
            {
                pauseElapsed += (float)(DateTime.UtcNow - turnTimerPausedTimestamp).TotalSeconds;
            }
            // Floored at 0, so clock differences between History times and UtcNow cannot make the
            // elapsed time negative.
            return Mathf.Max(0, (float)(DateTime.UtcNow - beginTime).TotalSeconds - pauseElapsed);
        }

        public bool IsTurnTimerActive()
        {
            return HasTurnTimer(SGame.CurrentPlayerIdx);
        }

        public bool IsTurnTimerPaused()
        {
            // Either kind of pause stopping the clock counts as paused.
            return disconnectedTurnTimerTimestamp != DateTime.MinValue ||
                turnTimerPausedTimestamp != DateTime.MinValue;
        }

        public bool HasTurnTimer(int playerIndex)
        {
            // Only live games that are on have a turn timer, and a TurnTime of 0 or less means
            // none.
            if (!IsGameValid || !IsLive || !SGame.IsGameOn)
                return false;

            SPlayer player = SGame.GetPlayer(playerIndex);
            if (!XDebug.Verify(player != null) || player.SetupData == null || player.SetupData.TurnTime <= 0)
                return false;
            return true;
        }

        public bool GetTurnTimeInfo(int playerIndex, out float turnTimeBase, out float turnTimeBonus, out float turnTimeBonusMax)
        {
            Player player = GetPlayer(playerIndex);
            // Outputs are zeroed and false is returned whenever there is no timer, so callers
            // always get defined values.
            if (!IsGameValid || !IsLive || !SGame.IsGameOn ||
                (!XDebug.Verify(player != null) || player.SetupData == null))
            {
                turnTimeBase = 0;
                turnTimeBonus = 0;
                turnTimeBonusMax = 0;
                return false;
            }

            int turnTime = player.SetupData.TurnTime;
            // TurnTime 0 is the 'no turn timer' option.
            if (turnTime == 0) // game option is 'no turn timer'
            {
                turnTimeBase = 0;
                turnTimeBonus = 0;
                turnTimeBonusMax = 0;
                return false;
            }

            turnTimeBase = turnTime;
            turnTimeBonus = player.EndTurnBonusTime;
            // The bank cap scales with the base time, e.g. a multiplier of 2 on a 60 s turn caps
            // the bonus at 120 s.
            turnTimeBonusMax = ClientController.Instance.GameSettings.EndTurnTimeBankMultiplier * turnTime;
            return true;
        }

        public bool CanEndTurn()
        {
            // Only live games in the play phase can end turns.
            if (!GameRecorder.IsLive || !IsGameValid || !SGame.IsGameOn || SGame.GamePhase != GamePhaseT.Play)
                return false;

            // True when any current-turn player has not started ending the turn and has its UI
            // enabled.
            Func<Player, bool> canEndTurn = (p) => p.IsCurrentTurn && p.EndTurnStage == EndTurnStage.None && p.IsUiEnabled;
            return Algorithm.Count(Players, canEndTurn) > 0;
        }

        public void EndTurn(int playerIndex)
        {
            // Ignored outside live games and for non-local players.
            if (!GameRecorder.IsLive || !SGame.IsGameOn)
                return;

            Player player = GetPlayer(playerIndex);
            // Any queued input actions for this player are run before its end turn is issued.
            if (!XDebug.Verify(player != null) || !player.IsLocal)
                return;

            // If the player has clicked end turn with unsubmitted actions, cancel them
            TriggerAllPendingInputActions(playerIndex);

            if (player.IsLocal && player.IsUiEnabled)
            {
                SoftReset(SoftResetStyle.EndTurn);
            }
            // Ready marks a deliberate end of turn, as opposed to the Timer stage used by
            // checkTurnTimer.
            player.EndTurn(EndTurnStage.Ready);
        }

        public void EndTurnAll(int turn)
        {
            foreach (Player player in Players)
            {
                // Stops as soon as the turn moves past the one given, because ending one player's
                // turn can advance it.
                if (SGame.Turn != turn)
                    return;

                if (player.IsLocal && player.IsCurrentTurn)
                    player.EndTurnAll();
            }
        }

        private void checkTurnTimerPaused() // To be called when the game state updates
        {
            // Tracks two independent pause clocks, each only while the current player has a turn
            // timer.
            if (!HasTurnTimer(SGame.CurrentPlayerIdx))
                return;

            bool turnTimerPaused = false;

            bool hasNonActivePlayerAction = false;
            // Outside the normal play phase, the clock pauses while any player other than the
            // current one still has an action to take.
            if (SGame.IsGameOn && !SGame.IsNormalPlayGamePhase)
            {
                foreach (SPlayer player in SGame.players)
                {
                    if (!player.IsCurrentTurn && SGame.CanPerformAnyAction(player.Index))
                    {
                        hasNonActivePlayerAction = true;
                        break;
                    }
                }
            }
            turnTimerPaused |= hasNonActivePlayerAction;

            // This will stop the non-disconnect-related pause timer. If needed, keep
            // track of this time locally and transfer it to the disconnect timer when
            // we lose a connection.
            bool endTurnPaused = turnTimerPausedTimestamp != DateTime.MinValue;
            // When a decision pause ends its duration is added to the total; when one begins its
            // start is stamped.
            if (endTurnPaused && !turnTimerPaused)
            {
                endTurnPauseTime += (DateTime.UtcNow - turnTimerPausedTimestamp);
                turnTimerPausedTimestamp = DateTime.MinValue;
            }
            else if (!endTurnPaused && turnTimerPaused)
            {
                turnTimerPausedTimestamp = DateTime.UtcNow;
            }

            bool anySelfDisconnected = false;
            // Any current-turn player being disconnected pauses the clock, whoever it is.
            foreach (Player player in players)
            {
                if (player.IsCurrentTurn && !player.IsConnected)
                {
                    // For now we don't keep track of the amount of time each player
                    // has actually been disconnected and just pause the timer regardless
                    // of who is disconnected.
                    anySelfDisconnected = true;
                    break;
                }
            }

            bool selfDisconnected = disconnectedTurnTimerTimestamp != DateTime.MinValue;
            // When the disconnect pause closes, its duration is added and the total is capped,
            // e.g. 25 s stored plus 10 s with a 30 s cap gives 30.
            if (selfDisconnected && !anySelfDisconnected)
            {
                disconnectedEndTurnPauseTime += (DateTime.UtcNow - disconnectedTurnTimerTimestamp);
                disconnectedEndTurnPauseTime = XMath.Min(disconnectedEndTurnPauseTime, ClientController.Instance.GameSettings.DisconnectedEndTurnPauseTimeMax);
                disconnectedTurnTimerTimestamp = DateTime.MinValue;
            }
            else if (!selfDisconnected && anySelfDisconnected)
            {
                disconnectedTurnTimerTimestamp = DateTime.UtcNow;
            }
        }
        #endregion // End game functions

        public void RaiseOnBurned(Player player, Card card)
        {
            // Listeners receive the card's burn data, then the tutorial and the hints are told.
            if (OnBurnedEvent != null)
            {
                OnBurnedEvent(this, new BurnEventArgs(player, card.CardData.burn));
            }

            TutorialController.OnBurnEnd(player, card);
            Hints.OnBurned();
        }

        public void BeginSloMo()
        {
            beginSloMo = true;
            beginSloMoTime = Time.time;
        }

        private void updateSloMo()
        {
            if (beginSloMo)
            {
                // Eases the time scale from 1 to 0.5 over 0.1 s of Time.time, e.g. 0.05 s in gives
                // factor 0.5 and a scale of 0.75; at factor 1 the ramp stops at exactly 0.5.
                float sloMoLerpInSpeed = 0.1f;
                float factor = XMath.Clamp((Time.time - beginSloMoTime) / sloMoLerpInSpeed, 0, 1);
                TimeScale = Mathf.Lerp(1f, 0.5f, factor);
                if (factor >= 1f)
                {
                    beginSloMo = false;
                    beginSloMoTime = 0;
                    TimeScale = 0.5f;
                }
            }
        }

        public void OnEndGame(int winnerIndex)
        {
            // Ends the game in order: music, UI reset, end-of-turn state, child handlers, client,
            // tutorial, the win/lose screen, metrics, then the recorder.
            updateMusicMode (true);
            SoftReset(SoftResetStyle.EndGame);
            OnEndTurn();

            gameObject.ExecuteInChildren(null, (IEndGameHandler x, BaseEventData y) => x.OnEndGame(winnerIndex));

            ClientController.Instance.OnGameEnd();
            TutorialController.OnEndGame();

            if (XDebug.Verify(WinLoseController != null))
                WinLoseController.WinLose(winnerIndex);

            Metrics.EndGame(SGame, winnerIndex);
            GameRecorder.Instance.Reset(); // Save off history
        }

        /// <summary>
        /// Records whether the players sharing this player's controller want to play again
        /// and reports the count to the win/lose screen. Does nothing if the game is not valid
        /// </summary>
        public void PlayAgain(int playerIndex, bool value)
        {
            // Sets or clears the bits of every setup player sharing this player's controller, e.g.
            // one controller owning players 0 and 1 sets 0b11, then the count goes to the win/lose
            // screen.
            if (!XDebug.Verify(IsGameValid))
                return;

            // Its easier to work in terms of controller rather than player in the logic below
            GameSetup setup = GameSetup;
            if (!XDebug.Verify(setup != null && setup.players != null && playerIndex < setup.players.Count))
                return;

            // Also throws if playerIndex is negative, since only the upper bound is checked.
            DBID controller = setup.players[playerIndex].controller;

            for (int ii = 0; ii < setup.players.Count; ++ii)
            {
                if (setup.players[ii].controller == controller)
                {
                    if (value)
                        playAgain |= 1u << ii;
                    else
                        playAgain &= ~(1u << ii);
                }
            }

            if (XDebug.Verify(WinLoseController != null))
                WinLoseController.HandlePlayAgain(BitMath.CountSetBits(playAgain), PlayerCount, EveryonePresent);
        }

        /// <summary>
        /// Responds to a message player choosing exit game.
        /// </summary>
        public void HandleExitGame(DBID accountId)
        {
            // Clears the rematch bits of every player this account controls; presence bits are
            // left unchanged.
            if (!IsGameValid)
                return;

            GameSetup setup = GameSetup;
            if (!XDebug.Verify(setup != null && setup.players != null))
                return;

            for (int ii = 0; ii < setup.players.Count; ++ii)
            {
                if (setup.players[ii].controller == accountId)
                    playAgain &= ~(1u << ii);
            }

            if (XDebug.Verify(WinLoseController != null))
                WinLoseController.HandlePlayAgain(BitMath.CountSetBits(playAgain), PlayerCount, EveryonePresent);
        }

        /// <summary>
        /// Does the same presentation as when the game ends, but ends the game and starts a new one
        /// </summary>
        public void Retry()
        {
            // The mission guid is read now because the exit callback runs after this state is
            // gone.
            GUID puzzleGuid = SGame.GameSetup.MissionGuid;
            // Winner index 1 is fixed here, and unlike OnEndGame no win/lose screen is shown.
            int winnerIndex = 1;

            updateMusicMode (true);
            SoftReset(SoftResetStyle.EndGame);
            OnEndTurn();

            gameObject.ExecuteInChildren(null, (IEndGameHandler x, BaseEventData y) => x.OnEndGame(winnerIndex));

            ClientController.Instance.OnGameEnd();
            TutorialController.OnEndGame();

            Metrics.EndGame(SGame, winnerIndex);
            GameRecorder.Instance.Reset(); // Save off history

            // The same mission is started again as a puzzle game only after the server
            // acknowledges the exit.
            ClientController.Instance.SendExitGame(
                (msg, t) =>
                {
                    if (XDebug.Verify(puzzleGuid != GUID.Invalid))
                        ClientController.Instance.BeginPuzzleGame(puzzleGuid);
                }
            );
        }
        #region Prizes
        public void ReceiveReward(Rewards rewards)
        {
            // A second non-null reward merges into the stored one; otherwise whichever is non-null
            // is kept.
            if (Rewards != null && rewards != null)
            {
                Rewards.Merge(rewards);
                return;
            }

            // Only one or none of the following is non-null
            Rewards = (Rewards == null) ? rewards : Rewards;
        }

        public Rewards GetRewards()
        {
            // A new object each call: changed or completed missions come first, then the stored
            // rewards are merged in.
            Rewards ret = new Rewards();
            if (DailyMissionsProgress != null)
            {
                foreach (var missionProgress in DailyMissionsProgress)
                {
                    // If the progress has changed either during this game session or between previous sessions
                    // Then include it in the reward summary. Or if the mission got completed between previous sessions (IsComplete)
                    if (missionProgress.Value.ProgressStart != missionProgress.Value.ProgressEnd ||
                        missionProgress.Value.IsComplete)
                    {
                        ret.AddDailyMissionProgress(missionProgress.Key,
                            missionProgress.Value.ProgressStart,
                            missionProgress.Value.ProgressEnd,
                            missionProgress.Value.IsComplete);
                    }
                }
            }
            ret.Merge(Rewards);
            return ret;
        }
        #endregion //Prizes

        #region Visual History
        public void AddVisualHistory(DBID accountId, GameAction action)
        {
            if (!XDebug.Verify(VisualHistory != null))
                return;

            // The tile is built against the state from before the action.
            VisualHistory.AddTile(PreviousSGame, accountId, action);
        }
        #endregion //Visual History

        #region Rendering
        public void ScheduleForDestruction(GameObject obj)
        {
            // Requests made after the controller goes inactive are dropped, so objects are not
            // queued during a scene change.
            if (!IsActive)
                return;
            destroyQueue.Enqueue(obj);
        }

        public void ProcessDestroyQueue()
        {
            // Objects stay alive until this runs, then are destroyed in queue order.
            while (destroyQueue.Count > 0)
                Destroy(destroyQueue.Dequeue());
        }
        #endregion

        #region Drag Effects
        /// <summary>
        /// -1 means the mask has not been built yet; it is computed from the layer name on first
        /// use.
        /// </summary>
        private int dragGuideLayerMask = -1;

        public void DragScreenPosToWorldPos(Vector3 screenPos, Vector3 previousPosition,
            out Vector3 worldPos, out Vector3 worldNormal)
        {
            // These defaults are what the caller gets if the ray never meets the chosen plane.
            worldPos = Vector3.zero;
            worldNormal = Vector3.up; // Default to up for now, set below

            // Create a ray starting at the camera
            Ray ray = Camera.main.ScreenPointToRay(screenPos);
            // The ray's origin is moved to the camera's position; its direction still comes from
            // the screen point.
            ray.origin = Camera.main.transform.position;

            // Set up a layer mask for the ray to check
            if (dragGuideLayerMask == -1)
                dragGuideLayerMask = 1 << LayerMask.NameToLayer(dragGuideLayerName);

            // Get the target: drag guide if the drag point is over something with a drag guide, 
            // otherwise just a generic plane on y = 0
            RaycastHit hit;
            // Trigger colliders on the drag-guide layer count as hits; otherwise the battle mat's
            // plane is used.
            bool dragGuideHit = Physics.Raycast(ray, out hit, float.PositiveInfinity,
                dragGuideLayerMask, QueryTriggerInteraction.Collide);
            Transform target = dragGuideHit ? hit.transform : BattleMat.transform;

            // Set up the plane we'll intersect with the ray
            var plane = new Plane(target.up, target.position);

            // Increase the card's height as it moves toward its target height (or the minimum height)
            float idealDragCardHeight = dragGuideHit ? GameDatabase.UiData.CardDragHeightAboveDragGuide :
                GameDatabase.UiData.CardDragHeightAboveBattleMat;
            float distanceToPoint = plane.GetDistanceToPoint(previousPosition);
            // Rate needed to reach the ideal height in one frame, clamped to the change speed,
            // e.g. ideal 2, current 1, frame 0.02 s gives 50 per second, capped at 10, so height
            // 1.2.
            float heightDelta = (idealDragCardHeight - distanceToPoint) / Time.deltaTime;
            heightDelta = Mathf.Clamp(
                Mathf.Abs(heightDelta),
                0, GameDatabase.UiData.CardDragHeightChangeSpeed) * Mathf.Sign(heightDelta);
            float cardHeight = distanceToPoint + heightDelta * Time.deltaTime;

            // Intersect the ray with the plane (d is a one-dimensional distance from ray.origin)
            float d = 0;
            // A ray parallel to or pointing away from the plane gives no hit, and the defaults are
            // returned.
            if (!plane.Raycast(ray, out d))
                return;

            // Find a point where the dragged object would lie on this plane (its position should always
            // include its height, but we just want to work out the x- and z-coordinates for movement
            float angleWithNormal = (Vector3.Angle(ray.direction, plane.normal) - 90) * Mathf.Deg2Rad;
            // Steps back along the ray so the point sits cardHeight above the plane: at 45 degrees
            // the offset is height / sin 45, about 1.414 times the height.
            float offsetAlongY = cardHeight / Mathf.Sin(angleWithNormal);
            Vector3 newPoint = ray.GetPoint(d - offsetAlongY);

            worldPos = newPoint;
            worldNormal = plane.normal;
        }
        #endregion

        #region Teams
        private const string dragGuideLayerName = "DragGuides";
        #endregion

        /// <summary>
        /// Exit Game with no notification. Directly initiates a scene load
        /// </summary>
        public void ExitGame()
        {
            // Goes inactive before loading so no more objects are queued for destruction while the
            // scene unloads.
            IsActive = false;
            ClientController.Instance.LoadLastScene();
        }

        private void onBeforeSceneLoad(object sender, SceneLoadArgs sceneLoadArgs)
        {
            foreach (Player player in Players)
            {
                // AI players are aborted before the scene unloads.
                if (player.AI != null)
                    player.AI.Abort();
            }

            // Cancel any creature deaths that are in progress...fixes bug where creatures have weird scale and could sometimes appear on the board outside of a match.
            foreach (AnimPath path in FindObjectsOfType<AnimPath>())
            {
                // Only paths in the scene named combat are cancelled, without completing them.
                if (path.gameObject.scene.name == "combat")
                {
                    path.Cancel(false);
                }
            }
        }

        /// <summary>
        /// Calls function on each local user that has a selected card and it can respond in its current state
        /// Max 2 users. Will only execute on one user in FFA 
        /// </summary>
        public bool ForEachPlayerUntilSuccess(Func<Player, bool> action, bool respectSecondaryPlayerKeyModifier = true)
        {
            // Tries each local non-AI player able to act until one returns true. In four-player
            // games, holding Alt limits the candidates to odd-index players unless the modifier
            // check is turned off.
            foreach (Player player in Players)
            {
                if (player.IsLocal && !player.IsAi && CanPerformNormalTurnActions(player.Index))
                {
                    if (!respectSecondaryPlayerKeyModifier || !SGame.IsFourPlayer || !(Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) || player.Index % 2 != 0)
                    {
                        if (action(player))
                            return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Also requires the turn presentation to have begun and time to remain on the turn timer.
        /// </summary>
        public static bool CanPerformNormalTurnActions(int playerIndex)
        {
            // We can always for local non ai user if it has real players in its game state...
            return IsGameValid && Instance.HasTurnBegun && Instance.SGame.CanPerformNormalTurnActions(playerIndex) && Instance.GetTurnTimeRemaining() > 0;
        }

        /// <summary>
        /// Return index of the player who can currently act as the given entity.
        /// Unless TwoHeadedGiant and a player action (dis/pl/chro/ar), then it depends on the lane
        /// setup has completed
        /// </summary>
        public static int GetActiveController(IEntity entity)
        {
            // Returns -1 without an instance. In two-headed giant, player, graveyard and library
            // targets in the shared player lane resolve to one of the owner's team pair; every
            // other case returns the entity's own player.
            if (!IsInstantiated)
                return -1;

            SGame sgame = Instance.SGame;
            switch (sgame.GameMode)
            {
                case GameMode.TwoHeadedGiant:
                    {
                        switch (entity.ActionTargetType)
                        {
                            case ActionTarget.Type.Player:
                            case ActionTarget.Type.Graveyard:
                            case ActionTarget.Type.Library:
                                {
                                    if (entity.Lane != LaneConstants.PlayerLane)
                                        return entity.PlayerIdx;

                                    // Lanes are used for GameAction.PlayerDiscard, PlayerLibraryReveal, Disenchant, Play, Arm,
                                    // and Teleport, and SetControllerToPlayer.
                                    //   ChosenTargets[0].Uid = playerId;
                                    // And in teleport's SubChosenTargets[0].
                                    // In two headed mode, if A1 != A2, this will generate an extra ActionTarget for the other player.
                                    // The active local player then has the choice to decide which player to play the lane ench on
                                    // when this target is opposed against on server.
                                    int ownerTeam = sgame.GetPrimaryPlayerIndex(entity.PlayerIdx);
                                    Player player1 = GetPlayer(ownerTeam);
                                    Player player2 = GetPlayer(ownerTeam + 1);
                                    bool player1Local = player1.IsLocal && !player1.IsAi;
                                    // If only one of the pair is a local human, that one acts;
                                    // with both local, Alt picks the second player.
                                    if (!player2.IsLocal || player2.IsAi)
                                        return player1.Index;
                                    if (!player1Local)
                                        return player2.Index;
                                    if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                                        return player2.Index;
                                    return player1.Index;
                                }
                        }
                        return entity.PlayerIdx;
                    }
            }
            return entity.PlayerIdx;
        }

        /// <summary>
        /// Returns the Player that is/will be interactive in a situation where more than one player
        /// can interact with the target
        /// In two headed giant on Lane switching, returns the primary, unless the user
        /// is holding either alt.
        /// </summary>
        internal static Player getActiveController(ActionTarget.Type type, int owner, int team, int lane)
        {
            if (!IsInstantiated)
                return null;

            GameMode gameMode = Instance.SGame.GameMode;
            switch (gameMode)
            {
                case GameMode.TwoHeadedGiant:
                    {
                        // Non-lane targets fail the check and return their owner; lanes below the
                        // player lane go to player team*2, above it to team*2+1.
                        if (!XDebug.Verify(type == ActionTarget.Type.Creature || type == ActionTarget.Type.LaneEnchantment || type == ActionTarget.Type.Lane)) // Player target or lane 6, the default primary player is fine
                            return GetPlayer(owner);

                        if (lane < LaneConstants.PlayerLane) // interact with primary player
                            return GetPlayer(team * 2);
                        else if (lane > LaneConstants.PlayerLane) // interact with secondary player
                            return GetPlayer(team * 2 + 1);

                        // Lanes are used for GameAction.PlayerDiscard, PlayerLibraryReveal, Disenchant, Play, Arm,
                        // and Teleport, and SetControllerToPlayer.
                        //   ChosenTargets[0].Uid = playerId;
                        // And in teleport's SubChosenTargets[0].
                        // In two headed mode, if A1 != A2, this will generate an extra ActionTarget for the other player.
                        // The active local player then has the choice to decide which player to play the lane ench on
                        // when this target is opposed against on server.
                        int ownerTeam = team * 2; // PlayerLane means this should always be the primary player for a given owner
                        // The shared player lane follows the same local-human and Alt rules as
                        // GetActiveController; outside two-headed giant the player at index team
                        // is returned.
                        Player player1 = GetPlayer(ownerTeam);
                        Player player2 = GetPlayer(ownerTeam + 1);
                        bool player1Local = player1.IsLocal && !player1.IsAi;
                        if (!player2.IsLocal || player2.IsAi)
                            return player1;
                        if (!player1Local)
                            return player2;
                        if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt))
                            return player2;
                        return player1;
                    }
            }

            // FFA:: This may not be the correct player, but the player will be forced to cast it regardless of the targeted player
            return GetPlayer(team);
        }

        /// <summary>
        /// Returns true if the controller can control lane targets in the passed lane
        /// </summary>
        public bool CanBeControlledBy(Player player, int controller, int lane)
        {
            GameMode gameMode = SGame.GameMode;
            switch (gameMode)
            {
                case GameMode.TwoHeadedGiant:
                    {
                        // In two-headed giant the controller is a team: player 3 belongs to team
                        // 1, needs index 2 for lanes below the player lane and 3 above, and either
                        // player may use the player lane itself.
                        if (controller != player.Index / 2)
                            return false;

                        // Lane 6 is shared, so control is based on the user controlling specified relationship,
                        // Lanes <= 5 can only be controlled by a the primary player for that controller
                        // Lanes >= 7 can only be controlled by the secondary player for that controller
                        if (lane < LaneConstants.PlayerLane)
                            return player.Index == controller * 2;
                        else if (lane > LaneConstants.PlayerLane)
                            return player.Index == controller * 2 + 1;
                        return true;
                    }
            }
            // Other modes require the controller index to be the player's own.
            return controller == player.Index;
        }

        public void ChangedShadowQuality()
        {
            foreach (var team in teams)
            {
                team.ChangedShadowQuality();
            }
        }

        public void DestroyTempGraveyardCards()
        {
            foreach (Player player in Players)
                player.Graveyard.DestroyTempCards();
        }

        public void ExitGameAfterFade()
        {
            // Music and the ambient sound fade over the same time, then combat ends on the client
            // before the scene load starts.
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicController.Stop(BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
            BrisaTec.Util.GlobalSingleton<AudioData>.Instance.GameplayCombatSceneAmbient?.Stop(BrisaTec.Util.GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
            ClientController.Instance.EndCombat();
            ExitGame();
        }

        #region UI Action Buffering
        /// <summary>
        /// Per-player queues of UI actions, created lazily by the first AddPendingInputAction with
        /// one list for each player.
        /// </summary>
        List<List<Action>> playerPendingInputActions;

        /// <summary>
        /// Remove an queued action associated with this player and delegate
        /// </summary>
        public void CancelPendingInputAction(int playerIndex, Action action)
        {
            // Does nothing before any action has been queued.
            if (playerPendingInputActions != null)
            {
                if (!XDebug.Verify(playerIndex >= 0 && playerIndex < playerPendingInputActions.Count))
                    return;

                playerPendingInputActions[playerIndex].Remove(action);
            }
        }

        /// <summary>
        /// Queue an action to take place before EndTurn is submitted. Allows the UI to do things like
        /// highlight or undo actions that the user could still cancel by eg. escape
        /// </summary>
        public void AddPendingInputAction(int playerIndex, Action action)
        {
            // Re-adding a delegate removes its earlier entry and appends it again, so each
            // delegate appears once per player; delegates with the same target and method compare
            // equal.
            int ii;
            if (playerPendingInputActions == null)
            {
                playerPendingInputActions = new List<List<Action>>();
                for (ii = 0; ii < players.Count; ++ii)
                    playerPendingInputActions.Add(new List<Action>());
            }

            if (XDebug.Verify(playerPendingInputActions != null && playerIndex >= 0 && playerIndex < playerPendingInputActions.Count))
            {
                // An action was queued, but not removed or completed. Remove both!
                List<Action> pending = playerPendingInputActions[playerIndex];
                XDebug.Verify(!pending.Remove(action)); // Remove the belated action, if any
                pending.Add(action); //Queue the new one!
            }
        }

        /// <summary>
        /// Remove this delegate and perform it as a queued action
        /// </summary>
        public void TriggerPendingInputAction(int playerIndex, Action action)
        {
            // The action runs only if it was still queued, so an action already triggered or
            // cancelled does not run twice.
            if (!XDebug.Verify(action != null))
                return;

            if (XDebug.Verify(playerPendingInputActions != null && playerIndex >= 0 && playerIndex < playerPendingInputActions.Count))
            {
                if (XDebug.Verify(playerPendingInputActions[playerIndex].Remove(action)))
                    action();
            }
        }

        /// <summary>
        /// Process end of turn action buffer and trigger its delegates
        /// </summary>
        public void TriggerAllPendingInputActions(int playerIndex)
        {
            // Runs the queued actions in order and then clears them; an action must not change
            // this player's queue while it runs, since the list is being enumerated.
            if (playerPendingInputActions != null)
            {
                if (XDebug.Verify(playerPendingInputActions != null && playerIndex >= 0 && playerIndex < playerPendingInputActions.Count))
                {
                    List<Action> actions = playerPendingInputActions[playerIndex];
                    foreach (Action action in actions)
                        action();
                    actions.Clear();
                }
            }
        }
        #endregion UI Action Buffering

        /// <param name="key">Sets the key for the FX in the dictionary. For normal SoundLoops this is the sound's name</param>
        public void AddKeyedPersistentFx(string key, FxRoot fxPrefab, Entity source = null, Entity target = null, int intensity = 0)
        {
            // An empty key or a missing prefab is refused, and an existing key keeps its current
            // FX.
            if (!XDebug.Verify(!string.IsNullOrEmpty(key) && fxPrefab != null))
                return;

            if (FxLookup != null && FxLookup.ContainsKey(key))
                return;

            // Stored only if the prefab actually started playing.
            FxRoot fx = FxRoot.PlayFromPrefab(fxPrefab, new FxParams(source, target, intensity), null);
            if (XDebug.Verify(fx != null))
                FxLookup.Add(key, fx);
        }

        public void RemoveKeyedPersistentFx(string key)
        {
            if (!XDebug.Verify(!string.IsNullOrEmpty(key)))
                return;

            FxRoot fx;
            // An unknown key is ignored; a known one is removed from the lookup and its FX
            // stopped.
            if (!FxLookup.TryGetValue(key, out fx))
                return;

            FxLookup.Remove(key);
            fx.StopFx(false);
        }

        public void RemoveKeyedPersistentFx(Predicate<string> predicate)
        {
            if (!XDebug.Verify(predicate != null))
                return;

            // Matching keys are collected first, because removing from the dictionary while
            // enumerating it would throw.
            List<string> keys = null;
            foreach (var kv in FxLookup)
            {
                if (predicate(kv.Key))
                {
                    XList.GetAndCreateIfNull(ref keys);
                    keys.Add(kv.Key);
                }
            }

            if (keys != null)
            {
                foreach (var key in keys)
                {
                    FxRoot fx;
                    if (FxLookup.TryGetValue(key, out fx))
                    {
                        FxLookup.Remove(key);
                        fx.StopFx(false);
                    }
                }
            }
        }

        private void initSpecialEvents()
        {
            DateTime serverTime = ClientController.Instance.ServerTimeUtc;
            // Uses the server's UTC time, not the device clock; inside the checked window it
            // spawns the event prefab once at the origin.
            if (serverTime.Month == 3 && serverTime.Day >= 16 && serverTime.Day <= 18)
            {
                // St Patrick's Day
                GameObject prefab = BrisaTec.Util.GlobalSingleton<AssetBundleLoader>.Instance.Load<GameObject>("SpecialEvents/StPatricks/FallingClovers");
                if (XDebug.Verify(prefab != null))
                    XDebug.Verify(Instantiate(prefab, Vector3.zero, Quaternion.identity) != null);
            }
        }

        public static void TrackCard(
            int ownerIndex,
            int controllerIndex,
            IID iid,
            GUID cardGuid,
            BurnState burnState,
            CardFlags flags,
            uint revealed,
            CardTracker.TrackedZone zone = CardTracker.TrackedZone.NoChange)
        {
            // Does nothing without an instance or an assigned card tracker; zone defaults to
            // NoChange.
            if (IsInstantiated)
            {
                GameController instance = GameController.Instance;
                if (instance.CardTracker != null)
                    instance.CardTracker.TrackCard(ownerIndex, controllerIndex, iid, cardGuid, burnState, flags, revealed, zone);
            }
        }
    }

}

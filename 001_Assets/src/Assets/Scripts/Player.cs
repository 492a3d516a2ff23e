/*
 * Scene-side presentation of one player in a card game, built on the authoritative state that
 * SceneSingleton<GameController>.Instance.SGame and its SPlayer hold. Init must run first: it
 * picks the 1v1 or 2v2 zone set, wires the child components, registers the entity and fills the
 * target transforms that card animations use. Health, mana, player modifiers and the end-turn
 * stage are kept here for display, and Validate checks them against the matching SPlayer. Player
 * modifiers stack per slot as SubEntity chains. Turn ending goes from EndTurn or EndTurnAll,
 * through an optional discard card wheel, to performEndTurn, which sends a GameAction through
 * GamePerformer.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Also acts as an IEntity target, so several IEntity members return fixed values: no card,
	/// GUID.Invalid and lane -1.
	/// </summary>
	public class Player : Entity, IBeginPlayPhaseHandler, IEventSystemHandler, IEndPlayPhaseHandler, IEntity, ILinkedChildren
	{
		#region Fields

		/// <summary>
		/// Each zone comes as a 1v1 field and a 2v2 field. Init activates one of each pair and
		/// hides the other; OnDisable hides both.
		/// </summary>
		public GameObject portraitZone;
		public GameObject portraitZone2v2;
		public GameObject battlematZone;
		public GameObject battlematZone2v2;
		public GameObject handZone;
		public GameObject handZone2v2;
		public GameObject manaBarZone;
		public GameObject manaBarZone2v2;
		public GameObject pathZone;
		public GameObject pathZone2v2;
		public GameObject powerZone;
		public GameObject powerZone2v2;
		public GameObject cameraTargetZone1v1;
		public GameObject cameraTargetZone2v2;
		public GameObject worldTargetZone1v1;
		public GameObject worldTargetZone2v2;
		/// <summary>
		/// Holds the BurnHealthIndicator. Init shows it only in four-player games and hides this
		/// zone when no indicator is found under it.
		/// </summary>
		public GameObject sharedHealthIndicatorZone;
		public GameObject endTurnButtonZone1v1;
		public GameObject endTurnButtonZone2v2;

		public PartnerHandLabel handLabel;
		public NetCursor NetCursor;
		public PlayerShieldTarget PlayerShieldTarget;
		public Transform PathCardTooltipTarget;
		public Transform PathCardTooltipTarget2v2;
		public Transform PowerCardTooltipTarget;
		public Transform PowerCardTooltipTarget2v2;

		/// <summary>
		/// GameObjects of the child components that Init activates (portrait, hand, mana bubble and
		/// bar, library, graveyard, path, power), exposed through ILinkedChildren.Links.
		/// </summary>
		private List<GameObject> links = new List<GameObject>();
		/// <summary>
		/// Taken from the end turn button's children in Init; SetDecisionTimer and
		/// CancelDecisionTimer drive it.
		/// </summary>
		private GameTimer decisionTimer;

		private IID iid;
		private int index;
		private PlayerSetup setupData;

		/// <summary>
		/// Backing value of the shared team health. Only the team's primary player's copy is read
		/// or written through CurHealth.
		/// </summary>
		private int curHealth;
		/// <summary>
		/// Indexed by (int)ManaType, with ManaType.cnt entries from Init. UpdateMana and
		/// PayManaCost replace the array reference rather than copying values into it.
		/// </summary>
		private int[] mana;
		private int[] manaTemporary;
		/// <summary>
		/// Gem count per mana type. Validate compares each entry with SPlayer.GetMaxMana.
		/// </summary>
		private int[] manaGems;

		private SAbilities abilities = new SAbilities();

		private Portrait portrait;
		private ManaBarBase manaBar;
		private ManaBubble manaBubble;
		private Hand hand;
		private Library library;
		private Graveyard graveyard;
		/// <summary>
		/// Sorted by SlotIndex in Init, so slot i sits at array index i.
		/// </summary>
		private PlayerModifierSlot[] playerModifierSlots;
		/// <summary>
		/// Top modifier of each slot's stack, or null. Lower modifiers hang off the top one through
		/// SubEntity.
		/// </summary>
		private PlayerModifier[] playerModifiers;
		private PathObject path;
		private PowerObject power;
		private Emote emoteControl;
		private HandButton handButton;
		private Transform drawTarget;
		private Transform drawRevealTarget;
		private CardTarget burnTarget;
		private CardTarget castTarget;
		private Transform sideTarget;
		private Transform sideCenterTarget;
		private Transform banishTarget;
		private Transform depletionTarget;
		private Transform banishLibraryCardTarget;
		private Transform combatPreviewTarget;
		private Transform addToHandTarget;
		private BurnHealthIndicator burnHealthIndicator;

		[NonSerialized]
		private MeshRenderer combatPreviewSymbol;

		[NonSerialized]
		private TypogenicText combatPreviewText;

		/// <summary>
		/// Frame number of the last HideCombatPreview call. A preview re-shown in that same frame
		/// skips its show animation.
		/// </summary>
		[NonSerialized]
		private int combatPreviewDisableFrame;

		/// <summary>
		/// Used during library card transfer opperations to record the current targeted library card.
		/// </summary>
		[NonSerialized]
		private Dictionary<Card, ActionTarget> libraryCardTargets;

		#endregion

		#region Properties

		/// <summary>
		/// Resolves the player whose turn SGame records as current; it is not the local player.
		/// </summary>
		public static Player Current { get { return GameController.GetPlayer(SceneSingleton<GameController>.Instance.SGame.curPlayerIdx); } }
		public override IEntity IEntity { get { return this; } }

		public IID Iid { get { return iid; } }
		public DBID AccountId { get { return setupData.id; } }
		public string Desc { get { return $"Player [{Name} (Index:{Index} IID:{Iid})]"; } }
		public int PlayerIdx { get { return index; } } // synonymous with Index
		public bool HasCard { get { return false; } }
		public BaseCard Card { get { return null; } }
		public GUID CardGuid { get { return GUID.Invalid; } }
		public CardData CardData { get { return MTSingleton<CardDatabase>.Instance.PlayerCardData; } } // SCard has PlayerCardData, but Player does not, so just return the real thing
		public int Lane { get { return -1; } }
		public SAbilities Abilities { get { return abilities; } }
		public EndTurnButton endTurnButton { get; private set; }

		public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Player; } }
		public ActionTarget BuildActionTarget() { return ActionTarget.BuildPlayer(this); }
		public MonoBehaviour ToMonoBehaviour() { return this; }
		public Transform Transform { get { return transform; } }

		public int[] Mana { get { return mana; } }
		public int[] ManaGems { get { return manaGems; } }
		public AI AI { get; private set; }

		public List<GameObject> Links { get { return links; } }

		public int Index { get { return index; } }

		public int TeamIndex { get { return SceneSingleton<GameController>.Instance.SGame.GetTeamIndex(index); } }
		public Team Team { get { return SceneSingleton<GameController>.Instance.Teams[TeamIndex]; } }
		public Team EnemyTeam
		{
			get
			{
				var teams = SceneSingleton<GameController>.Instance.Teams;
				// Two-team assumption: team index 0 maps to 1, and any other index maps to 0.
				int index = (TeamIndex == 0) ? 1 : 0;
				return teams[index];
			}
		}
		public PlayerSetup SetupData { get { return setupData; } }
		public string Name { get { return SetupData.name; } }

		public bool IsOnFrontTeam { get { return Team.Lanes.Front; } }
		public bool IsFrontPlayer { get { return SceneSingleton<GameController>.Instance.FrontPlayerIdx == Index; } }
		public bool IsBackPlayer { get { return Hand != null && Hand.back; } }
		public Player Opposite { get { return GameController.GetPlayer(SceneSingleton<GameController>.Instance.GetOppositePlayerIndex(Index)); } }
		public bool IsAi { get; private set; }
		public bool IsLocal { get; private set; }
		/// <summary>
		/// A player counts as a mob either when its account id says so or when its setup names a
		/// valid mob GUID.
		/// </summary>
		public bool IsMob { get { return AccountId.IsMob || (SetupData != null && SetupData.mobGuid != GUID.Invalid); } }
		public bool IsCurrentTurn { get { return SceneSingleton<GameController>.Instance.IsPlayersTurn(Index); } }

		public EndTurnStage EndTurnStage { get; set; }
		/// <summary>
		/// Relies on the enum order: any stage at or beyond Ready, such as Soft or Hard when they
		/// compare higher, counts as ready.
		/// </summary>
		public bool EndTurnReady { get { return EndTurnStage >= EndTurnStage.Ready; } }

		/// <summary>
		/// Reads the shared team pool, so both 2v2 partners report alive or dead together.
		/// </summary>
		public bool IsAlive { get { return CurHealth > 0; } }
		public bool IsConnected { get; private set; }
		public DateTime DisconnectTimestamp { get; private set; }

		/// <summary>
		/// Extra time to add to the current turn in seconds
		/// </summary>
		public float EndTurnBonusTime {	get; set; }
		/// <summary>
		/// Amount of time till disconnect grace period runs out and the player will no longer be able to reconnect.
		/// (0 - disconnectGracePeriod)
		/// </summary>
		public float DisconnectedGracePeriodRemaining { get; set; }

		public Portrait Portrait { get { return portrait; } }
		public BaseHand Hand { get { return hand; } }
		public ManaBarBase ManaBar { get { return manaBar; } }
		public ManaBubble ManaBubble { get { return manaBubble; } }
		public Library Library { get { return library; } }
		public Graveyard Graveyard { get { return graveyard; } }
		public PlayerModifierSlot[] PlayerModifierSlots { get { return playerModifierSlots; } }
		public PathObject Path { get { return path; } }
		public PowerObject Power { get { return power; } }
		public Emote EmoteControl { get { return emoteControl; } }
		public HandButton HandButton { get { return handButton; } }
		public PartnerHandLabel PartnerHandLabel { get { return handLabel; } }

		public TypogenicText EmoteText { get { return (emoteControl != null) ? emoteControl.EmoteText : null; } }
		public XPanel AltEmotePanel { get { return (emoteControl != null) ? emoteControl.AltPanel : null; } }

		public FxRoot TurnIndicatorFx { get { return portrait != null ? portrait.TurnIndicatorFx : null; } }

		public Transform DrawTarget { get { return drawTarget; } }
		public Transform InitialDrawTarget { get; private set; }
		public Transform DrawRevealTarget { get { return drawRevealTarget; } }
		public CardTarget BurnTarget { get { return burnTarget; } }
		public CardTarget CastTarget { get { return castTarget; } }
		public Transform SideTarget { get { return sideTarget; } }
		public Transform SideCenterTarget { get { return sideCenterTarget; } }
		public Transform BanishTarget { get { return banishTarget; } }
		public Transform DepletionTarget { get { return depletionTarget; } }
		public Transform BanishLibraryCardTarget { get { return banishLibraryCardTarget; } }
		public Transform CombatPreviewTarget { get { return combatPreviewTarget; } }
		public Transform AddToHandTarget { get { return addToHandTarget; } }
		public BurnHealthIndicator BurnHealthIndicator { get { return burnHealthIndicator; } }

		public SelectionController SelectionController { get; private set; }

		/// <summary>
		/// Both flag sets are computed from the abilities against the shared player card data on
		/// each access; nothing is cached.
		/// </summary>
		public SCardAbility.Flags AbilityFlags { get { return Abilities.GetAbilityFlags(MTSingleton<CardDatabase>.Instance.PlayerCardData); } }
		public CardEffectFlagSet EffectFlags { get { return Abilities.GetEffectFlags(MTSingleton<CardDatabase>.Instance.PlayerCardData); } }
		public bool IsHandRevealed { get { return EffectFlags.HasFlags(CardEffectFlag.HandRevealed); } }

		/// <summary>
		/// Used during library card transfer operations to record the current targeted library card.
		/// </summary>
		public Dictionary<Card, ActionTarget> LibraryCardTargets { get { return libraryCardTargets; } set { libraryCardTargets = value; } }
		public PlayerModifier[] PlayerModifiers { get { return playerModifiers; } }

		#endregion

		#region Methods

		/// <summary>
		/// Must run before any other member is used: it sets the identity, registers the entity,
		/// builds the mana arrays and locates the scene components. Most missing components only
		/// fail an XDebug.Verify and leave their field null, so later calls that use that field can
		/// fail.
		/// </summary>
		public void Init(GameSetup gameSetup,
		                 IID iid,
		                 int index,
		                 PlayerSetup setupData,
		                 bool isAi,
		                 bool isLocal,
		                 IID playerModifierSlotStartIid,
		                 IID libraryIid,
		                 IID graveyardIid,
		                 int curHealth,
		                 int cardsInLibrary)
		{
			this.iid = iid;
			this.index = index;
			this.setupData = setupData;
			// An AI flag on a remote player is dropped here.
			IsAi = isAi && isLocal; // only local players can have AI
			IsLocal = isLocal;
			SelectionController = new SelectionController(this);

			// Registration must happen before CurHealth is set, because CurHealth may look up the
			// partner player through GameController.
			GameController.AddEntity(this);

			CurHealth = curHealth;

			mana = new int[(int)ManaType.cnt];
			manaGems = new int[(int)ManaType.cnt];

			/* Parent Hierarchy:
				Player:PortraitZone
				Player:BattlematZone
				Player:HandZone
				Player:ManaBarZone
				Player:PathZone
				Player:PowerZone
				Player:CameraTargetZone
				Player:WorldTargetZone
				Player:EndTurnButtonZone
			*/

			GameObject portraitZone_, battlematZone_, handZone_, manaBarZone_, pathZone_, powerZone_, cameraTargetZone_, worldTargetZone_, endTurnButtonZone_;
			// Each pair is handled the same way: take the variant for this mode and deactivate the
			// other one, unless both fields point at the same object.
			if (gameSetup.IsFourPlayer)
			{
				portraitZone_ = this.portraitZone2v2;
				if (portraitZone != null && portraitZone != portraitZone_) portraitZone.gameObject.SetActive(false);

				battlematZone_ = this.battlematZone2v2;
				if (battlematZone != null && battlematZone != battlematZone_) battlematZone.SetActive(false);

				handZone_ = this.handZone2v2;
				if (handZone != null && handZone != handZone_) handZone.SetActive(false);

				manaBarZone_ = this.manaBarZone2v2;
				if (manaBarZone != null && manaBarZone != manaBarZone_) manaBarZone.SetActive(false);

				pathZone_ = this.pathZone2v2;
				if (pathZone != null && pathZone != pathZone_) pathZone.SetActive(false);

				powerZone_ = this.powerZone2v2;
				if (powerZone != null && powerZone != powerZone_) powerZone.gameObject.SetActive(false);

				cameraTargetZone_ = this.cameraTargetZone2v2;
				if (cameraTargetZone1v1 != null && cameraTargetZone1v1 != cameraTargetZone_) cameraTargetZone1v1.SetActive(false);

				worldTargetZone_ = this.worldTargetZone2v2;
				if (worldTargetZone1v1 != null && worldTargetZone1v1 != worldTargetZone_) worldTargetZone1v1.SetActive(false);

				endTurnButtonZone_ = this.endTurnButtonZone2v2;
				if (endTurnButtonZone1v1 != null && endTurnButtonZone1v1 != endTurnButtonZone_) endTurnButtonZone1v1.SetActive(false);
			}
			else
			{
				portraitZone_ = this.portraitZone;
				if (portraitZone2v2 != null && portraitZone2v2 != portraitZone_) portraitZone2v2.SetActive(false);

				battlematZone_ = this.battlematZone;
				if (battlematZone2v2 != null && battlematZone2v2 != battlematZone_) battlematZone2v2.SetActive(false);

				handZone_ = this.handZone;
				if (handZone2v2 != null && handZone2v2 != handZone_) handZone2v2.SetActive(false);

				manaBarZone_ = this.manaBarZone;
				if (manaBarZone2v2 != null && manaBarZone2v2 != manaBarZone_) manaBarZone2v2.SetActive(false);

				pathZone_ = this.pathZone;
				if (pathZone2v2 != null && pathZone2v2 != pathZone_) pathZone2v2.SetActive(false);

				powerZone_ = this.powerZone;
				if (powerZone2v2 != null && powerZone2v2 != powerZone_) powerZone2v2.SetActive(false);

				cameraTargetZone_ = this.cameraTargetZone1v1;
				if (cameraTargetZone2v2 != null && cameraTargetZone2v2 != cameraTargetZone_) cameraTargetZone2v2.SetActive(false);

				worldTargetZone_ = this.worldTargetZone1v1;
				if (worldTargetZone2v2 != null && worldTargetZone2v2 != worldTargetZone_) worldTargetZone2v2.SetActive(false);

				endTurnButtonZone_ = this.endTurnButtonZone1v1;
				if (endTurnButtonZone2v2 != null && endTurnButtonZone2v2 != endTurnButtonZone_) endTurnButtonZone2v2.SetActive(false);
			}

			// The portrait zone also carries the combat preview anchor, the modifier slots, the
			// emote control and the hand button.
			if (XDebug.Verify(portraitZone_ != null))
			{
				if (XDebug.Verify((portrait = portraitZone_.GetComponentInChildrenCreateProxies<Portrait>()) != null))
				{
					portraitZone_.gameObject.SetActive(true);
					links.Add(portrait.gameObject);
					portrait.Init(this);

					XDebug.Verify((combatPreviewTarget = portraitZone_.transform.Find("CombatPreviewTarget")) != null);
				}

				// The zone must contain exactly PlayerModifiersMax slots. Otherwise no slot is
				// sorted or initialised.
				if (XDebug.Verify((playerModifierSlots = portraitZone_.GetComponentsInChildrenCreateProxies<PlayerModifierSlot>()) != null && playerModifierSlots.Length == PlayerModifiersMax))
				{
					// The sort makes slot order independent of scene hierarchy order. The Verify
					// inside the loop then requires indices 0..n-1 with no gaps.
					Array.Sort(playerModifierSlots, (a, b) => a.SlotIndex.CompareTo(b.SlotIndex));
					for (int i = 0; i < playerModifierSlots.Length; i++)
					{
						XDebug.Verify(playerModifierSlots[i].SlotIndex == i);
						// Slot IIDs are consecutive from the start IID. For example, a start value
						// of 100 with three slots gives 100, 101 and 102.
						PlayerModifierSlots[i].Initialize(new IID((uint)(playerModifierSlotStartIid.value + i)), index);
					}
				}

				emoteControl = portraitZone_.GetComponentInChildrenCreateProxies<Emote>();
				handButton = portraitZone_.GetComponentInChildrenCreateProxies<HandButton>();

				// The local player's hand button is hidden; only other players' portraits keep it.
				if (handButton != null && IsLocal)
				{
					handButton.gameObject.SetActive(false);
				}

				// Allocated only when the portrait zone exists. Modifier methods depend on this
				// array being non-null.
				playerModifiers = new PlayerModifier[this.PlayerModifiersMax];
			}

			if (XDebug.Verify(handZone_ != null))
			{
				if (XDebug.Verify((hand = handZone_.GetComponentInChildrenCreateProxies<Hand>()) != null))
				{
					// Right side players in 4 player game should have a partner hand
					var isPartnerHand = false;
					// Players index/2 share a pair. For example, with front player 0, index 1
					// gives 1/2 = 0 = 0/2 and differs from 0, so it gets a partner hand; index 2
					// gives 1, so it does not.
					if (gameSetup.IsFourPlayer && (SceneSingleton<GameController>.Instance.FrontPlayerIdx / 2) == (index / 2) && index != SceneSingleton<GameController>.Instance.FrontPlayerIdx)
					{
						isPartnerHand = true;
					}

					hand.gameObject.SetActive(true);
					links.Add(hand.gameObject);

					hand.Init(this, isPartnerHand);
				}
			}

			if (sharedHealthIndicatorZone != null)
			{
				burnHealthIndicator = sharedHealthIndicatorZone.GetComponentInChildrenCreateProxies<BurnHealthIndicator>();
				if (burnHealthIndicator != null)
				{
					burnHealthIndicator.gameObject.SetActive(gameSetup.IsFourPlayer);
					// Initialised from CurHealth, which in 2v2 may already be the partner's shared
					// value.
					burnHealthIndicator.Init(CurHealth);
				}
				else
				{
					sharedHealthIndicatorZone.SetActive(false);
					burnHealthIndicator = null;
				}
			}

			if (XDebug.Verify(manaBarZone_ != null))
			{
				if (XDebug.Verify((manaBubble = manaBarZone_.GetComponentInChildrenCreateProxies<ManaBubble>()) != null))
				{
					manaBubble.gameObject.SetActive(true);
					links.Add(manaBubble.gameObject);
				}

				if (XDebug.Verify((manaBar = manaBarZone_.GetComponentInChildrenCreateProxies<ManaBarBase>()) != null))
				{
					manaBar.gameObject.SetActive(true);
					links.Add(manaBar.gameObject);
					manaBar.Init(this);
				}
			}

			if (XDebug.Verify(battlematZone_ != null))
			{
				battlematZone_.SetActive(true);

				if (XDebug.Verify((library = battlematZone_.GetComponentInChildrenCreateProxies<Library>()) != null))
				{
					library.gameObject.SetActive(true);
					links.Add(library.gameObject);
					library.Init(this, libraryIid, cardsInLibrary);
				}

				if (XDebug.Verify((graveyard = battlematZone_.GetComponentInChildrenCreateProxies<Graveyard>()) != null))
				{
					graveyard.gameObject.SetActive(true);
					links.Add(graveyard.gameObject);
					graveyard.Init(this, graveyardIid);
				}
			}

			if (XDebug.Verify(pathZone_ != null))
			{
				pathZone_.SetActive(true);

				if (XDebug.Verify((path = pathZone_.GetComponentInChildrenCreateProxies<PathObject>()) != null))
				{
					path.gameObject.SetActive(true);
					links.Add(path.gameObject);
				}
			}

			if (XDebug.Verify(powerZone_ != null))
			{
				powerZone_.SetActive(true);

				if (XDebug.Verify((power = powerZone_.GetComponentInChildrenCreateProxies<PowerObject>()) != null))
				{
					power.gameObject.SetActive(true);
					links.Add(power.gameObject);
				}
			}

			// Camera-space targets are looked up first. The world target zone below fills only the
			// targets still null, so a target present in both zones comes from the camera zone.
			if (cameraTargetZone_ != null)
			{
				cameraTargetZone_.SetActive(true);

				drawTarget = cameraTargetZone_.transform.Find("DrawTarget");
				InitialDrawTarget = cameraTargetZone_.transform.Find("InitialDrawTarget");
				drawRevealTarget = cameraTargetZone_.transform.Find("DrawRevealTarget");
				// findChild returns a CardTarget on the named child or below it, rather than the
				// bare Transform.
				burnTarget = findChild<CardTarget>(cameraTargetZone_, "BurnTarget");
				castTarget = findChild<CardTarget>(cameraTargetZone_, "CastTarget");
				sideTarget = cameraTargetZone_.transform.Find("SideTarget");
				sideCenterTarget = cameraTargetZone_.transform.Find("SideCenterTarget");
				banishTarget = cameraTargetZone_.transform.Find("BanishTarget");
				banishLibraryCardTarget = cameraTargetZone_.transform.Find("BanishLibraryCardTarget");
				addToHandTarget = cameraTargetZone_.transform.Find("AddToHandTarget");
				depletionTarget = cameraTargetZone_.transform.Find("DepletionTarget");
			}

			if (worldTargetZone_ != null)
			{
				worldTargetZone_.SetActive(true);

				// For example, when the camera zone has a BurnTarget but no DrawTarget, BurnTarget
				// stays the camera one and DrawTarget comes from this zone.
				drawTarget = drawTarget != null ? drawTarget : worldTargetZone_.transform.Find("DrawTarget");
				InitialDrawTarget = InitialDrawTarget != null ? InitialDrawTarget : worldTargetZone_.transform.Find("InitialDrawTarget");
				drawRevealTarget = drawRevealTarget != null ? drawRevealTarget : worldTargetZone_.transform.Find("DrawRevealTarget");
				burnTarget = burnTarget != null ? burnTarget : findChild<CardTarget>(worldTargetZone_, "BurnTarget");
				castTarget = castTarget != null ? castTarget : findChild<CardTarget>(worldTargetZone_, "CastTarget");
				sideTarget = sideTarget != null ? sideTarget : worldTargetZone_.transform.Find("SideTarget");
				sideCenterTarget = sideCenterTarget != null ? sideCenterTarget : worldTargetZone_.transform.Find("SideCenterTarget");
				banishTarget = banishTarget != null ? banishTarget : worldTargetZone_.transform.Find("BanishTarget");
				banishLibraryCardTarget = banishLibraryCardTarget != null ? banishLibraryCardTarget : worldTargetZone_.transform.Find("BanishLibraryCardTarget");
				addToHandTarget = addToHandTarget != null ? addToHandTarget : worldTargetZone_.transform.Find("AddToHandTarget");
				depletionTarget = depletionTarget != null ? depletionTarget : worldTargetZone_.transform.Find("DepletionTarget");
			}

			if (endTurnButtonZone_ != null)
			{
				if (XDebug.Verify((endTurnButton = endTurnButtonZone_.GetComponentInChildrenCreateProxies<EndTurnButton>()) != null))
				{
					endTurnButtonZone_.gameObject.SetActive(true);
					endTurnButton.gameObject.SetActive(true);
					endTurnButton.Init(this);
					decisionTimer = endTurnButton.gameObject.GetComponentInChildrenCreateProxies<GameTimer>();
				}
			}

			// After both zones are searched, these targets must exist in at least one of them.
			// castTarget and InitialDrawTarget are not checked.
			XDebug.Verify(drawTarget != null);
			XDebug.Verify(drawRevealTarget != null);
			XDebug.Verify(burnTarget != null);
			XDebug.Verify(sideTarget != null);
			XDebug.Verify(sideCenterTarget != null);
			XDebug.Verify(banishTarget != null);
			XDebug.Verify(banishLibraryCardTarget != null);
			XDebug.Verify(addToHandTarget != null);
			XDebug.Verify(depletionTarget != null);

			if (XDebug.Verify(PlayerShieldTarget != null))
			{
				PlayerShieldTarget.Init();
			}

			if(XDebug.Verify(EmoteControl != null))
			{
				EmoteControl.Init(this);
			}
			if(handLabel != null)
			{
				handLabel.Init(this);
			}

			// The AI component is optional on the GameObject and is set up last, after every other
			// component it might read.
			AI = GetComponent<AI>();
			if (AI != null)
				AI.Init();
		}

		/// <summary>
		/// Returns null when the parent or the named child is missing. Transform.Find looks at
		/// direct children or a slash path, and GetComponentInChildren also checks the child
		/// itself.
		/// </summary>
		private T findChild<T>(GameObject parent, string name) where T : class
		{
			if (parent == null)
			{
				return null;
			}

			var child = parent.transform.Find(name);
			if (child == null)
			{
				return null;
			}

			return child.GetComponentInChildren<T>();
		}

		/// <summary>
		/// Hides every zone of both layouts and the shared health zone, whichever set Init
		/// activated.
		/// </summary>
		public void OnDisable()
		{
			if (portraitZone != null) portraitZone.SetActive(false);
			if (portraitZone2v2 != null) portraitZone2v2.SetActive(false);
			if (battlematZone != null) battlematZone.SetActive(false);
			if (battlematZone2v2 != null) battlematZone2v2.SetActive(false);
			if (handZone != null) handZone.SetActive(false);
			if (handZone2v2 != null) handZone2v2.SetActive(false);
			if (manaBarZone != null) manaBarZone.SetActive(false);
			if (manaBarZone2v2 != null) manaBarZone2v2.SetActive(false);
			if (pathZone != null) pathZone.SetActive(false);
			if (pathZone2v2 != null) pathZone2v2.SetActive(false);
			if (powerZone != null) powerZone.SetActive(false);
			if (powerZone2v2 != null) powerZone2v2.SetActive(false);
			if (cameraTargetZone1v1 != null) cameraTargetZone1v1.SetActive(false);
			if (cameraTargetZone2v2 != null) cameraTargetZone2v2.SetActive(false);
			if (worldTargetZone1v1 != null) worldTargetZone1v1.SetActive(false);
			if (worldTargetZone2v2 != null) worldTargetZone2v2.SetActive(false);
			if (endTurnButtonZone1v1 != null) endTurnButtonZone1v1.SetActive(false);
			if (endTurnButtonZone2v2 != null) endTurnButtonZone2v2.SetActive(false);
			if (sharedHealthIndicatorZone != null) sharedHealthIndicatorZone.SetActive(false);
		}

		/// <summary>
		/// True only for the live game of a local human player with a started SGame; replays and
		/// AI-controlled players return false.
		/// </summary>
		public bool IsUiEnabled
		{
			get
			{
				if (SceneSingleton<GameController>.Instance.SGame == null)
					return false;
				if (!SceneSingleton<GameController>.Instance.IsGameStarted)
					return false;
				if (!GameRecorder.IsLive) // live...or more specifically, not replay
					return false;
				if (!IsLocal || IsAi)
					return false;
				return true;
			}
		}

		/// <summary>
		/// Differs from IsUiEnabled in replays: UI is shown but not enabled there. Outside replay
		/// it needs the same live, local, non-AI conditions.
		/// </summary>
		public bool IsUiVisible
		{
			get
			{
				if (SceneSingleton<GameController>.Instance.SGame == null)
					return false;
				if (!SceneSingleton<GameController>.Instance.IsGameStarted)
					return false;
				if (GameRecorder.IsReplay) // replay...or more specifically, not live
					return true;
				if (!GameRecorder.IsLive)
					return false;
				if (!IsLocal || IsAi)
					return false;
				return true;
			}
		}

		/// <summary>
		/// NB: All players in a team share a single single health pool. (2v2)
		/// Returns the health of player if they are the primary player in their team(or solo player). 
		/// Returns the health of their parnter otherwise.
		/// </summary>
		/// <value>The current health.</value>
		public int CurHealth
		{
			get
			{
				// For example, if GetPrimaryPlayerIndex returns 2 for player 3, player 3 reads and
				// writes player 2's curHealth field. Player 3's own field is left untouched.
				int primaryIndex = SceneSingleton<GameController>.Instance.SGame.GetPrimaryPlayerIndex(Index);
				if (primaryIndex == Index)
					return curHealth;
				else
					return GameController.GetPlayer(primaryIndex).curHealth;
			}
			set
			{
				int primaryIndex = SceneSingleton<GameController>.Instance.SGame.GetPrimaryPlayerIndex(Index);
				if (primaryIndex == Index)
					curHealth = value;
				else
					GameController.GetPlayer(primaryIndex).curHealth = value;
			}
		}

		/// <summary>
		/// Returns the top modifier of the slot, or null for an out-of-range index.
		/// </summary>
		public PlayerModifier GetPlayerModifier(int index)
		{
			if(PlayerModifiers.IsValidIdx(index))
				return PlayerModifiers[index];

			return null;
		}

		public PlayerModifierSlot GetPlayerModifierSlot(int index)
		{
			if(PlayerModifierSlots.IsValidIdx(index))
				return PlayerModifierSlots[index];

			return null;
		}

		/// <summary>
		/// Pushes a new modifier on top of the slot's stack. Invalid IIDs clear the slot instead.
		/// Returns the new modifier, or null when nothing was created.
		/// </summary>
		public PlayerModifier SetPlayerModifier(IID iid, IID scardIid, int index, bool isPresenting = false)
		{
			PlayerModifier playerModifier = null;
			if (XDebug.Verify(PlayerModifiers != null && PlayerModifierSlots != null && PlayerModifiers.IsValidIdx(index) && PlayerModifierSlots.IsValidIdx(index)))
			{
				var slot = PlayerModifierSlots[index];
				var playerModifierAtSlot = PlayerModifiers[index];

				if (scardIid.IsValid && iid.IsValid)
				{
					var baseCard = SceneSingleton<GameController>.Instance.GetObject<BaseCard>(scardIid);

					if (XDebug.Verify(baseCard != null))
					{
						// The new modifier is instantiated under the slot. Its SubEntity is set to
						// the previous top, which makes the old top the next element in the chain.
						playerModifier = GameObject.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.PlayerModifier, slot.transform, false);
						playerModifier.Init(this, iid, baseCard, PlayerModifierSlots[index], index, isPresenting);

						// The slot is cleared first because the other SetPlayerModifier overload
						// only assigns into an empty slot.
						PlayerModifiers[index] = null;
						playerModifier.SubEntity = playerModifierAtSlot;
						SetPlayerModifier(playerModifier, index);

						// The displaced modifier stays under the slot but is deactivated and moved
						// to the end. The new top, placed as first sibling, is the only one shown.
						if (playerModifierAtSlot != null && playerModifierAtSlot.ExistsInScene())
						{
							playerModifierAtSlot.Index = slot.SlotIndex;
							playerModifierAtSlot.transform.SetParent(slot.transform, false);
							playerModifierAtSlot.transform.localPosition = Vector3.zero;
							playerModifierAtSlot.transform.localScale = Vector3.one;
							playerModifierAtSlot.transform.SetAsLastSibling();
							playerModifierAtSlot.SetActive(false);
						}

						var card = baseCard as Card;
						// Cards that are not a Card (a plain BaseCard) are tracked as Unburnable.
						var burnState = BurnState.Unburnable;
						if (card != null)
						{
							burnState = card.BurnState;
						}
						GameController.TrackCard(baseCard.OwnerIndex, Index, scardIid, baseCard.CardGuid, burnState, baseCard.CardFlags, SceneSingleton<GameController>.Instance.SGame.AllPlayersRevealedFlags, CardTracker.TrackedZone.InPlay);
					}
				}
				else
				{
					// Clearing is expected only when the slot already holds no modifier.
					XDebug.Verify(playerModifierAtSlot == null);

					SetPlayerModifier(null, index);
				}
			}
			return playerModifier;
		}

		/// <summary>
		/// WARNING: Do not call this method directly. Use <see cref="SetPlayerModifier(IID,IID,int,bool)"/> instead!
		/// </summary>
		public void SetPlayerModifier(PlayerModifier playerModifier, int index)
		{
			if (XDebug.Verify(PlayerModifierSlots.IsValidIdx(index)) &&
				XDebug.Verify(PlayerModifiers.IsValidIdx(index)))
			{
				if (XDebug.Verify(PlayerModifiers[index] == null || playerModifier == null))
				{
					var slot = PlayerModifierSlots[index];
					PlayerModifiers[index] = playerModifier;
					slot.SetPlayerModifier(playerModifier);

					if (playerModifier != null)
					{
						playerModifier.transform.SetParent(slot.transform, false);
						playerModifier.transform.SetAsFirstSibling();
						playerModifier.Player = this;
						playerModifier.Index = index;

						slot.Show();

						playerModifier.UpdateStackCount();
					}
					else
					{
						slot.Hide();
					}
				}
			}
		}

		/// <summary>
		/// Walks the slot's SubEntity chain from the top. For a chain A→B→C, searching for B
		/// returns true with parent A; searching for A returns parent null.
		/// </summary>
		private bool findPlayerModifier(PlayerModifier playerModifier, int slotIndex, out PlayerModifier parent)
		{
			parent = null;
			PlayerModifier current = PlayerModifiers[slotIndex];
			while (current != null)
			{
				if (current == playerModifier)
				{
					return true;
				}
				parent = current;
				current = current.SubEntity as PlayerModifier;
			}

			return false;
		}

		/// <summary>
		/// Unlinks a modifier from its slot stack without destroying it. Returns false for null,
		/// for a bad slot index, or when the modifier is not in the chain.
		/// </summary>
		public bool RemovePlayerModifier(PlayerModifier playerModifier)
		{
			if (playerModifier == null)
			{
				return false;
			}
			var slotIndex = playerModifier.Slot.SlotIndex;
			if(!XDebug.Verify(PlayerModifiers.IsValidIdx(slotIndex)))
				return false;

			// Selection and tooltip are cleared before unlinking, while the modifier is still
			// reachable.
			SelectionController.AllPlayersUnselect(playerModifier);
			playerModifier.ShowCardTooltip(false);

			PlayerModifier parent = null;
			if (!XDebug.Verify(findPlayerModifier(playerModifier, slotIndex, out parent)))
				return false;

			// A buried modifier is spliced out of the chain, and the slot top's stack count is
			// refreshed.
			if (parent != null)
			{
				parent.SubEntity = playerModifier.SubEntity;
				PlayerModifiers[slotIndex].UpdateStackCount();
			}
			else
			{
				// When the top is removed, the next modifier in its chain is promoted and
				// reactivated. If there is none, the slot is hidden.
				var playerModifierInstance = playerModifier.SubEntity as PlayerModifier;
				PlayerModifiers[slotIndex] = playerModifierInstance;
				PlayerModifierSlots[slotIndex].SetPlayerModifier(playerModifierInstance);

				if (playerModifierInstance != null)
				{
					playerModifierInstance.SetActive(true);
					playerModifierInstance.UpdateStackCount();
				}
				else
				{
					PlayerModifierSlots[slotIndex].Hide();
				}
			}

			return true;
		}

		/// <summary>
		/// The removal must succeed before anything is queued for destruction. With destroyCard the
		/// modifier's card is queued as well.
		/// </summary>
		public bool DestroyPlayerModifier(PlayerModifier playerModifier, bool destroyCard = false)
		{
			if (playerModifier == null)
				return false;

			if(RemovePlayerModifier(playerModifier))
			{
				// multi-destroy is fine (gameController.pendingDestruction is a set)
				if (destroyCard && playerModifier.Card != null)
				{
					GameController.Instance.PendingDestruction.Add(playerModifier.Card.Iid);
					GameController.Instance.ScheduleForDestruction(playerModifier.Card.gameObject);
				}
				GameController.Instance.PendingDestruction.Add(playerModifier.Iid);
				GameController.Instance.ScheduleForDestruction(playerModifier.gameObject);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Compacts occupied slots toward index 0. For example, [A,null,null,B] becomes
		/// [A,B,null,null] and slot 3 is hidden. Each move carries the whole stack, because only
		/// the top reference moves.
		/// </summary>
		public void ShiftPlayerModifiers()
		{
			var indexUpdates = new HashSet<int>();
			for (int x = 0; x < PlayerModifiers.Length; x++)
			{
				if (PlayerModifiers[x] == null)
				{
					int nextIndex = x + 1;
					for (; nextIndex < PlayerModifiers.Length; nextIndex++)
					{
						if (PlayerModifiers[nextIndex] != null)
							break;
					}

					// No occupied slot remains beyond x, so every later slot is already empty.
					if (nextIndex >= PlayerModifiers.Length)
					{
						break;
					}

					var next = PlayerModifiers[nextIndex];
					if (!XDebug.Verify(next != null))
					{
						break;
					}

					SelectionController.AllPlayersUnselect(next);
					next.ShowCardTooltip(false);

					PlayerModifiers[nextIndex] = null;
					PlayerModifierSlots[nextIndex].SetPlayerModifier(null);
					indexUpdates.Add(nextIndex);

					PlayerModifiers[x] = next;
					PlayerModifierSlots[x].SetPlayerModifier(next);
					PlayerModifierSlots[x].Show();
					// A slot that was vacated and then refilled in this pass leaves the hide set.
					// For example, [null,A,B] hides only slot 2 at the end.
					indexUpdates.Remove(x);
				}
			}

			foreach (var idx in indexUpdates)
			{
				PlayerModifierSlots[idx].Hide();
			}
		}

		public void OverwriteAbilities(SAbilities source)
		{
			var oldAbilities = this.abilities;
			this.abilities.Overwrite(source);
			OnAddOrRemoveAbilities(oldAbilities);
		}

		/// <summary>
		/// Re-lays out the hand only when the HandRevealed flag of the given abilities differs from
		/// the player's current one.
		/// </summary>
		private void OnAddOrRemoveAbilities(SAbilities oldAbilities)
		{
			// need to resort card positions if revealedness changed
			if (oldAbilities.GetEffectFlags(CardData).HasFlags(CardEffectFlag.HandRevealed) != IsHandRevealed)
			{
				this.Hand.AdjustCardPositions(false);
			}
		}

		/// <summary>
		/// revealed is a bit mask of players. Spectators need every player's bit, replays see
		/// everything, and a normal client checks only the local player's bit.
		/// </summary>
		public static bool IsRevealedToLocalPlayer(uint revealed)
		{
			// Before the controller and its players exist, everything is reported as revealed.
			if (!GameController.IsInstantiated || GameController.Instance.Players.Count == 0)
			{
				// something is horribly wrong, but presumably this is an earlystage error, so just report everything as revealed
				return true;
			}

			if (GameController.Instance.IsSpectator)
			{
				uint allRevealed;
				if (GameController.Instance.SGame != null)
				{
					allRevealed = GameController.Instance.SGame.AllPlayersRevealedFlags;
				}
				else
				{
					var setup = GameController.Instance.GameSetup;
					if (XDebug.Verify(setup != null)
						&& XDebug.Verify(setup.players != null))
					{
						// Without an SGame, the all-players mask is derived from the setup's
						// player count. If the setup is missing, ~0u requires every bit to be set.
						allRevealed = SGame.CalculateAllPlayersRevealedFlags(setup.players.Count);
					}
					else
					{
						allRevealed = ~0u;
					}
				}
				return ((revealed & allRevealed) == allRevealed);
			}
			else if (GameController.Instance.IsReplay)
			{
				return true;
			}

			var player = GameController.Instance.LocalPlayer;
			if (player == null)
			{
				// A non-spectator client with no local player sees nothing hidden.
				return false;
			}

			return SPlayer.IsRevealed(revealed, player.PlayerIdx);
		}

		/// <summary>
		/// The ability is visible when its revealedStealth mask reveals it to this client, or when
		/// its own data carries the Stealth flag.
		/// </summary>
		public static bool IsAbilityRevealedToLocalPlayer(SCardAbility ability)
		{
			return IsRevealedToLocalPlayer(ability.revealedStealth) // Arose from an effect a player took advantage of
				|| ability.Data.effectFlags.HasFlags(CardEffectFlag.Stealth) // Always revealed if on card
				;
		}

		/// <summary>
		/// health is the new absolute value and healthDelta is the signed change used for effects.
		/// In 2v2 the value is written to the shared pool.
		/// </summary>
		public void ModifyHealth(int health, int healthDelta)
		{
			int prevHealth = CurHealth;
			CurHealth = health;

			if (XDebug.Verify(Portrait != null))
			{
				Portrait.ShowDamageEffect(health, healthDelta);
				if (healthDelta < 0)
				{
					Portrait.ShowHitFx();
				}
				// Slow motion starts only on the blow that takes health from above 0 to 0 or
				// below, and only if SGame already reports game over.
				if (health <= 0 && healthDelta < 0 && prevHealth > 0) // player would have died
				{
					if (SceneSingleton<GameController>.Instance.SGame.IsGameOver)
					{
						SceneSingleton<GameController>.Instance.BeginSloMo();
					}
				}
			}
		}

		/// <summary>
		/// Collects the player's abilities tagged CantTakePlayerDamageBelowOne, comparing the tag
		/// as the enum's name string. Returns null rather than an empty list when none match.
		/// </summary>
		public static List<SCardAbility> CaptureSavedByCantTakeDamageBelowOne(SPlayer splayer)
		{
			var searchTags = EnumUtil.GetName<CardEffect.InternalTags>(CardEffect.InternalTags.CantTakePlayerDamageBelowOne);

			var results = new List<SCardAbility>();
			foreach (var ability in splayer.Abilities.GetAbilities(splayer.CardData))
			{
				if (ability.Data.abilityTags != null && ability.Data.abilityTags.Contains(searchTags))
				{
					results.Add(ability);
				}
			}
			return (results.Count > 0) ? results : null;
		}

		public void PresentSavedByCantTakeDamageBelowOne(List<SCardAbility> savingAbilities)
		{
			if(savingAbilities != null)
			{
				foreach (var ability in savingAbilities)
				{
					// The effect plays from the ability's source entity when it can be found, and
					// from this player otherwise. Only effects naming a VFX resource play.
					var presentationComponent = SceneSingleton<GameController>.Instance.TryGetObject<Entity>(ability.Source) ?? this;
					foreach (var effectdata in ability.Data.effects)
					{
						if (!string.IsNullOrEmpty(effectdata.effectVfx))
						{
							FxRoot.PlayFromResource(effectdata.effectVfx, new FxParams(presentationComponent, this));
						}
					}
				}
			}
		}

		public void PresentDefyDeath()
		{
		}

		/// <summary>
		/// Order matters: burn buttons are refreshed and the card is prepared and removed from the
		/// hand before the mana bar and the card's own burn run.
		/// </summary>
		public void Burn(Card card, bool isCardEphemeral)
		{
			if (XDebug.Verify(Hand != null))
			{
				Hand.UpdateBurnButtons();

				card.PrepareToCastOrBurn();
				Hand.Remove(card);
			}
			ManaBar.OnBurned(card);
			Hand.SetSelectionDelay(GameDatabase.UiData.SelectionDelayAfterBurn);
			card.Burn(isCardEphemeral);
		}

		/// <summary>
		/// Shows a predicted mana state on the bar only. The stored arrays stay unchanged until
		/// UpdateMana or PayManaCost.
		/// </summary>
		public void ShowPredictiveManaUpdate(ManaBarBase.RefreshCause refreshCause, int[] mana, int[] manaTemporary, int[] manaGems)
		{
			// The bar takes gems first and then mana, unlike this method's parameter order.
			if (ManaBar != null)
				ManaBar.UpdateMana(refreshCause, manaGems, mana, manaTemporary);
		}

		/// <summary>
		/// Replaces mana, temporary mana and gems with the given arrays and refreshes dependent UI.
		/// The mana and gem arrays must match the existing lengths; otherwise nothing changes.
		/// </summary>
		public void UpdateMana(ManaBarBase.RefreshCause refreshCause, int[] mana, int[] manaTemporary, int[] manaGems)
		{
			if (!XDebug.Verify(mana.Length == this.mana.Length))
			{
				return;
			}
			if (!XDebug.Verify(manaGems.Length == this.manaGems.Length))
			{
				return;
			}

			this.mana = mana;
			this.manaTemporary = manaTemporary;
			this.manaGems = manaGems;
			UpdateOnManaChanged(refreshCause);
		}

		/// <summary>
		/// Paying a cost changes only mana and temporary mana; gems keep their values.
		/// </summary>
		public void PayManaCost(int[] mana, int[] manaTemporary)
		{
			if (!XDebug.Verify(mana.Length == this.mana.Length))
			{
				return;
			}

			this.mana = mana;
			this.manaTemporary = manaTemporary;
			UpdateOnManaChanged(ManaBarBase.RefreshCause.PayCost);
		}

		/// <summary>
		/// Abilities that depend on mana can switch on or off, so creature, modifier and power
		/// indicators are refreshed after the bar, followed by castable highlights and card text.
		/// </summary>
		private void UpdateOnManaChanged(ManaBarBase.RefreshCause refreshCause)
		{
			if (ManaBar != null)
			{
				ManaBar.UpdateMana(refreshCause, manaGems, mana, manaTemporary);
			}

			// creature effects like "weakened" need to add/remove their indicator when the player's abilities activate/deactivate
			UpdateCreatureActionIndicators();
			UpdatePlayerModifierActionIndicators();
			UpdatePowerActionIndicators();
			RefreshDisplay();
		}

		public void RefreshDisplay()
		{
			if (Hand != null)
			{
				Hand.UpdateCastableHighlights();
				Hand.RefreshCardText();
			}
			if (Library != null)
			{
				Library.RefreshCardText();
			}
			if (Graveyard != null)
			{
				Graveyard.RefreshCardText();
			}

			if (Power != null)
				Power.UpdateActionIndicators();

			UpdatePlayerModifierActionIndicators();
		}

		public bool CanAddManaGem
		{
			get
			{
				return SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index).CanAddManaGem;
			}
		}

		/// <summary>
		/// Burning needs the burn action. It is then possible if a gem can still be added, or if
		/// some burnable card in hand burns for Clear mana.
		/// </summary>
		public bool CanBurn
		{
			get
			{
				SPlayer p = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index);
				if (!p.IsBurnActionAvailable)
					return false;
				if (p.CanAddManaGem)
					return true;

				foreach (SCard card in p.hand)
				{
					if (card.IsBurnable && card.CardData.burn == ManaType.Clear)
						return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Spectators never see hidden info; others see only their own index's.
		/// </summary>
		public bool CanSeeHiddenInfoFrom(int index)
		{
			if (GameController.IsInstantiated && GameController.Instance.IsSpectator)
			{
				return false;
			}
			return (this.Index == index);
		}

		/// <summary>
		/// Acts only for a local player whose flag actually changes. It mirrors the flag into the
		/// SPlayer and notifies the controller of the settings change.
		/// </summary>
		public void EnableAiOnLocalPlayer(bool enable)
		{
			if (this.IsAi != enable && IsLocal)
			{
				this.IsAi = enable;

				var sPlayer = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index);
				sPlayer.IsAi = enable;

				SceneSingleton<GameController>.Instance.NotifySettingsChange();
			}
		}

		private void OnDestroy()
		{
			GameController.RemoveEntity(Iid);
		}

		public int StartingHandSize { get { return setupData.handsize; } }
		public int HandCount { get { return Hand.Count; } }
		public int HandCountMax { get { return setupData.HandCountMax; } }
		/// <summary>
		/// Sizes both modifier arrays, and Init requires the slot count to equal it.
		/// </summary>
		public int PlayerModifiersMax { get { return setupData.PlayerModifiersMax; } }

		#endregion

		#region Unity

		void Awake()
		{
			// Players start connected; OnConnectionStateChange reports later changes.
			IsConnected = true;
		}

		void Start()
		{
		}

		#endregion

		#region Connectivity

		/// <summary>
		/// Ignores repeated reports of the same state. The UTC timestamp is taken only on
		/// disconnect, and the portrait receives the remaining grace period.
		/// </summary>
		public void OnConnectionStateChange(bool isConnected)
		{
			if (this.IsConnected != isConnected)
			{
				this.IsConnected = isConnected;

				if (!IsConnected)
				{
					DisconnectTimestamp = DateTime.UtcNow;
				}

				XDebug.Log("Player: {0} has been {1}.",
					Name,
					IsConnected ? "connected" : "disconnected");
				if (Portrait != null)
				{
					Portrait.ShowDisconnectedEffect(isConnected, DisconnectedGracePeriodRemaining);
				}
			}
		}

		#endregion

		#region Order in Hand

		public int GetVisualIndexInHand(Card card)
		{
			return Hand.GetVisualIndexInHand(card);
		}

		#endregion

		#region Lanes

		public void GetLaneIndexes(out int minLane, out int maxLane)
		{
			// Let the game state decide the lane indexes
			SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index).GetLaneIndexes(out minLane, out maxLane);
		}

		/// <summary>
		/// The range check only logs: an index outside this player's lanes still returns the team's
		/// lane for it.
		/// </summary>
		public Lane GetLaneByIndex(int index)
		{
			if (!XDebug.Verify(Team != null))
				return null;

			int minLane, maxLane;
			GetLaneIndexes(out minLane, out maxLane);
			XDebug.Verify(index >= minLane && index <= maxLane);
			return Team.GetLaneByIndex(index);
		}

		/// <summary>
		/// Lazy iterator over the inclusive range minLane..maxLane. The range and team are read
		/// when enumeration starts, not when the property is read.
		/// </summary>
		public IEnumerable<Lane> Lanes
		{
			get
			{
				int minLane, maxLane;
				GetLaneIndexes(out minLane, out maxLane);

				var team = Team;
				for (int ii = minLane; ii <= maxLane; ++ii)
				{
					yield return team.GetLaneByIndex(ii);
				}
			}
		}

		/// <summary>
		/// Same inclusive lane range as Lanes, skipping lanes with no creature. Team is read again
		/// for each lane.
		/// </summary>
		public IEnumerable<Creature> Creatures
		{
			get
			{
				int minLane, maxLane;
				GetLaneIndexes(out minLane, out maxLane);

				for (int ii = minLane; ii <= maxLane; ++ii)
				{
					var creature = Team.GetCreatureInLaneByIndex(ii);
					if (creature != null)
					{
						yield return creature;
					}
				}
			}
		}

		public void UpdateCreatureActionIndicators()
		{
			foreach (var creature in Creatures)
			{
				creature.UpdateActionIndicators();
			}
		}

		public void UpdatePlayerModifierActionIndicators()
		{
			foreach (var playerModifier in PlayerModifiers)
			{
				if (playerModifier != null)
					playerModifier.UpdateActionIndicators();
			}
		}

		public void UpdatePowerActionIndicators()
		{
			if (Power != null)
				Power.UpdateActionIndicators();
		}

		#endregion

		#region Creatures

		/// <summary>
		/// Reparents the creature and records its previous lane before updating fx and lane line.
		/// With move false the transform is left for the caller to animate.
		/// </summary>
		public void AddCreatureToLane(Creature creature, Lane lane, int laneLine, bool move = true)
		{
			creature.transform.SetParent(lane.transform);
			creature.previousLane = creature.lane;
			creature.lane = lane;
			creature.UpdatePersistentFx();
			creature.UpdateLaneLine();
			if (move)
			{
				// set the transform correctly
				Vector3 position, scale;
				Quaternion rotation;
				lane.GetCreaturePosition(out position, out rotation, out scale, laneLine);
				creature.transform.position = position;
				creature.transform.rotation = rotation;
				creature.transform.localScale = scale;
				// Stat texts get their local rotation reset so they follow the lane's placement
				// rotation.
				creature.HealthText.transform.localRotation = Quaternion.identity;
				creature.PowerText.transform.localRotation = Quaternion.identity;
			}

			UpdateCreatureActionIndicators();
			UpdatePlayerModifierActionIndicators();

			// Ends with a controller-wide refresh, which the removal path does not perform.
			SceneSingleton<GameController>.Instance.RefreshDisplay();
		}

		/// <summary>
		/// Keeps previousLane and refreshes fx only when the creature was in a lane; it is always
		/// detached from its parent.
		/// </summary>
		public void RemoveCreatureFromLane(Creature creature)
		{
			if (creature.lane != null)
			{
				creature.previousLane = creature.lane;
				creature.lane = null;
				creature.UpdatePersistentFx();
			}
			creature.transform.SetParent(null);
			UpdateCreatureActionIndicators();
			UpdatePlayerModifierActionIndicators();
		}

		public void AddEnchantmentToLane(LaneEnchantment enchantment, Lane lane)
		{
			enchantment.transform.SetParent(lane.transform);
			enchantment.previousLane = enchantment.lane;
			enchantment.lane = lane;
			// set the transform correctly
			Vector3 position, scale;
			Quaternion rotation;
			lane.GetEnchantmentPosition(out position, out rotation, out scale);
			enchantment.transform.position = position;
			enchantment.transform.rotation = rotation;
			enchantment.transform.localScale = scale;

			UpdateCreatureActionIndicators();
			UpdatePlayerModifierActionIndicators();
		}

		public void RemoveEnchantmentFromLane(LaneEnchantment enchantment)
		{
			enchantment.previousLane = enchantment.lane;
			enchantment.lane = null;
			enchantment.transform.SetParent(null);
			UpdateCreatureActionIndicators();
			UpdatePlayerModifierActionIndicators();
		}

		public void OnBeginDragCreature(Creature creature)
		{
			this.Team.Lanes.OnBeginDragCreature(creature);
			this.PlayerShieldTarget.OnBeginDragCreature(creature);
			TryEnableAttackPlayerShieldHighlights(creature);
		}

		public void OnDragCreature(Creature creature)
		{
			this.PlayerShieldTarget.OnDragCreature(creature);
		}

		/// <summary>
		/// Tries the creature's lane, then the lane below, then the lane above. For example, lane 2
		/// tries 2, 1 and 3. If none allows an attack, AttackViaLaneIndex keeps its old value.
		/// </summary>
		public void TryEnableAttackPlayerShieldHighlights(Creature creature)
		{
			if (!TryEnableAttackPlayerShieldHighlights(creature, creature.Lane))
			{
				if (!TryEnableAttackPlayerShieldHighlights(creature, creature.Lane - 1))
				{
					TryEnableAttackPlayerShieldHighlights(creature, creature.Lane + 1);
				}
			}
		}

		private bool TryEnableAttackPlayerShieldHighlights(Creature creature, int lane)
		{
			if (creature.CanAttackPlayerThroughLane(Index, lane))
			{
				this.PlayerShieldTarget.AttackViaLaneIndex = lane;
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// -1 marks that no lane route to the player shield is set.
		/// </summary>
		public void DisableAttackPlayerShieldHighlights()
		{
			this.PlayerShieldTarget.AttackViaLaneIndex = -1;
			this.PlayerShieldTarget.ShowTargetingHighlight(false);
			this.PlayerShieldTarget.ShowTargetedHighlight(false);
		}

		public void OnEndDragCreature(Creature creature)
		{
			this.Team.Lanes.OnEndDragCreature(creature);
			this.PlayerShieldTarget.OnEndDragCreature(creature);
			DisableAttackPlayerShieldHighlights();
		}

		public bool TryCreatureActionTargeting(Creature creature)
		{
			if (this.Team.Lanes.TryCreatureActionTargeting(creature))
			{
				TryEnableAttackPlayerShieldHighlights(creature);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Returns each targeted card to the top of its owner's library with input blocked during
		/// the animation, then drops the dictionary, even when it was already null.
		/// </summary>
		public void TryCleanupLibraryCardTargets()
		{
			if (LibraryCardTargets != null)
			{
				foreach (var card in LibraryCardTargets.Keys)
				{
					card.Owner.Library.AnimateAddCardTop(card, GameDatabase.UiData.UnzoomTime, blockInput: true);
				}
			}
			LibraryCardTargets = null;
		}

		public void EndCreatureActionTargeting(Creature creature)
		{
			this.Team.Lanes.EndCreatureActionTargeting(creature);
		}

		public int OnSelectCreature(Creature creature)
		{
			return this.Team.Lanes.OnSelectCreature(creature);
		}

		public void OnUnselectCreature(Creature creature)
		{
			this.Team.Lanes.OnUnselectCreature(creature);
		}

		/// <summary>
		/// Creates and places a creature for an IID the caller supplies. If the Verify fails, the
		/// instance is returned without Init or lane placement.
		/// </summary>
		public Creature Summon(IID creatureIid, Card card, Lane lane, int laneLine, ushort standardActions, ushort moveActions,
			SCreature.CreatureFlags flags, Creature.PresentationFlag presentationFlags, int attack, int curHealth, int maxHealth)
		{
			XDebug.Log("{0} summon {1}, new iid {2}", this, card.ToString(), creatureIid);

			var creature = Creature.Instantiate();

			if (XDebug.Verify(creature != null && Team != null))
			{
				creature.Init(creatureIid, card,
					Team.TeamIndex,
					standardActions,
					moveActions,
					flags,
					presentationFlags,
					attack,
					curHealth,
					maxHealth);
				AddCreatureToLane(creature, lane, laneLine);
				creature.UpdateTargetableIfTargeting();

				GameController.Instance.Hints.OnSummon(this, creature);
			}

			return creature;
		}

		/// <summary>
		/// Instantiates the lane enchantment prefab and starts its fade-in. Init receives this
		/// player and the lane.
		/// </summary>
		public LaneEnchantment Enchant(IID enchantmentIid, Card card, Lane lane)
		{
			XDebug.Log("{0} enchant lane {1} with {2}, new iid {3}", this, lane.Index, card.ToString(), enchantmentIid);

			var enchantment = UnityEngine.Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.laneEnchantment).GetComponent<LaneEnchantment>();
			enchantment.Init(enchantmentIid, card, this, lane);

			enchantment.StartFadeAnimation(true);

			GameController.Instance.Hints.OnEnchant(this, enchantment);

			return enchantment;
		}

		/// <summary>
		/// Returns false when SGame has no SCard for the card's IID. Otherwise it defers to
		/// SPlayer.CanPayCastingCost.
		/// </summary>
		public bool CanPayCastingCost(Card card)
		{
			GameController gameController = SceneSingleton<GameController>.Instance;
			SGame sGame = gameController.SGame;
			SPlayer player = sGame.GetPlayer(Index);
			SCard scard = sGame.GetEntity<SCard>(card.Iid);
			if (scard == null)
			{
				return false;
			}
			return player.CanPayCastingCost(scard);
		}

		/// <summary>
		/// Bit flags, so both shortage flags can be set together. CanCast is 0, meaning no flag is
		/// set.
		/// </summary>
		[Flags]
		public enum ECanPayCastingCost
		{
			CanCast = 0,
			NotEnoughMana = 1 << 0,
			NotEnoughGems = 1 << 1,
			UnknownError = 1 << 2
		}

		/// <summary>
		/// For each mana type from Blue up to cnt, compares the cost with normal plus temporary
		/// mana. For example, needing 3 Clear with 2 available and 1 of another type with 0 gives
		/// NotEnoughMana | NotEnoughGems (3).
		/// </summary>
		public ECanPayCastingCost CanPayCastingCostSpecific(Card card)
		{
			GameController gameController = SceneSingleton<GameController>.Instance;
			SGame sGame = gameController.SGame;
			SPlayer player = sGame.GetPlayer(Index);
			SCard scard = sGame.GetEntity<SCard>(card.Iid);

			if (scard == null)
			{
				return ECanPayCastingCost.UnknownError;
			}

			var fail = ECanPayCastingCost.CanCast;
			for (ManaType manaType = ManaType.Blue; manaType < ManaType.cnt; manaType++)
			{
				var manaAvailable = player.mana[(int)manaType];
				if (player.ManaTemporary != null)
				{
					manaAvailable += player.ManaTemporary[(int)manaType];
				}

				var manaRequired = scard.GetCastingCost(manaType);
				if (manaRequired > manaAvailable)
				{
					fail |= (manaType == ManaType.Clear) ? ECanPayCastingCost.NotEnoughMana : ECanPayCastingCost.NotEnoughGems;
				}
			}
			return fail;
		}

		/// <summary>
		/// Stealth creatures hide the outcome behind a localized unknown text. A survivor shows its
		/// signed health change: 20 to 17 shows "-3", 15 to 18 shows "+3", and no change shows
		/// nothing. A predicted death shows the death symbol.
		/// </summary>
		public void ShowCombatPreview(SPlayer before, SPlayer after, bool stealthCreatureExists)
		{
			if (stealthCreatureExists)
			{
				ShowCombatPreviewText(Localization.Get("CombatPreviewUnknown"));
			}
			else if (after.IsAlive)
			{
				var delta = after.CurHealth - before.CurHealth;
				if (delta != 0)
				{
					// If the number is positive, add '+'
					ShowCombatPreviewText((delta > 0) ? "+" + delta : delta.ToString());
				}
			}
			else
			{
				ShowCombatPreviewSymbol(GameDatabase.UiData.Death);
			}
		}

		/// <summary>
		/// The symbol is created lazily under CombatPreviewTarget and reused. It moves to the
		/// AboveOverlay layer whenever the portrait is above the overlay.
		/// </summary>
		private void ShowCombatPreviewSymbol(Material material)
		{
			var hideInstantly = combatPreviewDisableFrame == Time.frameCount;

			//====== Create the symbol object.
			if (combatPreviewSymbol == null)
			{
				combatPreviewSymbol = UnityEngine.Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.CombatPreviewSymbol, CombatPreviewTarget, false);
			}

			//====== Reconfigure symbol
			var isAboveOverlay = (Portrait != null && Portrait.IsAboveOverlay);
			combatPreviewSymbol.gameObject.layer = isAboveOverlay ? Layers.AboveOverlay : Layers.Default;
			combatPreviewSymbol.sortingLayerName = isAboveOverlay ? "AboveOverlay" : "ScreenCanvas";

			// Set the symbol material now
			combatPreviewSymbol.material = material;

			//====== Enable and show the symbol. 
			LerpToggle.TryEnable(combatPreviewSymbol.GetComponent<LerpToggleMesh>(), show: true, animate: !hideInstantly);
			combatPreviewSymbol.gameObject.SetActive(true);
		}

		/// <summary>
		/// The text must be set before measuring. It is then raised by half its measured height so
		/// it sits centred on the target.
		/// </summary>
		private void ShowCombatPreviewText(string text)
		{
			var hideInstantly = combatPreviewDisableFrame == Time.frameCount;

			//====== Create the text object.
			if (combatPreviewText == null)
			{
				combatPreviewText = UnityEngine.Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.CombatPreviewText, CombatPreviewTarget, false);
			}

			//====== Reconfigure text.
			// Set the new value before computing size
			combatPreviewText.Text = text;

			// Calculate the height of the text and offset it, so it is aligned with the target.
			float width, height;
			combatPreviewText.ComputeTypogenicTextSize(out height, out width);
			combatPreviewText.transform.localPosition = new Vector3(combatPreviewText.transform.localPosition.x, height / 2f, combatPreviewText.transform.localPosition.z);

			// Update the Rendering Layers and Layer.
			var isAboveOverlay = (Portrait != null && Portrait.IsAboveOverlay);
			combatPreviewText.gameObject.layer = isAboveOverlay ? Layers.AboveOverlay : Layers.Default;
			combatPreviewText.gameObject.GetComponent<MeshRenderer>().sortingLayerName = isAboveOverlay ? "AboveOverlay" : "ScreenCanvas";

			//====== Enable and show the text. 
			combatPreviewText.gameObject.SetActive(true);
			LerpToggle.TryEnable(combatPreviewText.GetComponent<LerpToggleTypogenic>(), show: true, animate: !hideInstantly);
		}

		/// <summary>
		/// Null-tolerant hide of both previews, recording the frame for the skip-animation check in
		/// the show methods.
		/// </summary>
		public void HideCombatPreview()
		{
			combatPreviewText.SetActiveIfNotNull(false);
			combatPreviewSymbol.SetActiveIfNotNull(false);
			combatPreviewDisableFrame = Time.frameCount;
		}

		#endregion

		#region Turn

		/// <summary>
		/// Only the local player, in a valid game and on its own turn, can start ending it, and
		/// only from stage None. Any stage below Soft is upgraded to Hard when the remaining turn
		/// time is at or below MinimumDiscardTime.
		/// </summary>
		public void EndTurn(EndTurnStage stage = EndTurnStage.Ready)
		{
			if (!XDebug.Verify(stage != EndTurnStage.None))
				return;

			if (!IsLocal || !GameController.IsGameValid || !SceneSingleton<GameController>.Instance.SGame.IsPlayersTurn(Index))
				return;
			if (EndTurnStage != EndTurnStage.None)
				return;

			if ((int)stage < (int)EndTurnStage.Soft && SceneSingleton<GameController>.Instance.GetTurnTimeRemaining() <= GameDatabase.UiData.MinimumDiscardTime)
				stage = EndTurnStage.Hard;

			performEndTurn(stage);
		}

		/// <summary>
		/// Ends the turn with a discard when the hand is over its limit. For example, 12 cards with
		/// a limit of 10 gives discardCount 2. With no excess, or too little time to choose, the
		/// turn ends Hard at once.
		/// </summary>
		public void EndTurnAll()
		{
			if (!GameRecorder.IsLive || !IsLocal || !GameController.IsGameValid || !SceneSingleton<GameController>.Instance.SGame.IsPlayersTurn(Index))
				return;

			int discardCount = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index).HandCount - HandCountMax;
			bool haveTime = SceneSingleton<GameController>.Instance.GetTurnTimeRemaining() > GameDatabase.UiData.MinimumDiscardTime;
			if (discardCount <= 0 || !haveTime)
			{
				performEndTurn(EndTurnStage.Hard);
				return;
			}

			// AI players get no discard wheel here; for them nothing further happens in this
			// method.
			if (!IsAi)
			{
				beginDiscardCardWheel(discardCount);
			}
		}

		/// <summary>
		/// Sets up the shared card wheel to pick exactly discardCount cards from the hand. Returns
		/// early when the wheel is busy.
		/// </summary>
		private void beginDiscardCardWheel(int discardCount)
		{
			var wheel = SceneSingleton<GameController>.Instance.CardWheel;
			if (!XDebug.Verify(wheel != null) || !wheel.Inactive)
			{
				XDebug.Log("Abort discard: card wheel is active");
				return;
			}

			wheel.Cancel();
			wheel.ClearValues();
			// Control goes to the front player when this hand allows interaction, and to this
			// player otherwise.
			wheel.ControllingPlayer = Hand.IsInteractionAllowed ? SceneSingleton<GameController>.Instance.FrontPlayer : this;
			wheel.ControlFlags = CardWheelControlFlags.Custom0;
			var is4Player = SceneSingleton<GameController>.Instance.IsFourPlayer;
			// Four-player games keep the wheel open on overlay clicks and offer no Cancel button;
			// two-player games add Cancel.
			if (is4Player)
			{
				wheel.OverlayClickCancels = false;
			}
			else
			{
				wheel.ControlFlags |= CardWheelControlFlags.Cancel;
			}

			var validator = new SelectionCountValidator(wheel, discardCount, discardCount);

			if (discardCount == 1)
			{
				wheel.TargetingMode = TargetingMode.Single;
				wheel.TitleTextLocalized = Localization.Get("MaxHandSizeDiscardCard");
				wheel.Custom0Button.Text = Localization.Get("Discard");
			}
			else
			{
				wheel.TitleTextLocalized = string.Format(Localization.Get("MaxHandSizeDiscardCards"), discardCount);

				EventHandler<CardWheelSelectionChangedArgs> discardButtonUpdater = (sender, args) =>
				{
					wheel.Custom0Button.Text = string.Format(Localization.Get("DiscardN"), wheel.InternalSelectedCardCount);
				};
				wheel.TargetingMode = TargetingMode.Toggle;
				discardButtonUpdater(null, null);
				wheel.SelectionChanged += discardButtonUpdater;
				// A null result allows the pick. Once the validator is full, further picks are
				// refused with a localized message.
				wheel.CanTarget = (card) => validator.CanAdd ? null : Localization.Get("MaxCardsSelected");
				// The button updater is unsubscribed on close so later wheel uses don't rewrite
				// the Discard text.
				wheel.OnClose += (sender, args) => wheel.SelectionChanged -= discardButtonUpdater;
			}

			wheel.IsCustom0Valid = () => validator.IsValid;
			validator.IsValidChanged += (sender, args) => wheel.OnCustom0ValidatorChanged();

			wheel.OnClose += onEndDiscardCardWheel;
			// Both close handlers fire on one close: the result handler and validator disposal.
			wheel.OnClose += (sender, args) => validator.Dispose();
			wheel.Show(CardWheelType.EndOfTurnDiscard, Hand, Hand);
		}

		/// <summary>
		/// Cancel undoes the ready state and returns the cards only while discard time remains.
		/// Once time is short, a cancel falls through to discarding the current selection and
		/// hard-ending the turn.
		/// </summary>
		private void onEndDiscardCardWheel(object cardWheelUntyped, CardWheel.SelectionEventArgs args)
		{

			var cardWheel = cardWheelUntyped as CardWheel;
			if (!XDebug.Verify(cardWheel != null))
				return;

			if ((args.SelectionControlFlags & CardWheelControlFlags.Cancel) != 0 && SceneSingleton<GameController>.Instance.GetTurnTimeRemaining() > GameDatabase.UiData.MinimumDiscardTime)
			{
				CancelEndTurnReady();
				cardWheel.RemoveAll(CardState.IdleInHand, true, true);
			}
			else
			{
				var targets = cardWheel.SelectedCards.Cast<IEntity>().ToActionTargetArray();
				var shuffle = GameAction.BuildDiscard(this, targets, true);

				cardWheel.RemoveAll(CardState.IdleInHand, false, true);
				// The discard action is performed before the end-turn action, so the hand is
				// within limit when the turn ends.
				GamePerformer.Instance.Perform(this, shuffle);

				performEndTurn(EndTurnStage.Hard);
			}			
		}

		/// <summary>
		/// Stages only move forward: a request at or below the current stage is ignored. The stage
		/// is set before the action is performed.
		/// </summary>
		private void performEndTurn(EndTurnStage stage)
		{
			if (!XDebug.Verify(stage != EndTurnStage.None))
				return;

			var game = SceneSingleton<GameController>.Instance.SGame;
			if (EndTurnStage >= stage)
				return;

			EndTurnStage = stage;
			GamePerformer.Instance.Perform(this, GameAction.BuildEndTurn(this, stage));
		}

		/// <summary>
		/// On resume, the stage is copied from the SPlayer so a reconnect keeps a pending end turn;
		/// otherwise it resets to None.
		/// </summary>
		public void OnBeginPlayPhase(bool resume)
		{
			if (resume)
			{
				var sPlayer = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index);
				EndTurnStage = sPlayer.EndTurnStage;
			}
			else
			{
				EndTurnStage = EndTurnStage.None;
			}

			if (TurnIndicatorFx != null && IsCurrentTurn)
			{
				var fxParams = new FxParams(this);
				// The turn indicator is kept alive after its effect ends; OnEndPlayPhase stops it.
				fxParams.AutoDestroyOnEnd = false;
				TurnIndicatorFx.StartFx(fxParams);
			}

			UpdatePlayerModifierActionIndicators();
		}

		/// <summary>
		/// Returns the duration Graveyard.Add reports, or 0 when there is no graveyard. With
		/// refreshText false, the caller is expected to refresh later.
		/// </summary>
		public float AddCardToGraveyard(Card card, bool refreshText = true, float time = -1)
		{
			if (!XDebug.Verify(Graveyard != null))
				return 0;

			var sec = Graveyard.Add(card, time);
			if (refreshText)
			{
				SceneSingleton<GameController>.Instance.RefreshDisplay();
			}
			return sec;
		}

		/// <summary>
		/// A dragged card's drag is cancelled before it moves, so the hand does not keep a dangling
		/// drag.
		/// </summary>
		public void Discard(Card card)
		{
			if (!XDebug.Verify(card != null))
				return;

			if (card.Dragging)
				Hand.CancelDragCard();

			card.UpdateCastableHighlight();
			AddCardToGraveyard(card);
		}

		public void OnEndPlayPhase()
		{
			EndTurnStage = EndTurnStage.None;

			if (TurnIndicatorFx != null)
			{
				TurnIndicatorFx.StopFx(false);
			}

			UpdatePlayerModifierActionIndicators();
		}

		public void SetDecisionTimer(float timerValue)
		{
			if (XDebug.Verify(decisionTimer != null))
				decisionTimer.SetTimer(timerValue, this.onDecisionTimer);
		}

		/// <summary>
		/// When the timer runs out, a forced decision is sent unpredicted, and only from the local
		/// client of a live, running game.
		/// </summary>
		private void onDecisionTimer()
		{
			if (!GameController.IsGameValid || !SceneSingleton<GameController>.Instance.SGame.IsGameOn || !GameRecorder.IsLive)
				return;

			if (IsLocal)
			{
				var sPlayer = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Index);
				GamePerformer.Instance.Perform(
					this,
					GameAction.BuildForceDecision(sPlayer),
					predict: false);
			}
		}

		public void CancelDecisionTimer()
		{
			if (XDebug.Verify(decisionTimer != null))
				decisionTimer.CancelTimer();
		}

		/// <summary>
		/// Display time and font size come from the text itself, the fade uses the default, and
		/// white selects the default emote colour.
		/// </summary>
		public void Emote(string emote, Action callback = null)
		{
			var displaySec = CalculateEmoteDisplaySec(emote);
			var fontSize = CalculateEmoteFontSize(emote);
			Emote(emote,
				displaySec,
				GameDatabase.UiData.EmoteDisplayFadeSec,
				fontSize,
				color: Color.white,
				callback: callback);
		}

		/// <summary>
		/// Display time is at least one increment per character. For example, displayTime 2 with 30
		/// characters at 0.1 gives 3 seconds.
		/// </summary>
		public void Emote(string emote, float displayTime, float displayInc, Color32 color, string font,
			float fontSize,
			Action callback = null)
		{
			if (XDebug.Verify(!String.IsNullOrEmpty(emote)))
			{
				var displaySec = Math.Max(displayTime, emote.Length * displayInc);
				Emote(emote, displaySec, GameDatabase.UiData.EmoteDisplayFadeSec, fontSize, color, font, callback);
			}
		}

		public void EmoteSpecificSize(string emote, float fontSize, Action callback = null)
		{
			var displaySec = CalculateEmoteDisplaySec(emote);
			Emote(emote,
				displaySec,
				GameDatabase.UiData.EmoteDisplayFadeSec,
				fontSize,
				color: Color.white,
				callback: callback);
		}

		public void EmoteSpecificTime(string emote, float displaySec, float fadeSec, Action callback = null)
		{
			var fontSize = CalculateEmoteFontSize(emote);
			Emote(emote,
				displaySec,
				fadeSec,
				fontSize,
				color: Color.white,
				callback: callback);
		}

		/// <summary>
		/// Any running emote animation is finished first. A font name with an alt panel present
		/// uses the panel's UI Text; otherwise the Typogenic emote text shows it.
		/// </summary>
		public void Emote(string emote, float displaySec, float fadeSec, float fontSize, Color32 color, string emoteFont = null, Action callback = null)
		{
			AnimPath.Cancel(EmoteText.gameObject, cancelAtDestination: true);
			if(AltEmotePanel != null)
			{
				AnimPath.Cancel(AltEmotePanel.gameObject, cancelAtDestination: true);
			}


			var currentRoot = EmoteText.gameObject;
			var currentEmote = currentRoot;

			bool usingAltFont = false;
			if (!String.IsNullOrEmpty(emoteFont) && AltEmotePanel != null)
			{
				// Fonts load from Fonts/<name> through the asset bundle loader. On a failed load
				// the default text path is used.
				var fontPath = $"Fonts/{emoteFont}";
				var font = GlobalSingleton<AssetBundleLoader>.Instance.Load<Font>(fontPath);
				if (XDebug.Verify(font != null, "Unable to load font {0}", emoteFont))
				{
					var panelRect = AltEmotePanel.RectTransform;
					var text = AltEmotePanel.GetComponentInChildren<Text>();
					if (XDebug.Verify(panelRect != null && text != null))
					{
						currentRoot = AltEmotePanel.gameObject;
						currentEmote = text.gameObject;

						text.font = font;
						text.fontSize = (int)fontSize;
						text.text = emote;

						// The panel is sized to the text extents plus 10 units of width and then
						// the emote padding.
						Vector2 extents = text.GetTextExtents(emote, EmoteControl.AltEmoteExtents) + new Vector3(10f, 0f);
						text.rectTransform.sizeDelta = extents;
						panelRect.sizeDelta = extents + EmoteControl.AltEmotePadding;

						usingAltFont = true;

						AltEmotePanel.Show(false);
					}
				}		
			}

			// Show the Emote game object so we can compute the emote size.
			currentRoot.SetActive(true);

			// Apply in-game font settings.
			if (!usingAltFont)
			{
				EmoteText.Text = emote;
				EmoteText.Size = fontSize;
			}

			// White counts as "no colour given" and selects EmoteTextColor from UI data, so an
			// explicit white cannot be requested here.
			var activeColor = (Color32)GameDatabase.UiData.EmoteTextColor;
			if (color != Color.white)
			{
				activeColor = color;
			}

			var fadedColor = activeColor;
			fadedColor.a = 0;

			var path = new List<AnimPath.Node>();
			// Node times: for example, display 3 and fade 0.5 give 0.5, 3.5 and a transparent node
			// at 4.0. The first node is dropped when the fade is not shorter than the display
			// time.
			if (fadeSec < displaySec)
			{
				path.Add(new AnimPath.Node(activeColor, currentEmote.transform.localScale, fadeSec));
			}
			path.Add(new AnimPath.Node(activeColor, currentEmote.transform.localScale, displaySec + fadeSec));
			path.Add(new AnimPath.Node(fadedColor, currentEmote.transform.localScale, displaySec + fadeSec * 2));
			AnimPath.Animate(currentEmote,
				path,
				() =>
				{
					// At the end of the animation the root is hidden before the callback runs.
					currentRoot.SetActive(false);
					if (callback != null)
						callback();
				});

			// Enable the emotes after.
			currentRoot.SetActive(true);
		}

		/// <summary>
		/// For example, with a 2 second minimum and 0.1 seconds per character, 10 characters give 2
		/// seconds and 40 give 4.
		/// </summary>
		public static float CalculateEmoteDisplaySec(string emote)
		{
			return Mathf.Max(GameDatabase.UiData.EmoteDisplaySecMinimum, emote.Length * GameDatabase.UiData.EmoteDisplaySecPerCharacter);
		}

		/// <summary>
		/// Measures the emote at IntialFontSize, restores the previous text and size, then shrinks
		/// the size only when the text would cross a viewport edge.
		/// </summary>
		private float CalculateEmoteFontSize(string emote)
		{
			const float defaultFontSize = 1.0f;
			if (!XDebug.Verify(EmoteControl != null && EmoteText != null))
			{
				return defaultFontSize;
			}

			// Backup the existing state so that we can set it back.
			var priorFontSize = EmoteText.Size;
			var priorText = EmoteText.Text;

			// Set conditions to overflow, while allowing layout to occur. Meh, kind of hacky but will do in a pinch
			EmoteText.Text = emote;
			EmoteText.Size = EmoteControl.IntialFontSize;

			// Compute the layout size.
			float width, height;
			// The value stored in height is what the alignment cases below use as the text's
			// horizontal span.
			EmoteText.ComputeTypogenicTextSize(out width, out height);

			// Restore native state
			EmoteText.Size = priorFontSize;
			EmoteText.Text = priorText;

			var camera = Camera.main;
			var position = camera.WorldToViewportPoint(EmoteText.transform.position);
			float multiplier;
			switch (EmoteText.Alignment)
			{
				// Centred text extends half each way, left-aligned text extends fully to the
				// right, and right-aligned text fully to the left.
				case TTextAlignment.Center:
					var half = height / 2;
					multiplier = GetEmoteTextSizeMultiplierInViewport(camera, position.x, half, half);
					break;
				case TTextAlignment.Left:
					multiplier = GetEmoteTextSizeMultiplierInViewport(camera, position.x, 0, height);
					break;
				case TTextAlignment.Right:
					multiplier = GetEmoteTextSizeMultiplierInViewport(camera, position.x, height, 0);
					break;
				default:
					multiplier = 1.0f;
					break;
			}

			// Compute the final overriden size.
			var fontSize = EmoteControl.IntialFontSize;
			if (multiplier < 1)
			{
				fontSize *= multiplier;
			}

			return fontSize;
		}
		/// <summary>
		/// Returns the fraction of each side's projected span that fits inside the viewport, and
		/// the smaller of the two. For example, at x 0.8 with the right end projecting to 1.2,
		/// (1-0.8)/(1.2-0.8) gives 0.5.
		/// </summary>
		private float GetEmoteTextSizeMultiplierInViewport(Camera camera, float emoteTextViewportPosition, float leftWidth, float rightWidth)
		{
			// We are doing this the long way because the emote has not been translated yet and its simpler to just extend it relative to its scale.
			// and then use the camera to transform the changes into NDC space.
			var rightVec = Vector3.right * rightWidth;
			rightVec.Scale(EmoteText.transform.lossyScale);
			var rightViewportPoint = camera.WorldToViewportPoint(EmoteText.transform.position + rightVec);

			// Calculate the percent the original offset is from 1.0f in x
			float percentRight;
			// A side with no projected span gets 100, so it never limits the result.
			if (Mathf.Approximately(rightViewportPoint.x - emoteTextViewportPosition, 0))
			{
				// When we are right on edge, we will get a div by zero error, so do this protection.
				percentRight = 100;
			}
			else
			{
				percentRight = (1.0f - emoteTextViewportPosition) / (rightViewportPoint.x - emoteTextViewportPosition);
			}

			// We are doing this the long way because the emote has not been translated yet and its simpler to just extend it relative to its scale.
			// and then use the camera to transform the changes into NDC space.
			var leftVec = Vector3.left * leftWidth;
			leftVec.Scale(EmoteText.transform.lossyScale);
			var leftViewportPoint = camera.WorldToViewportPoint(EmoteText.transform.position + leftVec);

			// Calculate the percent the original offset is from 0.0f in x
			float percentLeft;
			if (Mathf.Approximately(emoteTextViewportPosition - leftViewportPoint.x, 0))
			{
				// When we are right on edge, we will get a div by zero error, so do this protection.
				percentLeft = 100;
			}
			else
			{
				percentLeft = (emoteTextViewportPosition) / (emoteTextViewportPosition - leftViewportPoint.x);
			}

			return Mathf.Min(percentRight, percentLeft);
		}
		#endregion

		#region Cards

		/// <summary>
		/// The card is created loose in the scene at the add-to-hand target's pose, ready to
		/// animate into the hand.
		/// </summary>
		public Card InstantiateCardInAir(CardData carddata)
		{
			var card = global::BrisaTec.Ccg.Card.Instantiate(carddata);
			if (!XDebug.Verify(card != null))
				return null;

			card.transform.position = AddToHandTarget.position;
			card.transform.rotation = AddToHandTarget.rotation;
			return card;
		}

		#endregion

		#region Validation

		/// <summary>
		/// Compares this presentation with its SPlayer and returns false at the first mismatch,
		/// after logging it with the game id.
		/// </summary>
		public bool Validate(SPlayer splayer)
		{
			if (!XDebug.Verify(this.Iid == splayer.Iid, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} IID mismatch (Presentation:{Iid}  SGame:{splayer.Iid})"))
				return false;

			if (!XDebug.Verify(this.Index == splayer.Index, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} Index mismatch (Presentation:{Index}  SGame:{splayer.Index})"))
				return false;

			if (!XDebug.Verify(setupData == splayer.SetupData, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} SetupData mismatch"))
				return false;

			if (!XDebug.Verify(this.CurHealth == splayer.CurHealth, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} Health mismatch (Presentation:{CurHealth}  SGame:{splayer.CurHealth})"))
				return false;

			if (!XDebug.Verify(this.manaGems.Length == splayer.manaGems.Length, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} ManaGems mismatch (presentation: {manaGems.ToDelimitedString()}: SGame: {splayer.manaGems.ToDelimitedString()})"))
				return false;
			for (int i = 0; i < this.manaGems.Length; ++i)
			{
				// Gems are compared with SPlayer.GetMaxMana per type, not with an SPlayer gem
				// array, after the array lengths match.
				var sGemCount = splayer.GetMaxMana((ManaType)i);
				if (!XDebug.Verify(manaGems[i] == sGemCount, $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} Color: {(ManaType)i} ManaGems mismatch (presentation: {manaGems[i]}: SGame: {sGemCount})"))
					return false;
			}

			if (!XDebug.Verify(this.mana.SequenceEqual(splayer.mana), $"Game {splayer.SGame.GameSetup.id} Player {splayer.Desc} Mana mismatch (presentation: {mana.ToDelimitedString()}, SGame: {splayer.mana.ToDelimitedString()})"))
				return false;

			// Zone checks run last and are delegated to each zone's own Validate.
			if (!this.Library.Validate(splayer.library))
				return false;

			if (!this.Hand.Validate(splayer))
				return false;

			if (!this.Graveyard.Validate(splayer.Graveyard))
				return false;

			return true;
		}

		public override string ToString()
		{
			var name = "UnknownPlayer";
			if (this.Name != null)
			{
				name = this.Name;
			}
			return $"Player({name})";
		}

		#endregion
	
		/// <summary>
		/// True while the emote list or the portrait's context menu is active.
		/// </summary>
		public bool HasActiveContextMenu
		{
			get
			{
				if(EmoteControl != null && EmoteControl.EmoteList != null && EmoteControl.EmoteList.gameObject.activeSelf)
				{
					return true;
				}
				if (Portrait != null && Portrait.ContextMenu != null && Portrait.ContextMenu.gameObject.activeSelf)
				{
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Only on the player's own turn, and only at stage Ready or below, does the stage go back
		/// to None. Soft and Hard ends cannot be withdrawn.
		/// </summary>
		public bool CancelEndTurnReady()
		{
			if (!(IsCurrentTurn && EndTurnStage <= EndTurnStage.Ready))
				return false;

			this.EndTurnStage = EndTurnStage.None;
			return true;
		}

		/// <summary>
		/// Changes IsLocal only. IsAi, derived from it in Init, is not recomputed.
		/// </summary>
		public void SetLocal(bool value)
		{
			IsLocal = value;
		}
	}

}

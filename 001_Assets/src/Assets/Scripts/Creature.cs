/*
 * Presents one in-play creature token and keeps it in step with the game simulation. Init and
 * SetCard copy stats, flags and action counts into fields, then rebuild the art, the power and
 * health emblems, the cycling ability icons, persistent effects, highlights and the lane-line mesh
 * from them. Rule queries such as CanAttack, CanMove or CanActivateAbility look up the matching
 * SCreature in GameController.Instance.SGame by Iid and defer to it, so the token's own fields
 * mostly drive visuals. Pointer and drag handlers turn input into selection, zoom, the creature
 * action menu or ability targeting, each held as a ModalStates entry whose callbacks undo it.
 * Combat, move and defend animations set State, run AnimPath paths and finish in Settle, which
 * returns to IdleInPlay and refreshes indicators and emblems; Validate compares the mirrored
 * values against the simulation.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using BrisaTec.Ccg;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Declares a HighlightSelector dependency that Awake caches and most selection, targeting and
    /// casting code uses without a null check. As an ICardContainer the creature holds at most one
    /// Card, which is always at logical and visual index 0, and it is that card's single selection
    /// container.
    /// </summary>
    [RequireComponent(typeof(HighlightSelector))]
    public class Creature : Entity,
        IEntity, IBeginPlayPhaseHandler, IEndPlayPhaseHandler,
        IBeginDragHandler, IDragHandler, IEndDragHandler,
        IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerClickHandler,
        ISelectableObject, IZoomableObject, ICardContainer
    {
        //
        // Public Fields
        //

        public static bool IsValid(Creature creature)
        {
            // Short-circuits left to right, so Card and BaseCard.IsValid are only read when the
            // reference is non-null; a destroyed Unity object also compares equal to null here
            // through UnityEngine.Object's overloaded equality.
            return creature != null && creature.Card != null && BaseCard.IsValid(creature.Card);
        }

        /// <summary>
        /// Per-side layout offsets chosen by GetSideConfig from the front or back orientation and
        /// the player count; OrientToFrontOrBackSide, UpdateOrientation and
        /// instantiateCreatureCyclingIcon read the art, emblem and icon positions from it.
        /// </summary>
        [Serializable]
        public class SideConfig
        {
            public Vector3 ArtPosition;
            public Vector3 PowerEmblemPosition;
            public Vector3 HealthEmblemPosition;
            public Vector3 AbilityIconOffset;
            public Vector3[] ActionMenuDragOffsets;
        }

        /// <summary>
        /// Values are separate bits so several can be held at once in presentationFlags; with both
        /// set the stored value is 3, and SetPresentationFlag adds or clears one bit without
        /// touching the other.
        /// </summary>
        public enum PresentationFlag
        {
            JustCameUnderControlThisTurn = 1,
            AttackRestriction = 2,
        }

        /// <summary>
        /// Only one state is held at a time. Alive excludes Dying and GoingToGraveyard,
        /// RemovedFromGame covers GoingToGraveyard and Banished, and SetState hides the card
        /// tooltip on any change away from IdleInPlay.
        /// </summary>
        public enum State
        {
            IdleInPlay = 0,
            Attacking = 1,
            Defending = 2,
            Moving = 3,
            Targeting = 4,
            ActivatingAbility = 5,
            Dying = 6,
            GoingToGraveyard = 7,
            Banished = 8,
        }

        /// <summary>
        /// Line index last applied by UpdateLaneLine (0, 1 or 2 from GetLaneLine). It starts at -1,
        /// which matches none of the transition branches, so the first UpdateLaneLine plays no
        /// line-change effect.
        /// </summary>
        private int laneLine = -1;

        /// <summary>
        /// Each GameObject listed here is destroyed and the list cleared by InitAbilityIcons and
        /// addRemoveAbilityIcons before the cycling icons are rebuilt or diffed.
        /// </summary>
        public readonly List<GameObject> abilityIcons = new List<GameObject>();
        /// <summary>
        /// Set of icon data the cycling display currently accounts for; addRemoveCyclingIcons diffs
        /// it against a freshly computed cyclingIconData set to decide what to queue.
        /// </summary>
        private HashSet<ICyclingIconData> abilityIconsData = new HashSet<ICyclingIconData>();
        /// <summary>
        /// Icon data keyed by SortOrder, giving the order the cycle steps through. SortedList.Add
        /// throws on a key that is already present, so two entries with the same SortOrder cannot
        /// both be held.
        /// </summary>
        private SortedList<ulong, ICyclingIconData> cyclingIconsSorted = new SortedList<ulong, ICyclingIconData>();
        /// <summary>
        /// Pending remove transitions; abilityIconCycle drains this queue before abilityIconAdds on
        /// each pass.
        /// </summary>
        private Queue<ICyclingIconData> abilityIconRemoves = new Queue<ICyclingIconData>();
        /// <summary>
        /// Pending add transitions, played by abilityIconCycle after every queued removal has
        /// played.
        /// </summary>
        private Queue<ICyclingIconData> abilityIconAdds = new Queue<ICyclingIconData>();

        /// <summary>
        /// Prefab references. art receives a per-instance material in SetupArt, while background
        /// and meshCollider get their mesh swapped per lane line by updateMesh.
        /// </summary>
        public MeshRenderer art;
        public MeshRenderer background;
        public MeshCollider meshCollider;
        public Canvas Canvas;
        public PowerHealthText PowerText;
        public PowerHealthText HealthText;
        public Transform PowerTextAnchor;
        public Transform HealthTextAnchor;
        public Animation AnimationRoot;
        public Transform AttackProngLeft;
        public Transform AttackProngRight;

        //
        // Private Fields
        //

        private IID iid;
        private int controller; // Combat team index, which is not the same as controller, but should be. We should clean up and distinguish Controller from CombatTeam.
        private SCreature.CreatureFlags flags = SCreature.CreatureFlags.None; // Additional flags not stored on the card
        /// <summary>
        /// Presentation-only bits. SetPresentationFlag changes them without refreshing icons, so
        /// callers follow with UpdateActionIndicators or go through the PresentationFlags setter.
        /// </summary>
        private PresentationFlag presentationFlags;
        /// <summary>
        /// Mirrors of the simulation values. The Attack getter reports 0 while ZeroPower is active
        /// even though this field keeps the stored power.
        /// </summary>
        private int attack;
        private int curHealth;
        private int maxHealth;

        /// <summary>
        /// Token art GUID last applied by SetupArt; matching it lets SetupArt return early without
        /// reloading textures or making materials.
        /// </summary>
        private GUID currentFraming;
        /// <summary>
        /// Raw action counts from the simulation; the public setters also rebuild cycling icons and
        /// card text, while Init writes the fields directly.
        /// </summary>
        private ushort standardActions;
        private ushort moveActions;
        /// <summary>
        /// Spring components that let the emblems trail the token while it animates; they exist
        /// only between EnableAttackHealthSprings(true) and the rest callback that destroys them.
        /// </summary>
        private SpringAnchor attackSpringAnchor;
        private SpringAnchor healthSpringAnchor;
        private bool attackHealthSpringsEnabled;
        /// <summary>
        /// Running begin/loop or end hover coroutine; StopActionableHoverCoroutine stops it before
        /// another starts, so the two never run together.
        /// </summary>
        private Coroutine ActionableHoverCoroutine;
        public Card card;
        public Lane lane;
        public Lane previousLane; // Track the previous lane when moving to avoid problems with
                                  // lane being null when sending the creature to the graveyard

        public int PendingDefendCount;

        /// <summary>
        /// Arrow borrowed from TargetingController; non-null exactly while shown, and
        /// hideTargetingArrow ends it and drops the reference.
        /// </summary>
        private TargetingArrowBase targetingArrow;
        /// <summary>
        /// Current presentation state, read by the IdleInPlay, Attacking and similar properties.
        /// </summary>
        private Creature.State state;
        /// <summary>
        /// Current agile glow instance. A replaced instance is left to destroy itself in
        /// onAgileGlowDisabled once it is no longer referenced here.
        /// </summary>
        private GameObject agileGlow;
        /// <summary>
        /// Created the first time an ability becomes activatable and kept afterwards, with its
        /// animator bools updated on each indicator refresh.
        /// </summary>
        private Animator activatableAbilityGlow;
        /// <summary>
        /// True between ShowCombatPreview and HideCombatPreview; while set, Validate skips the
        /// power text check because the preview overwrites that text.
        /// </summary>
        private bool combatPreviewEnabled;
        /// <summary>
        /// Set through SetIsPendingAttack; keeps the actionable hover running even when no attack,
        /// move or ability is currently available.
        /// </summary>
        private bool isPendingAttack;
        /// <summary>
        /// Position at the last UpdateOrientation; Update compares against it so orientation work
        /// runs only after the token moves.
        /// </summary>
        private Vector3 oldpos;
        /// <summary>
        /// Time the drag began; OnPointerClick only lets a left click end the drag within the
        /// double-press window after this.
        /// </summary>
        private float beginDragTime;
        private HighlightSelector highlightSelector;
        private MeshRenderer combatPreviewSymbol;
        private TypogenicText combatPreviewText;
        /// <summary>
        /// Two icon instances alternate: current is the one on display, next is the one bound and
        /// animated in, then the references are swapped so roles flip every step.
        /// </summary>
        private CreatureCyclingIcon cyclingIconCurrent;
        private CreatureCyclingIcon cyclingIconNext;
        /// <summary>
        /// Scale of the first created icon, reapplied to each icon as it is cycled in so animations
        /// that scale it leave no residue.
        /// </summary>
        private Vector3 abilityIconInitialScale;
        private Coroutine abilityIconCoroutine;
        /// <summary>
        /// Frame number of the last HideCombatPreview; showing again in that same frame passes a
        /// non-lerped enable so the preview does not fade back in.
        /// </summary>
        private int combatPreviewDisableFrame;

        private Coroutine actionMenuShowCoroutine;

        /// <summary>
        /// Press time and pointer id recorded in OnPointerDown; showModalCreatureMenuOnDelay
        /// requires the click to come from the same pointer within the long-press window.
        /// </summary>
        private float pointerDownTime;
        private int pointerDownId;
        /// <summary>
        /// Ability-driven persistent effects maintained by FxUtil.UpdatePersistentFx and cleared by
        /// RemovePersistentFx.
        /// </summary>
        private List<FxRoot> persistentFxs;
        /// <summary>
        /// Stealth aura; restarted only when the wanted prefab name differs from the running
        /// instance's name.
        /// </summary>
        private FxRoot stealthFx;
        /// <summary>
        /// Teleport coroutine slot; SafeStartSingleCoroutine replaces any run already in progress.
        /// </summary>
        private Coroutine moveToLaneCoroutine;
        /// <summary>
        /// Created on first need in cyclingIconData and then reused, so the same instance appears
        /// in successive icon sets and is not seen as removed and re-added; UpdateEnergy writes the
        /// energy value into it.
        /// </summary>
        private CyclingEnergyIconData cyclingEnergyIconData;
        /// <summary>
        /// Set by OnThreatenAttackBy; updateAttackProngs uses it to enter and leave the
        /// ThreatendByAnother state.
        /// </summary>
        private bool isThreatenedByAnotherCreature;
        /// <summary>
        /// Added as a component on the first StartTargetingHover, then reused for every later
        /// targeting hover.
        /// </summary>
        private AnimationLoopFade AbilityTargetAnimationLoopFade;

        //
        // Private Properties
        //

        private enum EAttackProngState
        {
            None,
            Shown,
            FrenzyDoubleProng,
            FrenzySingleProng,
            ThreatendByAnother,
        }

        /// <summary>
        /// Which prong animation is on display; only updateAttackProngs reads or changes it,
        /// stepping between the enum states.
        /// </summary>
        private EAttackProngState AttackProngState;

        private bool HasStealth
        {
            // Both stealth properties are false when no card is attached instead of reading
            // through a null card.
            get { return HasCard && card.HasStealth; }
        }

        public bool HasStealthAndIdentityHidden
        {
            get { return HasCard && card.HasStealthAndIdentityHidden; }
        }

        //
        // IEntity: Public Properties
        //

        public override IEntity IEntity
        {
            get { return this; }
        }

        public IID Iid
        {
            get { return iid; }
        }

        public string Desc
        {
            // Formats as the name, then the Iid in square brackets; with no card data the name
            // part is empty.
            get { return String.Format("{0}[{1}]", Name, Iid); }
        }

        public int PlayerIdx
        {
            get { return Controller.Index; }
        }

        public bool HasCard
        {
            get { return card != null; }
        }

        public BaseCard Card { get { return card; } }

        public GUID CardGuid
        {
            get
            {
                // GUID.Invalid stands in when no card is attached.
                return card != null ? card.CardGuid : GUID.Invalid;
            }
        }

        public CardData CardData
        {
            get
            {
                return Card?.CardData;
            }
        }

        /// <summary>
        /// Index of the current lane, or -1 when unplaced; Validate compares this with the
        /// simulation lane.
        /// </summary>
        public int Lane
        {
            get
            {
                return lane != null ? lane.Index : -1;
            }
        }

        /// <summary>
        /// Falls back to a default SAbilities when no card is attached, so callers such as
        /// cyclingIconData can still call GetAbilities on it.
        /// </summary>
        public SAbilities Abilities
        {
            get { return card != null ? card.Abilities : default(SAbilities); }
        }

        public ActionTarget.Type ActionTargetType { get { return ActionTarget.Type.Creature; } }

        public ActionTarget BuildActionTarget()
        {
            return ActionTarget.BuildCreature(this);
        }

        public MonoBehaviour ToMonoBehaviour()
        {
            return this;
        }

        /// <summary>
        /// Returns the animated child, not the creature root, so effects and arrows anchored here
        /// follow hover and combat animation; the explicit ICardContainer.transform below returns
        /// the root instead.
        /// </summary>
        public Transform Transform { get { return AnimationRoot.transform; } }

        Transform ICardContainer.transform { get { return transform; } }

        public string Name
        {
            get
            {
                // Card is checked first because CardData is itself null-conditional on Card; an
                // empty string covers both gaps.
                if (Card != null && CardData != null)
                    return CardData.name;
                return "";
            }
        }

        public Player Controller
        {
            get
            {
                // Recomputed on every read from owner, team and current lane, so moving lanes or
                // changing team can change which Player is returned.
                return GameController.getActiveController(ActionTarget.Type.Creature, OwnerIndex, TeamIndex, Lane);
            }
        }

        public Player Owner
        {
            get
            {
                // OwnerIndex is -1 without a card, giving null here instead of a lookup.
                return OwnerIndex >= 0 ? GameController.GetPlayer(OwnerIndex) : null;
            }
        }

        public int OwnerIndex
        {
            get
            {
                // -1 marks a creature with no card.
                return Card != null ? Card.Owner.Index : -1;
            }
        }

        /// <summary>
        /// Reads and writes the same controller field that Init, ChangeTeam and Validate use.
        /// </summary>
        public int TeamIndex
        {
            get { return controller; }
            set { controller = value; }
        }

        /// <summary>
        /// Each of these tests a bit of the simulation-synced flags through HasCreatureFlag.
        /// </summary>
        public bool HasUsedHasteAction { get { return HasCreatureFlag(SCreature.CreatureFlags.UsedHasteAction); } }

        public bool HasUsedSwiftAction { get { return HasCreatureFlag(SCreature.CreatureFlags.UsedSwiftAction); } }

        public bool HasUsedFrenzyAction { get { return HasCreatureFlag(SCreature.CreatureFlags.UsedFrenzyAction); } }

        public bool AttackedThisTurn { get { return HasCreatureFlag(SCreature.CreatureFlags.AttackedThisTurn); } }

        public bool AttackedThisTurnUsingStandard { get { return HasCreatureFlag(SCreature.CreatureFlags.AttackedThisTurnUsingStandard); } }

        /// <summary>
        /// Haste grants its extra action only on the turn the creature came under control, only
        /// while Haste is visible to this client and only until it is used.
        /// </summary>
        public bool HasHasteActionAvailable { get { return !HasUsedHasteAction && VisibleHaste && JustCameUnderControlThisTurn; } }

        /// <summary>
        /// Swift is available on any later turn, or on the arrival turn only when Haste is also
        /// present. Example: arrived this turn without Haste gives false; arrived this turn with
        /// Haste and Swift unused gives true.
        /// </summary>
        public bool HasSwiftActionAvailable { get { return !HasUsedSwiftAction && VisibleSwift && (!JustCameUnderControlThisTurn || (JustCameUnderControlThisTurn && Haste)); } }

        /// <summary>
        /// Assigning rebuilds the cycling icons and card text, because the tooltip counts feed the
        /// standard and move icons.
        /// </summary>
        public ushort StandardActions
        {
            get
            {
                return standardActions;
            }
            set
            {
                standardActions = value;
                addRemoveCyclingIcons();
                UpdateCardText();
            }
        }

        public ushort MoveActions
        {
            get
            {
                return moveActions;
            }
            set
            {
                moveActions = value;
                addRemoveCyclingIcons();
                UpdateCardText();
            }
        }

        public ushort StandardActionsForTooltip
        {
            // Adds the pending haste action to the count. Example: 1 standard action plus an
            // unused visible haste action gives 2, which selects the StandardAction2 icon.
            get { return (ushort)((ushort)StandardActions + (HasHasteActionAvailable ? 1 : 0)); }
        }

        public ushort MoveActionsForTooltip
        {
            // Adds the pending swift action to the move count, so a creature with 0 move actions
            // but available Swift still shows the move icon.
            get { return (ushort)((ushort)MoveActions + (HasSwiftActionAvailable ? 1 : 0)); }
        }

        public int Attack
        {
            get
            {
                // ZeroPower overrides the stored value without changing it, so clearing the effect
                // restores the old power.
                return HasEffectFlag(CardEffectFlag.ZeroPower) ? 0 : attack;
            }
            set
            {
                attack = value;
            }
        }

        public int UnclampedAttack
        {
            get
            {
                // Built from card data's base attack plus the cached ModifyAttack total instead of
                // the attack field, so it can go below zero: base 3 with a -5 modifier gives -2.
                // It needs card data to be present.
                return HasEffectFlag(CardEffectFlag.ZeroPower) ? 0 : CardData.attack + Abilities.GetCachedValue(CardData, CardEffect.EffectCache.ModifyAttack);
            }
        }

        public int DefaultAttack
        {
            // 0 when no card data is available.
            get { return CardData?.attack ?? 0; }
        }

        public int CurHealth
        {
            get
            {
                return curHealth;
            }
            set
            {
                curHealth = value;
            }
        }

        public int MaxHealth
        {
            get
            {
                return maxHealth;
            }
            set
            {
                maxHealth = value;
            }
        }

        public int DefaultHealth
        {
            get { return CardData?.health ?? 0; }
        }

        public SCreature.CreatureFlags Flags
        {
            get { return flags; }
            // Assigning also pushes the StealthBroken bit onto the card; Init writes the field
            // directly, and SetCard's call to onFlagsChanged covers that path.
            set
            {
                flags = value;
                onFlagsChanged();
            }
        }

        public PresentationFlag PresentationFlags
        {
            get { return presentationFlags; }
            // Assigning rebuilds icons and card text; SetPresentationFlag alone does neither.
            set
            {
                presentationFlags = value;
                addRemoveCyclingIcons();
                UpdateCardText();
            }
        }

        public int Energy
        {
            // Stored on the card; the setter does nothing when no card is attached.
            get { return card != null ? card.Energy : 0; }
            set { if (card != null) card.Energy = value; }
        }

        public CardData CardDataOrStealthCardData
        {
            // While stealth hides the identity, the database's shared stealth creature data
            // replaces the real data for art, energy and icon decisions.
            get { return HasStealthAndIdentityHidden ? BrisaTec.Util.MTSingleton<CardDatabase>.Instance.StealthCreatureCardData : CardData; }
        }

        /// <summary>
        /// Each keyword property reads one effect flag from the card and is false without a card.
        /// </summary>
        public bool FirstStrike { get { return HasEffectFlag(CardEffectFlag.FirstStrike); } }

        public bool Deadly { get { return HasEffectFlag(CardEffectFlag.DeathTouch); } }

        public bool LifeSteal { get { return HasEffectFlag(CardEffectFlag.LifeSteal); } }

        public bool LifeLink { get { return HasEffectFlag(CardEffectFlag.LifeLink); } }

        public bool Overrun { get { return HasEffectFlag(CardEffectFlag.Overrun); } }

        public bool Invulnerable { get { return HasEffectFlag(CardEffectFlag.Invulnerable); } }

        public bool Immobile { get { return HasEffectFlag(CardEffectFlag.Immobile); } }

        public bool Piercing { get { return HasEffectFlag(CardEffectFlag.Piercing); } }

        public int DamageReduction
        {
            // These cached values go straight to card.GetCachedValue, so they need a card to be
            // attached.
            get { return GetCachedValue(CardEffect.EffectCache.DamageReduction); }
        }

        public int Frailty
        {
            get { return GetCachedValue(CardEffect.EffectCache.Frailty); }
        }

        public int Focused
        {
            get { return GetCachedValue(CardEffect.EffectCache.Focused); }
        }

        public bool DoubleStrike { get { return HasEffectFlag(CardEffectFlag.DoubleStrike); } }

        public int CombatDamageClamp
        {
            get { return GetCachedValue(CardEffect.EffectCache.CombatDamageClamp); }
        }

        public bool Haste { get { return HasEffectFlag(CardEffectFlag.Haste); } }

        public bool Swift { get { return HasEffectFlag(CardEffectFlag.Swift); } }

        public bool DoubleDamageVsMinions { get { return HasEffectFlag(CardEffectFlag.DoubleDamageVsMinions); } }

        /// <summary>
        /// True only when the creature is silenced and the silence cannot be lifted;
        /// updateAttackProngs uses a different mix, silenced and not unsilenceable.
        /// </summary>
        public bool Suppressed { get { return HasEffectFlag(CardEffectFlag.Silenced) && HasEffectFlag(CardEffectFlag.Unsilenceable); } }

        public bool VisibleHaste
        {
            // Looks only at flags CardAbilities reports as visible for these abilities, so an
            // unrevealed Haste or Swift does not offer the extra action in tooltips or icons.
            get { return HasVisibleEffectFlag(CardEffectFlag.Haste); }
        }

        public bool VisibleSwift
        {
            get { return HasVisibleEffectFlag(CardEffectFlag.Swift); }
        }

        /// <summary>
        /// The GameController tracks one dragging creature; this compares identity with it.
        /// </summary>
        public bool Dragging { get { return GameController.Instance.GetDraggingCreature() == this; } }
        public bool IdleInPlay { get { return state == State.IdleInPlay; } }
        public bool Attacking { get { return state == State.Attacking; } }
        public bool Defending { get { return state == State.Defending; } }
        public bool Moving { get { return state == State.Moving; } }
        public bool Targeting { get { return state == State.Targeting; } }

        public bool ActivatingAbility { get { return state == State.ActivatingAbility; } }
        public bool Dying { get { return state == State.Dying; } }
        public bool GoingToGraveyard { get { return state == State.GoingToGraveyard; } }
        public bool Banished { get { return state == State.Banished; } }
        /// <summary>
        /// Removed-from-game states are exactly the two terminal states GoingToGraveyard and
        /// Banished.
        /// </summary>
        public bool RemovedFromGame { get { return GoingToGraveyard || Banished; } }

        /// <summary>
        /// Counts the card's zoom-in, zoomed and zoom-out phases, but only while idle in play.
        /// </summary>
        public bool Zoomed { get { return IdleInPlay && (card.Zooming || card.Zoomed || card.Unzooming); } }
        /// <summary>
        /// A Banished creature still counts as Alive here; only Dying and GoingToGraveyard are
        /// excluded.
        /// </summary>
        public bool Alive { get { return state != State.Dying && state != State.GoingToGraveyard; } }
        public bool Stunned { get { return HasEffectFlag(CardEffectFlag.Stun); } }

        //
        // Public Methods: Client -> Presentation Model
        //

        #region Higher order presentation statuses and animations

        public void SetPresentationFlag(PresentationFlag flag, bool value)
        {
            // Bit update only: with flags at 1, setting AttackRestriction gives 3, and then
            // clearing JustCameUnderControlThisTurn leaves 2.
            if (value)
            {
                presentationFlags |= flag;
            }
            else
            {
                presentationFlags &= ~flag;
            }
        }

        public bool JustCameUnderControlThisTurn
        {
            get
            {
                // Non-zero after masking means the bit is set, whatever other bits are present.
                return (presentationFlags & PresentationFlag.JustCameUnderControlThisTurn) != 0;
            }
            set
            {
                // Sets the bit first so UpdateActionIndicators sees the new value when it
                // recomputes prongs and hover.
                SetPresentationFlag(PresentationFlag.JustCameUnderControlThisTurn, value);
                UpdateActionIndicators();
            }
        }

        public bool AttackRestriction
        {
            get
            {
                return (presentationFlags & PresentationFlag.AttackRestriction) != 0;
            }
            set
            {
                SetPresentationFlag(PresentationFlag.AttackRestriction, value);
                UpdateActionIndicators();
            }
        }

        /// <summary>
        /// Null-safe; with no card every effect flag reads as absent.
        /// </summary>
        public bool HasEffectFlag(CardEffectFlagSet flag) { return (card != null ? card.HasEffectFlag(flag) : false); }

        public int GetCachedValue(CardEffect.EffectCache cacheIndex)
        {
            // Not null-guarded, unlike HasEffectFlag.
            return card.GetCachedValue(cacheIndex);
        }

        public bool HasBrokenStealth { get { return HasCreatureFlag(SCreature.CreatureFlags.StealthBroken); } }

        private bool HasCreatureFlag(SCreature.CreatureFlags flag)
        {
            // Every bit of the argument must be present; for the single-bit flags used here that
            // equals testing one bit.
            return (flags & flag) == flag;
        }

        private bool HasPresentationFlag(PresentationFlag flag)
        {
            return (PresentationFlags & flag) == flag;
        }

        /// <summary>
        /// True selects the front layout: GetReadingOrientation returns identity for it and a
        /// 180-degree z rotation otherwise.
        /// </summary>
        public bool IsOrientedToFrontOrBackSide { get; private set; }

        private Transform PowerEmblemTransform { get { return PowerText.gameObject.transform; } }
        private Transform HealthEmblemTransform { get { return HealthText.gameObject.transform; } }

        /// <summary>
        /// Largest local z among the token mesh vertices, recomputed whenever updateMesh swaps the
        /// mesh.
        /// </summary>
        public float TokenNose { get; private set; }
        
        public FxRoot BanishFxPrefab { get { return GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureBanishFxDefault; } }

        public FxRoot DeathFxPrefab { get { return GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureDeathFxDefault; } }
        #endregion

        /// <summary>
        /// Copies the simulation snapshot into fields before any derived state is built, because
        /// OrientToFrontOrBackSide resolves Controller from the controller field and SetCard reads
        /// flags, actions and stats while building visuals. It then registers the entity, hooks
        /// target-state changes and hides both attack prongs.
        /// </summary>
        public void Init(IID iid,
            Card card,
            int controller,
            ushort standardActions,
            ushort moveActions,
            SCreature.CreatureFlags flags,
            PresentationFlag presentationFlags,
            int attack,
            int curHealth,
            int maxHealth)
        {
            this.iid = iid;
            this.card = card;
            this.controller = controller;
            this.flags = flags;
            this.presentationFlags = presentationFlags;
            this.attack = attack;
            this.curHealth = curHealth;
            this.maxHealth = maxHealth;
            this.standardActions = standardActions;
            this.moveActions = moveActions;
            // Orientation is settled before SetCard so the icons, emblems and art it creates use
            // the right side config and reading rotation.
            OrientToFrontOrBackSide(Controller.Team.Lanes.Front);
            // this.card already holds card, so SetCard detaches and reattaches the same card and
            // then rebuilds every visual from it.
            SetCard(card);
            // Registers under Iid so lookups such as TryGetObject<Creature>(iid) can find this
            // token; OnDestroy removes it again.
            GameController.AddEntity(this);

            var to = GetComponent<TargetableObject>();
            if (XDebug.Verify(to != null, ParamGuard.Guard))
            {
                // Routes TargetableObject state changes to setTargetState for highlights and
                // render layers.
                to.SetTargetState = setTargetState;
            }

            if (XDebug.Verify(AttackProngLeft != null, ParamGuard.Guard))
            {
                // Prongs stay hidden until updateAttackProngs plays a begin clip.
                AttackProngLeft.gameObject.SetActive(false);
            }
            if (XDebug.Verify(AttackProngRight != null, ParamGuard.Guard))
            {
                AttackProngRight.gameObject.SetActive(false);
            }
        }

        public static Creature Instantiate()
        {
            // Clones the creature prefab from the game database; Init must still be called on the
            // returned component.
            GameObject gameObject = UnityEngine.Object.Instantiate<GameObject>(GlobalSingleton<GameDatabase>.Instance.prefabs.creature);
            // Activated in case the prefab is stored inactive, so Awake runs before the caller
            // calls Init.
            gameObject.SetActive(true);
            return gameObject.GetComponent<Creature>();
        }

        public Team Team {
          get {
            // Returns null when no GameController exists, instead of dereferencing it.
            if ( !XDebug.Verify( GameController.IsInstantiated, ParamGuard.Guard ) ) {
              return null;
            }

            GameMode gameMode = GameController.Instance.SGame.GameMode;
            return GameController.GetTeam(TeamIndex);
          }
        }

        public bool HasVisibleEffectFlag( CardEffectFlag flag ) {
            if (HasCard) {
                // Same visibility filter as VisibleHaste and VisibleSwift, with false for a
                // creature that has no card.
                return CardAbilities.VisibleCardEffectFlags( Abilities, CardData ).HasFlags( flag );
            }
            return false;
        }

        public bool CanActivateAbility(Player player, int abilityIndex, bool requireTarget)
        {
            SCardAbility ability;
            // An out-of-range index fails the Verify and returns false before any rule check runs.
            return XDebug.Verify( GetAbility( abilityIndex, out ability ), ParamGuard.Guard ) && CanActivateAbility( player, ability, abilityIndex, requireTarget );
        }

        /// <summary>
        /// Every check must pass: a player, its SPlayer, an SCreature the player can control, the
        /// simulation's own activation rules, and finally the presentation block check. Any failure
        /// returns false at once.
        /// </summary>
        public bool CanActivateAbility(Player player, SCardAbility ability, int abilityIndex, bool requireTarget)
        {
            if ( !XDebug.Verify( player != null, ParamGuard.Guard ) ) {
              return false;
            }

            SGame sgame = GameController.Instance.SGame;
            SPlayer splayer = sgame.GetPlayer( player.Index );
            if ( !XDebug.Verify( splayer != null, ParamGuard.Guard ) ) {
              return false;
            }

            // A creature missing from the simulation, such as one already removed, can never
            // activate abilities.
            SCreature screature = sgame.GetEntity<SCreature>( Iid );
            if ( screature == null ||
                !screature.CanBeControlledBy( sgame, splayer.Index ) ) {
              return false;
            }
            if ( !screature.CanActivateAbility( sgame, splayer, ability, abilityIndex, requireTarget ) ) {
              return false;
            }

            // A true result from this check means activation may go on; false stops it.
            if ( !SCardAbility.CheckActivateAbilityPresentationBlocked( sgame, screature, splayer, ability ) ) {
                return false;
            }

            return true;   
        }

        /// <summary>
        /// Reads abilities through this token's own Abilities and CardData, not the simulation;
        /// ability is left null when the index is out of range.
        /// </summary>
        public bool GetAbility( int abilityIndex, out SCardAbility ability ) {
            ability = null;
            var screature = this;
            // screature here is only this Creature under another name.
            var abilities = screature.Abilities.GetAbilities( screature.CardData );

            if ( XDebug.Verify( abilities.IsValidIdx( abilityIndex ), ParamGuard.Guard ) ) {
                ability = abilities[ abilityIndex ];
                return true;
            }

            return false;
        }

        /// <summary>
        /// True as soon as the simulation yields any non-null target; an empty or all-null target
        /// list gives false.
        /// </summary>
        public bool HasValidTargets(Player player, SCardAbility ability, int abilityIndex)
        {
            SGame sgame = GameController.Instance.SGame;
            SPlayer splayer = sgame.GetPlayer(player.Index);
            SCreature screature = sgame.GetEntity<SCreature>(Iid);
            var targets = sgame.GetTargets(splayer, screature, ability, abilityIndex, null);
            foreach (var target in targets)
            {
                // Null entries are skipped rather than counted.
                if (target != null)
                    return true;
            }
            return false;
        }

        //
        // Private Unity Lifecycle
        //

        public void Awake()
        {
            // Cached before the base Init so anything that runs during initialization finds the
            // selector.
            highlightSelector = GetComponent<HighlightSelector>();
            Init();
        }

        public void Update()
        {
            // Unity's Vector3 equality is approximate, so only real moves rerun orientation;
            // UpdateOrientation stores the new position into oldpos.
            if(transform.position != oldpos) {
                UpdateOrientation();
            }
        }

        public bool CanBeControlledBy(Player player)
        {
            // Passes the team index field and the current lane; lane -1 stands for an unplaced
            // creature.
            return GameController.Instance.CanBeControlledBy(player, controller, Lane);
        }

        //
        // Private Methods
        //

        private Quaternion GetReadingOrientation()
        {
            return GetReadingOrientation(IsOrientedToFrontOrBackSide);
        }

        public static Quaternion GetReadingOrientation(bool frontSide)
        {
            // Flipping 180 degrees about z keeps text and art upright when read from the opposite
            // side of the board.
            return frontSide ? Quaternion.identity : Quaternion.Euler(0f, 0f, -180f);
        }

        /// <summary>
        /// Four-player games use their own front and back layouts; otherwise the two-player ones
        /// apply.
        /// </summary>
        public SideConfig GetSideConfig()
        {
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            if (GameController.Instance.IsFourPlayer)
            {
                return IsOrientedToFrontOrBackSide ? uiData.FrontSideConfig2v2 : uiData.BackSideConfig2v2;
            }
            else
            {
                return IsOrientedToFrontOrBackSide ? uiData.FrontSideConfig : uiData.BackSideConfig;
            }
        }

        /// <summary>
        /// Keeps the emblems upright and at the side config positions; Update runs it after moves
        /// and SetCard runs it directly.
        /// </summary>
        private void UpdateOrientation()
        {
            SideConfig sideConfig = GetSideConfig();
            Quaternion readingOrientation = GetReadingOrientation();
            PowerTextAnchor.localRotation = readingOrientation;
            PowerTextAnchor.localPosition = sideConfig.PowerEmblemPosition;
            HealthTextAnchor.localRotation = readingOrientation;
            HealthTextAnchor.localPosition = sideConfig.HealthEmblemPosition;
            // Recorded last so Update does not run this again until the token moves.
            oldpos = transform.position;
        }

        /// <summary>
        /// Leaving IdleInPlay hides the tooltip unless the card is zoomed. Example: switching to
        /// Attacking with an unzoomed card hides it, while switching back to IdleInPlay leaves the
        /// tooltip as it is.
        /// </summary>
        public void SetState(State state)
        {
            this.state = state;
            if (!(card != null && card.IsZoomed) && state != State.IdleInPlay)
                ShowCardTooltip(false);
        }

        public void SetCard(Card card)
        {
            // Remembers the previously held card so it can be detached before the new card is
            // attached.
            var from = this.card;
            // This removes the old card or switches containers in the case of the card being null;
            if (from != null) {
              from.SetContainerZoomAware( null, 0 );
            }
            // This is the new, real container.
            card.SetContainerZoomAware(this, 0);
            // Pushes the StealthBroken bit onto the card before the art, emblems and glows are
            // built from its stealth state.
            onFlagsChanged();
            UpdateOrientation();
            SetupArt(CardDataOrStealthCardData);
            // Also runs CalculateLifeSupport, which clones the whole game; this is one of the
            // heavier steps here.
            SetupAttackHealthText();
            // Hidden stealth creatures show the stealth data's energy, not their own.
            UpdateEnergy(card.CardDataOrStealthCardData.Energy);
            // Icons are fully rebuilt rather than diffed, because a new card may bring an entirely
            // different icon set.
            InitAbilityIcons();
            // Shadows start off; actionable hover and animations turn them back on.
            EnableShadows(false);
            UpdateActionIndicators();
            UpdateCardText();
            UpdatePersistentFx();
            updateAgileGlow();
            // A card arriving from hand or a zoom may carry another scale; it is reset while the
            // creature holds it.
            card.transform.localScale = Vector3.one;
            // Hides any tooltip still tied to the token from before the card change.
            CardTooltipController.Hide(this);
        }

        public Transform CardTooltipTarget { get { return transform; } }

        /// <summary>
        /// Abilities drive icons, effects, the agile glow and the lane line through Defender and
        /// Backline, so all four are refreshed after overwriting.
        /// </summary>
        public void OverwriteAbilities(SAbilities source)
        {
            if (Card != null)
            {
                Card.OverwriteAbilities(source);
            }
            // Icons are diffed against the current set instead of rebuilt, so changes play their
            // add and remove transitions.
            addRemoveAbilityIcons();
            UpdatePersistentFx();
            updateAgileGlow();
            // May move the token to another line and play a line-change effect if Defender or
            // Backline changed.
            UpdateLaneLine();
        }

        private void onFlagsChanged()
        {
            // Copies the bit onto the card so card-side stealth checks match the creature.
            if (card != null) card.HasBrokenStealth = HasBrokenStealth;
        }

        /// <summary>
        /// Destroys every listed icon object and rebuilds the cycling icons; called from
        /// OrientToFrontOrBackSide because icon position and rotation are fixed when an icon is
        /// created.
        /// </summary>
        public void InitAbilityIcons()
        {
            foreach (var abilityIconGO in abilityIcons)
            {
                Destroy(abilityIconGO);
            }

            abilityIcons.Clear();
            initCyclingIcons();
        }

        /// <summary>
        /// Stops the cycle coroutine before destroying the icons it drives, empties all
        /// bookkeeping, then registers every current icon through addCyclingIcon.
        /// </summary>
        private void initCyclingIcons()
        {
            // Stopped first so the coroutine cannot touch icons that are about to be destroyed.
            cyclingIconsStop();

            GameObjectUtil.SafeDestroy( ref cyclingIconCurrent );
            GameObjectUtil.SafeDestroy( ref cyclingIconNext );
            abilityIconsData.Clear();
            abilityIconAdds.Clear();
            abilityIconRemoves.Clear();
            cyclingIconsSorted.Clear();
            cyclingIconCurrent = null;
            cyclingIconNext = null;
            foreach( var cyclingAbilityIconData in cyclingIconData ) {
                addCyclingIcon( cyclingAbilityIconData );
            }

            if ( cyclingIconsSorted.Count > 1 ) {
                // The queues were just cleared, so the started coroutine skips its transition loop
                // and goes straight to cycling; with one or zero icons nothing cycles and the
                // first one stays bound.
                MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref abilityIconCoroutine, abilityIconCycle());
            }
        }

        /// <summary>
        /// Records the data in both collections. The first call creates and binds the visible icon;
        /// the second creates the spare icon, left unbound; later calls only record data. Example:
        /// three icons registered gives two icon objects, with the third shown by cycling.
        /// </summary>
        private void addCyclingIcon(ICyclingIconData cyclingAbilityIconData)
        {
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            var cfg = GetSideConfig();
            // Throws if another entry already uses this SortOrder.
            cyclingIconsSorted.Add(cyclingAbilityIconData.SortOrder, cyclingAbilityIconData);
            abilityIconsData.Add(cyclingAbilityIconData);
            // Only the first icon is created fully shown, with its lerp toggle on.
            if (cyclingIconCurrent == null)
            {
                cyclingIconCurrent = instantiateCreatureCyclingIcon(cfg);
                cyclingIconCurrent.Bind(cyclingAbilityIconData);
                cyclingIconCurrent.TransitionSec = uiData.CreatureAbilityIconCycleTransitionSec;
                cyclingIconCurrent.ConversionProportion = 1f;
                cyclingIconCurrent.LerpToggleIsOn = true;
                abilityIconInitialScale = cyclingIconCurrent.transform.localScale;
            }
            else if (cyclingIconNext == null)
            {
                // The spare icon is bound later by abilityIconCycleNext or animated in by
                // abilityIconCycle.
                cyclingIconNext = instantiateCreatureCyclingIcon(cfg);
                cyclingIconNext.TransitionSec = uiData.CreatureAbilityIconCycleTransitionSec;
            }
        }

        /// <summary>
        /// Runs in two phases. First it plays each queued remove and then each add as a triggered
        /// animation on the spare icon, swapping icons and waiting transition plus cycle seconds
        /// per step. Then it positions an iterator just past the last changed entry and hides
        /// everything with no entries, shows the only entry once, or cycles forever when there are
        /// two or more.
        /// </summary>
        private IEnumerator abilityIconCycle()
        {
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            ICyclingIconData lastAddedRemoved = null;
            // Re-reads both queue counts on every pass, so entries queued by addRemoveCyclingIcons
            // during the wait are also played.
            while(abilityIconRemoves.Count > 0 || abilityIconAdds.Count > 0)
            {
                string animationName;
                // Removals go first, so an icon leaves before new ones are announced.
                if (abilityIconRemoves.Count > 0)
                {
                    var data = abilityIconRemoves.Dequeue();
                    lastAddedRemoved = data;
                    animationName = data.AnimationNameBase + "Remove";
                }
                else
                {
                    var data = abilityIconAdds.Dequeue();
                    lastAddedRemoved = data;
                    animationName = data.AnimationNameBase + "Add";
                }

                // Looks for a parameter named after the transition; a missing one is logged and
                // skipped with no wait, and the queue moves to its next entry.
                bool isErr = true;
                foreach (var param in cyclingIconNext.Animator.parameters)
                {
                    if (param.name == animationName)
                    {
                        isErr = false;
                        break;
                    }
                }

                if(isErr)
                {
                    XDebug.Log("Failed to find trigger named: {0} on CreatureAbilityIcon", animationName);
                        continue;
                }
        
                // The outgoing icon stops animating and fades out, while the incoming one runs the
                // trigger and fades in; the swap then makes it current.
                cyclingIconCurrent.Animator.enabled = false;
                cyclingIconCurrent.LerpToggleIsOn = false;
                cyclingIconNext.Animator.enabled = true;
                cyclingIconNext.Animator.SetTrigger(animationName);
                cyclingIconNext.LerpToggleIsOn = true;
                Algorithm.Swap(ref cyclingIconCurrent, ref cyclingIconNext);

                // Each transition holds for its transition time plus the normal cycle time before
                // the next one starts.
                yield return new WaitForSeconds(uiData.CreatureAbilityIconCycleTransitionSec + uiData.CreatureAbilityIconCycleSec);
            }

            //Figure out how many left, if only one make sure it doesn't change
            cyclingIconCurrent.Animator.enabled = false;
            cyclingIconNext.Animator.enabled = false;

            // Advances to the entry that changed last, so cycling resumes with the entry after it.
            // A removed entry has already left cyclingIconsSorted, so the iterator runs to the end
            // and the next step wraps to the first entry.
            var cycleIterator = cyclingIconsSorted.GetEnumerator();
            while (cycleIterator.MoveNext())
            {
                var data = cycleIterator.Current.Value;
                if (data != null && data == lastAddedRemoved)
                {
                    break;
                }
            }

            // Branches on how many icons are left after all transitions have played.
            switch (cyclingIconsSorted.Count)
            {
                case 0:
                    cyclingIconCurrent.LerpToggleIsOn = false;
                    cyclingIconNext.LerpToggleIsOn = false;
                    yield break;
                // Binds the only entry once and ends, so a single icon stays still instead of
                // blinking through itself.
                case 1:
                {
                    abilityIconCycleNext(ref cycleIterator);
                }
                break;
                // Never ends by itself; it stops only through cyclingIconsStop or when
                // SafeStartSingleCoroutine replaces it.
                default:
                {
                    while (true)
                    {
                        abilityIconCycleNext(ref cycleIterator);
                        yield return new WaitForSeconds(uiData.CreatureAbilityIconCycleTransitionSec + uiData.CreatureAbilityIconCycleSec);
                    }
                }
            }
        }

        /// <summary>
        /// Unbinds and fades out the current icon, binds the next entry to the spare icon at its
        /// initial scale and fades it in, then swaps. The enumerator is passed by ref so a wrap
        /// replaces the caller's iterator too: with entries A and B and the iterator on B, MoveNext
        /// fails, a fresh enumerator is made and A is shown.
        /// </summary>
        private void abilityIconCycleNext(ref IEnumerator<KeyValuePair<ulong, ICyclingIconData>> enumerator)
        {
            cyclingIconCurrent.Bind(null);
            cyclingIconCurrent.LerpToggleIsOn = false;
            // An exhausted enumerator is replaced and moved to the first entry; on an empty list
            // Current would then be read with nothing under it, which is why abilityIconCycle ends
            // early for zero entries.
            if (!enumerator.MoveNext() )
            {
                enumerator = cyclingIconsSorted.GetEnumerator();
                enumerator.MoveNext();
            }

            var data = enumerator.Current.Value;
            cyclingIconNext.Bind( data );
            // Resets scale that a previous add or remove animation may have changed.
            cyclingIconNext.transform.localScale = abilityIconInitialScale;
            cyclingIconNext.LerpToggleIsOn = true;
            Algorithm.Swap( ref cyclingIconCurrent, ref cyclingIconNext );
        }

        
        /// <summary>
        /// Yields nothing without a card; otherwise standard actions, move, energy and then ability
        /// icons, in that order.
        /// </summary>
        private IEnumerable<ICyclingIconData> cyclingIconData {
            get {
                if(HasCard) {
                    //-----STANDARD------------------
                    switch(StandardActionsForTooltip) {
                        case 2:
                            yield return CreatureCyclingIcon.StandardAction2;
                            break;
                        case 3:
                            yield return CreatureCyclingIcon.StandardAction3;
                            break;
                        case 0:
                        case 1:
                            break;
                        default:
                            yield return CreatureCyclingIcon.StandardActionPlus;
                            break;
                    }
                    //-----MOVE------------------
                    if (MoveActionsForTooltip > 0) {
                        yield return CreatureCyclingIcon.MoveAction;
                    }

                    //-----ENERGY------------------
                    if (!HasStealthAndIdentityHidden && this.CardData.HasEnergy && Energy >= 0)  {
                        // Made once and reused so successive sets contain the same energy entry.
                        if(cyclingEnergyIconData == null) {
                            cyclingEnergyIconData = new CyclingEnergyIconData(this);
                        }
                        yield return cyclingEnergyIconData;
                    }

                    //-----ABILITIES------------------
                    var abilities = Abilities.GetAbilities(CardData);
                    // Only active abilities revealed to the local player produce icons.
                    if(abilities != null && abilities.Length > 0) {
                        // Shared across all abilities, so a keyword or ability data already
                        // yielded is never yielded twice in one pass.
                        var seenAbilityData = new HashSet<CardAbilityData>();
                        var effectFlagsRevealed = CardAbilities.ActiveAndVisibleCardEffectFlags( CardDataOrStealthCardData, Abilities ); 
                        foreach(var ability in abilities) { 
                            // Keyword icons come first and are driven by revealed effect flags,
                            // not by which ability grants them; in practice they are all yielded
                            // during the first qualifying ability, since seenAbilityData blocks
                            // repeats after that.
                            if ( Abilities.IsActiveAbility(CardData, ability) && Player.IsAbilityRevealedToLocalPlayer(ability) ) {
                                foreach( var keywordData in CardEffect.KeywordList ) {
                                    // Any overlap between revealed flags and the keyword's flags
                                    // counts. Example: an ability granting Haste and Swift yields
                                    // the icons for both keywords before the ability's own icon.
                                    if ((effectFlagsRevealed & keywordData.data.effectFlags).HasAnyFlags 
                                        && seenAbilityData.Add(keywordData.data)) {
                                            ICyclingIconData cyclingIconData = CyclingAbilityIconData.Get(keywordData.data);
                                            if(cyclingIconData != null) {
                                                yield return cyclingIconData;
                                            }
                                        }
                                    }
                                    // After its keywords, the ability's own data gets an icon
                                    // once; Get may return null, in which case nothing is yielded.
                                    if (seenAbilityData.Add(ability.Data)) {
                                        ICyclingIconData cyclingIconData = CyclingAbilityIconData.Get(ability.Data);
                                        if(cyclingIconData != null) {
                                            yield return cyclingIconData;
                                        }
                                    }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears the listed icon objects and then diffs the cycling icons, keeping transitions
        /// rather than rebuilding.
        /// </summary>
        private void addRemoveAbilityIcons()
        {
            foreach (var abilityIconGO in abilityIcons)
            {
                Destroy(abilityIconGO);
            }

            abilityIcons.Clear();
            addRemoveCyclingIcons();
        }

        /// <summary>
        /// Diffs the current icon set against a fresh one, queues the differences as remove and add
        /// transitions, and keeps cyclingIconsSorted and abilityIconsData in step with the new set
        /// straight away.
        /// </summary>
        private void addRemoveCyclingIcons()
        {
            // Enumerates the cyclingIconData iterator once into a set for the comparisons below.
            var newCyclingIconData = new HashSet<ICyclingIconData>(cyclingIconData);

            // The array named added holds entries present before but missing now, and they are
            // queued as removals; the array named removed holds entries that newly appear, and
            // they are queued as adds. Example: old {Move, Energy}, new {Energy, StandardAction2}
            // gives added [Move] and removed [StandardAction2].
            var added = abilityIconsData.Except(newCyclingIconData).ToArray();
            var removed = newCyclingIconData.Except(abilityIconsData).ToArray();

            // Records whether transitions were already queued before this diff; a coroutine is
            // only started on the empty-to-non-empty change, and already queued work is left to
            // the running loop, which re-reads the queues.
            bool didAdd = abilityIconRemoves.Count > 0 || abilityIconAdds.Count > 0;
            foreach (var data in added)
            {
                abilityIconRemoves.Enqueue(data);
                cyclingIconsSorted.Remove(data.SortOrder);
                abilityIconsData.Remove(data);
            }

            foreach (var data in removed)
            {
                abilityIconAdds.Enqueue(data);
                // Throws if another entry with the same SortOrder is still held.
                cyclingIconsSorted.Add(data.SortOrder, data);
                abilityIconsData.Add(data);
            }

            // True when there is now any queued transition.
            var didRemove = abilityIconRemoves.Count > 0 || abilityIconAdds.Count > 0;

            if (!didAdd && didRemove)
            {
                var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;

                var cfg = GetSideConfig();
                // abilityIconCycle dereferences both icons, so any missing one is created before
                // it starts.
                if (cyclingIconCurrent == null)
                {
                    cyclingIconCurrent = instantiateCreatureCyclingIcon(cfg);
                    cyclingIconCurrent.TransitionSec = uiData.CreatureAbilityIconCycleTransitionSec;
                    abilityIconInitialScale = cyclingIconCurrent.transform.localScale;
                }

                if (cyclingIconNext == null)
                {
                    cyclingIconNext = instantiateCreatureCyclingIcon(cfg);
                    cyclingIconNext.TransitionSec = uiData.CreatureAbilityIconCycleTransitionSec;
                }

                MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref abilityIconCoroutine, abilityIconCycle());
            }

        }

        /// <summary>
        /// Parents the icon under AnimationRoot without keeping world position, so it follows hover
        /// and combat animation and sits at the side config offset in reading orientation.
        /// </summary>
        private CreatureCyclingIcon instantiateCreatureCyclingIcon(SideConfig sideConfig)
        {
            // Created locally under AnimationRoot (worldPositionStays false), so the offset below
            // is relative to the animated root.
            GameObject abilityIconGO = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.abilityIcon, AnimationRoot.transform, false);
            abilityIconGO.transform.localRotation = GetReadingOrientation();
            abilityIconGO.transform.localPosition = sideConfig.AbilityIconOffset;
            return abilityIconGO.GetComponent<CreatureCyclingIcon>();
        }

        private void cyclingIconsStop()
        {
            MonoBehaviourUtil.SafeStopCoroutine(this, ref abilityIconCoroutine);
        }

        /// <summary>
        /// Applies new reveal bits to the card first, because CardDataOrStealthCardData and
        /// HasStealthAndIdentityHidden read them, then refreshes art, emblems, icons, energy,
        /// indicators, text, glow and effects. Without a card nothing happens.
        /// </summary>
        public void SetReveal(uint revealed, uint revealedStealth, bool showIcon)
        {
            if (HasCard)
            {
                var wasRevealed = card.RevealedFlags;
                card.SetReveal(revealed, revealedStealth, showIcon);
                SetupArt(CardDataOrStealthCardData);
                SetupAttackHealthText();
                addRemoveCyclingIcons();
                // Shows the stealth data's energy while hidden, falling back to 0 if the database
                // instance is missing, and the creature's own energy otherwise.
                UpdateEnergy(HasStealthAndIdentityHidden ? BrisaTec.Util.MTSingleton<CardDatabase>.Instance?.StealthCreatureCardData.Energy ?? 0 : Energy);
                UpdateActionIndicators();
                UpdateCardText();
                // Agility glow isn't processed atomically like it is in the string parse, so we need
                // to update it if the agility flag changes.
                updateAgileGlow();
                UpdatePersistentFx();
            }
        }

        /// <summary>
        /// Syncs ability effects through FxUtil, then keeps one stealth aura while stealth is
        /// intact: the hidden-identity prefab when hidden, the owner prefab otherwise, or none once
        /// stealth is broken or absent.
        /// </summary>
        public void UpdatePersistentFx()
        {
            // The persistentFxs list is passed by ref so FxUtil can add and remove entries as
            // abilities change.
            FxUtil.UpdatePersistentFx(this, Abilities.GetAbilities(CardData), ref persistentFxs);
            // Broken stealth removes the aura even though the card still has stealth.
            if (HasStealth && !HasBrokenStealth)
            {
                FxRoot stealthFxPrefab;
                if (card.HasStealthAndIdentityHidden)
                {
                    stealthFxPrefab = GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureStealthHiddenPersistentFx;
                }
                else
                {
                    stealthFxPrefab = GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureStealthOwnerPersistentFx;
                }
                // A running aura from a different prefab, or with no prefab wanted, is stopped
                // before the new one is considered.
                if (stealthFx != null)
                {
                    if (stealthFxPrefab == null || stealthFxPrefab.name != stealthFx.name)
                    {
                        FxUtil.SafeStopFx(ref stealthFx);
                    }
                }
                // Starts an aura only when none with this prefab's name is running, so repeated
                // calls do not stack copies.
                if (stealthFxPrefab != null && (stealthFx == null || stealthFx.name != stealthFxPrefab.name))
                {
                    var parent = GameController.Instance.CreaturePersistentFxParent;
                    var fxParams = new FxParams(new FxEntity(this), new FxEntity(this));
                    stealthFx = FxRoot.PlayFromPrefab(stealthFxPrefab, fxParams, parent);
                }
            }
            else
            {
                // No stealth, or broken stealth, means no aura.
                FxUtil.SafeStopFx(ref stealthFx);
            }
        }

        /// <summary>
        /// Clears both the ability effects and the stealth aura; used when the creature leaves
        /// play.
        /// </summary>
        private void RemovePersistentFx()
        {
            FxUtil.RemoveAllFxs(ref persistentFxs);
            FxUtil.SafeStopFx(ref stealthFx);
        }

        /// <summary>
        /// Chooses the glow prefab by how the creature blocks: defender, lurker or default. When
        /// Agile is no longer visible it only sets the glow animator's Enabled bool to false, and
        /// onAgileGlowDisabled destroys the object when its disable animation raises the event.
        /// </summary>
        private void updateAgileGlow()
        {
            if (HasVisibleEffectFlag(CardEffectFlag.Agile))
            {
                if (BlocksLikeDefender)
                {
                    setAgileGlowFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureAgileDefender);
                }
                else if (BlocksLikeLurker)
                {
                    setAgileGlowFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureAgileLurker);
                }
                else
                {
                    setAgileGlowFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureAgileDefault);
                }
            }
            else if (agileGlow != null && agileGlow.ExistsInScene())
            {
                // The glow fades out through its own animation instead of being destroyed here.
                var ani = agileGlow.GetComponent<Animator>();
                if (XDebug.Verify(ani != null, ParamGuard.Guard))
                {
                    ani.SetBool(animatorParamAgileGlowEnabled, false);
                }
            }
        }

        /// <summary>
        /// Hashed once so every SetBool call reuses the parameter id instead of hashing the name.
        /// </summary>
        private static readonly int animatorParamAgileGlowEnabled = Animator.StringToHash("Enabled");

        /// <summary>
        /// Keeps the current glow when it came from the same prefab, recognized by Unity's default
        /// clone name. Otherwise the old glow gets Enabled false so it animates out, and a new
        /// instance becomes agileGlow; the old one destroys itself later through
        /// onAgileGlowDisabled. Example: a default glow when Defender appears fades out while a
        /// defender glow is created.
        /// </summary>
        private void setAgileGlowFromPrefab(GameObject agileGlowPrefab)
        {
            if (agileGlow != null)
            {
                // Instantiate names copies with the prefab name plus "(Clone)", which is what this
                // compares against.
                var agileGlowMatchesCurrentType = (agileGlow.name == agileGlowPrefab.name + "(Clone)");
                var ani = agileGlow.GetComponent<Animator>();
                if (XDebug.Verify(ani != null, ParamGuard.Guard))
                {
                    ani.SetBool(animatorParamAgileGlowEnabled, agileGlowMatchesCurrentType);
                }

                // Only a mismatched type gets a new instance; a matching one is just re-enabled
                // above.
                if (!agileGlowMatchesCurrentType)
                {
                    setAgileGlow(Instantiate(agileGlowPrefab, AnimationRoot.transform, false));
                }
            }
            else
            {
                setAgileGlow(Instantiate(agileGlowPrefab, AnimationRoot.transform, false));
            }
        }

        /// <summary>
        /// Replaces the tracked glow and subscribes to its animation event, so it can clean itself
        /// up once disabled.
        /// </summary>
        private void setAgileGlow(GameObject glow)
        {
            agileGlow = glow;
            var eventDelegate = glow.GetComponent<AnimateEventDelegateThis>();
            if (eventDelegate != null)
            {
                // Event1 is the hook the glow's disable animation uses to reach
                // onAgileGlowDisabled.
                eventDelegate.Event1.AddListener(onAgileGlowDisabled);
            }
        }

        /// <summary>
        /// Destroys a glow that has been replaced, or the current glow once its disable animation
        /// is essentially complete. A current glow still playing is kept, so a late event cannot
        /// remove a glow that was just re-enabled.
        /// </summary>
        private void onAgileGlowDisabled(AnimateEventDelegateThis sender)
        {
            if (sender.ExistsInScene() &&
                (agileGlow != sender.gameObject || !isAgileGlowing(sender.gameObject)))
            {
                if (sender.gameObject == agileGlow)
                {
                    agileGlow = null;
                }
                Destroy(sender.gameObject);
            }
        }

        /// <summary>
        /// Counts a glow as finished only when its animator is in the default.Disabled state past
        /// 95 percent of the clip; a missing glow or animator reads as not glowing.
        /// </summary>
        private bool isAgileGlowing(GameObject glow)
        {
            if (glow != null && glow.ExistsInScene())
            {
                var eventDelegate = glow.GetComponent<Animator>();
                if (eventDelegate != null)
                {
                    AnimatorStateInfo stateInfo = eventDelegate.GetCurrentAnimatorStateInfo(0);
                    // Example: normalizedTime 0.97 in default.Disabled gives false, while 0.5 in
                    // that state or any other state gives true.
                    return !(stateInfo.IsName("default.Disabled") && stateInfo.normalizedTime > 0.95f);
                }
            }
            return false;
        }

        /// <summary>
        /// Stores the side, moves art and emblems to that side config's positions, then rebuilds
        /// icons because their placement is fixed when each icon is created.
        /// </summary>
        public void OrientToFrontOrBackSide(bool frontOrBack)
        {
            IsOrientedToFrontOrBackSide = frontOrBack;
            var sideConfig = GetSideConfig();
            art.transform.localPosition = sideConfig.ArtPosition;
            PowerTextAnchor.localPosition = sideConfig.PowerEmblemPosition;
            HealthTextAnchor.localPosition = sideConfig.HealthEmblemPosition;
            // Icons cannot be moved in place, so they are destroyed and recreated at the new
            // side's offset.
            InitAbilityIcons();
        }

        /// <summary>
        /// Hides the tooltip, frees the art material, unregisters from GameController when it still
        /// exists, clears a drag this token owned, and destroys detached emblem spring targets.
        /// </summary>
        public void OnDestroy()
        {
            CardTooltipController.Hide(this);

            // Renderer.material returns a per-renderer instance, and SetupArt may also make one
            // with new Material; such instances are not freed with the GameObject, so it is
            // destroyed here.
            DestroyImmediate(art.material);
            art.material = null;

            // GameController may already be gone during scene teardown, so its cleanup is skipped
            // then.
            if (BrisaTec.Util.SceneSingleton<GameController>.Instance != null)
            {
                GameController.RemoveEntity(Iid);
                // Clearing the modal state ends the drag so no dragging state is left pointing at
                // a destroyed creature.
                if (Dragging)
                    ModalStates.Instance.Clear(ModalState.CreatureDragging);
            }

            // The spring targets are the emblem objects, moved out of this hierarchy by
            // initializeSpringAnchor, so they would not be destroyed along with the creature.
            DestroySpringAnchor(ref attackSpringAnchor, onAttackSpringAnchorRest);
            DestroySpringAnchor(ref healthSpringAnchor, onHealthSpringAnchorRest);
        }

        /// <summary>
        /// Unsubscribes the rest callback, destroys the detached target if it still exists, and
        /// clears the field through the ref parameter.
        /// </summary>
        private void DestroySpringAnchor(ref SpringAnchor anchor, EventHandler callback)
        {
            if (anchor != null)
            {
                // A spring component already destroyed with the object needs no unsubscribe.
                if (anchor.gameObject.ExistsInScene())
                {
                    anchor.OnAtRest -= callback;
                    if (anchor.Target != null && anchor.Target.ExistsInScene())
                    {
                        // Destroys the emblem left under CreatureSpringAnchorParent.
                        Destroy(anchor.Target.gameObject);
                    }
                }
                anchor = null;
            }
        }

        //
        // IBeginPlayPhaseHandler
        //

        public void OnBeginPlayPhase(bool resume)
        {
            // Turn phase changes alter what the creature may do, so hover, glow and prongs are
            // recomputed.
            UpdateActionIndicators();
        }

        //
        // IEndPlayPhaseHandler
        //

        public void OnEndPlayPhase()
        {
            UpdateActionIndicators();
        }

        //
        // Public Methods
        //

        public int GetLaneLine() { 
            // Returns 0 for a defender, 2 for a lurker and 1 otherwise; a creature whose identity
            // is hidden by stealth always returns 1, sitting on the same line as an ordinary
            // creature.
            if(!HasStealthAndIdentityHidden) {
                if(BlocksLikeDefender) {
                    return 0;
                }
                else if(BlocksLikeLurker) {
                    return 2;
                }
            }
            return 1;
          
         }

        public bool IsLurker
        {
            // Defender takes priority: a creature with both Defender and Backline counts as a
            // defender, not a lurker.
            get { return HasEffectFlag(CardEffectFlag.Backline) && !HasEffectFlag(CardEffectFlag.Defender); }
        }

        public bool IsDefender
        {
            get { return HasEffectFlag(CardEffectFlag.Defender); }
        }

        /// <summary>
        /// Intact stealth suppresses both blocking lines; once stealth is broken the keyword
        /// applies again.
        /// </summary>
        private bool BlocksLikeLurker { get { return IsLurker && (!HasStealth || (HasStealth && HasBrokenStealth)); } }
        private bool BlocksLikeDefender { get { return IsDefender && (!HasStealth || (HasStealth && HasBrokenStealth)); } }

        /// <summary>
        /// Clones the game as a non-omniscient preview, adds a Silenced ability to this creature in
        /// the clone, resolves triggers and reports whether the creature is then dead. The result
        /// drives HealthText.LifeSupport, and it clones the full game on every call.
        /// </summary>
        public bool CalculateLifeSupport()
        {
            // Works on a clone so the live simulation is not changed.
            SGame simulationSGame = GameController.Instance.SGame.Clone(true, false, -1, false);
            simulationSGame.IsPreview = true;
            simulationSGame.IsNonOmniscient = true;
            SCreature screature = simulationSGame.GetEntity<SCreature>(Iid);
            if (screature == null)
            {
                return false;
            }
            // Returns false when the Silenced ability data cannot be found.
            var silencedCardData = MTSingleton<CardAbilityDatabase>.Instance.GetByName("Silenced");
            if (!XDebug.Verify(silencedCardData != null, ParamGuard.Guard))
            {
                return false;
            }
            SActivationContext context = new SActivationContext(simulationSGame, screature);
            // Built with an invalid GUID and no values, revealed to all players of the clone.
            SCardAbility silencedCrudeVersion = new SCardAbility(silencedCardData, GUID.Invalid, SCardAbility.Flags.None, new BrisaTec.Ccg.AbilityValue[0], simulationSGame.AllPlayersRevealedFlags);
            screature.AddAbility(ref context, silencedCrudeVersion);
            // Runs the triggers that adding the ability causes before checking IsAlive.
            GameSimulator.ProcessTriggerQueue(simulationSGame);
            return !screature.IsAlive;
        }

        /// <summary>
        /// Rebuilds both emblems from the mirrored fields and pushes power and health onto the
        /// card. HealthText.LifeSupport comes from CalculateLifeSupport, which clones the game.
        /// </summary>
        public void SetupAttackHealthText()
        {
            PowerText.BaseValue = DefaultAttack;
            PowerText.CurrentValue = Attack;
            // Power has no separate maximum, so the current value doubles as it.
            PowerText.MaxValue = Attack;
            PowerText.HasStealthAndHidden = HasStealthAndIdentityHidden;
            PowerText.SpecialBuffed = false;
            PowerText.Rebuild();
            
            HealthText.BaseValue = DefaultHealth;
            HealthText.CurrentValue = CurHealth;
            HealthText.MaxValue = MaxHealth;
            // The heavy step of this method, since it clones and simulates the game.
            HealthText.LifeSupport = CalculateLifeSupport();
            HealthText.HasStealthAndHidden = HasStealthAndIdentityHidden;
            HealthText.Rebuild();

            // The card's text gets the unclamped power, which can be negative, while the emblem
            // shows Attack.
            if (card != null)
            {
                card.Attack = UnclampedAttack;
                card.SetHealth(CurHealth, MaxHealth);
            }
        }

        /// <summary>
        /// Integer average of max health and power: 5 health and 2 power give 3, and 1 and 0 give
        /// 0.
        /// </summary>
        public int DefaultFxIntensity { get { return (MaxHealth + Attack) / 2; } }

        public FxRoot PlayFxFromPrefab(FxRoot fxPrefab)
        {
            return PlayFxFromPrefab(fxPrefab, this, DefaultFxIntensity);
        }

        //Defaulting to front GUID, back is normal, token is backtoken
        private GUID getFraming(CardData carddata)
        {
            // Missing card data gives GUID.Invalid, which SetupArt then compares against the
            // current framing.
            if (!XDebug.Verify(carddata != null, ParamGuard.Guard)) {
                return GUID.Invalid;
            }

            //front should use token, as should back if it doesn't have a backtoken
            GUID framing = Controller == GameController.Instance.FrontPlayer || (carddata.backtoken == GUID.Invalid) ? carddata.token : carddata.backtoken;
          
            // A token override expression is evaluated against the live simulation entity; only a
            // result other than Invalid replaces the framing from the front or back rule.
            if(carddata.tokenOverride != null) {
                var sgame = GameController.Instance.SGame;
                var sentity = sgame != null ? sgame.GetEntity<SCreature>(Iid) : null;
                if(sgame != null && sentity != null) {
                    var sactivationcontext = new SActivationContext( sgame, sentity.ISEntity );
                    GUID tokenOverride = carddata.tokenOverride.Evaluate(ref sactivationcontext);
                    if(tokenOverride != GUID.Invalid) {
                        framing = tokenOverride;
                    }
                }
            }

            // Ability framings are applied in ability order after the override, so the last
            // revealed ability with a valid alternate framing wins over everything before it.
            foreach( var ability in Abilities.GetAbilities( carddata ) ) {
                if ( Player.IsAbilityRevealedToLocalPlayer(ability) &&  ability.Data.AlternateTokenFraming != null ) {
                    var sgame = GameController.Instance.SGame;
                    var sentity = sgame != null ? sgame.GetEntity<SCreature>(Iid) : null;
                    if(sgame != null && sentity != null) {
                        var sactivationcontext = new SActivationContext( sgame, sentity.ISEntity );
                        GUID alternateTokenFraming = ability.Data.AlternateTokenFraming.Evaluate(ref sactivationcontext);
                        if(alternateTokenFraming != GUID.Invalid) {
                            framing = alternateTokenFraming;
                        }
                    }
                }
            }
            
            return framing;
        }

        /// <summary>
        /// Returns early when the framing GUID is unchanged. Otherwise it either reuses the card's
        /// loaded texture when the card art source matches this framing, or loads the framing
        /// texture into a fresh material, then sets offset and scale, rotates for reading and
        /// records the framing.
        /// </summary>
        public void SetupArt(CardData carddata)
        {
            GUID newFraming = getFraming(carddata);
            if(newFraming == currentFraming) {
                return;
            }
            Texture2D artwork;
            // Sharing the card's texture avoids a second load of the same art.
            if (ArtDatabase.Instance.CompareSource(carddata.art, newFraming))
            {
                // To support two creatures using the same art at different scales, we need to instance their materials.
                // But to prevent each token from having to load its own copy of the texture, we still share the texture.
                artwork = (Texture2D)card.artMesh.material.mainTexture;
                art.material.SetTexture("_MainTex", artwork);
            }
            else
            {
                artwork = CardUtil.LoadTexture(newFraming);
                // Copies the material so the new texture does not change the shared material.
                art.material = new Material(art.material);
                art.material.mainTexture = artwork;
            }

            // Fits the texture region to the token using the configured inverse aspect ratio.
            ArtDatabase.Instance.SetMaterialOffsetScale(art.material, artwork, newFraming, GlobalSingleton<GameDatabase>.Instance.uiData.TokenArtInverseAspectRatio);
            art.transform.localRotation = GetReadingOrientation();
            // Recorded last so a future call with the same framing returns early.
            currentFraming = newFraming;
        }

        public void UpdateCardText()
        {
            if (card != null)
            {
                card.UpdateText(null);
            }
        }

        /// <summary>
        /// Acts only for cards that have energy: writes the value onto the card and its text,
        /// refreshes indicators, and, while the identity is visible, updates the energy icon data.
        /// The icon data must already exist; cyclingIconData creates it.
        /// </summary>
        public void UpdateEnergy(int energy)
        {
            if (Card != null && this.Card.CardData.HasEnergy)
            {
                if (card != null)
                {
                    card.Energy = energy;
                    card.UpdateText(null);
                }

                UpdateActionIndicators();
                if(!HasStealthAndIdentityHidden )
                {
                    // The energy icon is created by the cyclingIconData enumeration, so a missing
                    // one is logged instead of created here.
                    if(XDebug.Verify(cyclingEnergyIconData != null, ParamGuard.Guard)) {
                        cyclingEnergyIconData.Energy = energy;    
                    }
                }
            }
        }

        /// <summary>
        /// Accepts a card only when it already names this creature as its logical container, and
        /// then just stores the reference.
        /// </summary>
        public void AddLogical(BaseCard baseCard)
        {
            var card = baseCard as Card;
            if (!XDebug.Verify(card != null && card.LogicalContainer == this as ICardContainer, ParamGuard.Guard))
            {
                return;
            }
            this.card = card;
        }

        /// <summary>
        /// Clears the held card only when the card's logical container is this creature.
        /// </summary>
        public void RemoveLogical(BaseCard baseCard)
        {
            if (!XDebug.Verify(Card == card, ParamGuard.Guard))
            {
                return;
            }

            if (!XDebug.Verify(card.LogicalContainer == this as ICardContainer, ParamGuard.Guard))
            {
                return;
            }

            this.card = null;
        }

        /// <summary>
        /// Reparents the card only when the card names this as its visual container and is the card
        /// already held logically, so AddLogical must come first.
        /// </summary>
        public void AddVisual(BaseCard baseCard, int index)
        {
            var card = baseCard as Card;
            if (!XDebug.Verify(card != null && card.VisualContainer == this as ICardContainer && Card == card, ParamGuard.Guard))
            {
                return;
            }
            // Keeps the card under the creature while it is in play.
            card.transform.SetParent(this.transform);
        }

        public void RemoveVisual(BaseCard baseCard)
        {
            var card = baseCard as Card;
            if (!XDebug.Verify(card != null && card.VisualContainer == this as ICardContainer && Card == card, ParamGuard.Guard))
            {
                return;
            }
            this.card.transform.SetParent(null);
        }

        public void Select(BaseCard card, SelectionController selector)
        {
            // Do nothing:  this is the card's single selection container.
        }

        public void Unselect(BaseCard card, SelectionController selector)
        {
            // Do nothing:  this is the card's single selection container.
        }

        public bool SelectNext(int dir) { return false; }

        /// <summary>
        /// Only the held card has an index; any other card gets -1.
        /// </summary>
        public int LogicalIndex(BaseCard card) { return (this.card == card) ? 0 : -1; }

        public int VisualIndex(BaseCard card) { return (this.card == card) ? 0 : -1; }

        public Transform PlaceholderParent
        {
            get { return transform; }
        }

        /// <summary>
        /// Places the card at the creature's spot on its current line, falling back to previousLane
        /// while the creature is being removed. Without any lane it reports the origin and unit
        /// scale; the rotation always follows the creature's rotation in reading orientation.
        /// </summary>
        public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            // previousLane covers the window where lane has already been cleared during removal.
            Lane lane = (this.lane != null) ? this.lane : this.previousLane;
            if (XDebug.Verify(lane != null, ParamGuard.Guard))
            {
                lane.GetCreaturePosition(out pos, out rot, out sca, GetLaneLine());
            }
            else
            {
                pos = Vector3.zero;
                sca = Vector3.one;
            }
            // Rotation is set in both branches, overriding whatever the lane reported.
            rot = transform.rotation * GetReadingOrientation();
        }

        public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            // The placeholder system is supposed to be card-agnostic -- they should all have the same shape.
            XDebug.Verify(placeholder.card != null, ParamGuard.Guard);
            // Runs even if the placeholder has no card, after the Verify has logged that.
            GetCardPosition(placeholder.card, out pos, out rot, out sca);
        }

        /// <summary>
        /// Snaps an idle creature to its line position, plays a transition effect when the line
        /// changed since the last call, swaps the token mesh and highlight textures for the current
        /// line, and records the line.
        /// </summary>
        public void UpdateLaneLine()
        {
          // Only idle creatures are snapped; moving or attacking creatures keep the positions
          // their animations give them.
          if ( IdleInPlay && lane != null ) {
            Vector3 pos;
            Vector3 dir;
            Quaternion rot;
            lane.GetCreaturePosition( out pos, out rot, out dir, GetLaneLine() );
            transform.position = pos;
          }
          var prefabs = GlobalSingleton<GameDatabase>.Instance.prefabs;
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            int mLaneLine = laneLine;
            int mLineIndexCurrent = GetLaneLine();
            FxRoot alternateLaneLineTransitionFX = null;

        // Chooses the effect from the previous and current line: for example 1 to 0 plays
        // NormalToDefender and 2 to 1 plays LurkerToNormal. An unchanged line, or the initial -1,
        // plays nothing.
        if ( mLaneLine == 0 ) {
            if ( mLineIndexCurrent == 1 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureDefenderToNormalFx;
            }
            else if ( mLineIndexCurrent == 2 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureDefenderToLurkerFx;
            }
        }
        if ( mLaneLine == 1 ) {
            if ( mLineIndexCurrent == 0 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureNormalToDefenderFx;
            }
            else if ( mLineIndexCurrent == 2 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureNormalToLurkerFx;
            }
        }
        if ( mLaneLine == 2 ) { //backline
            if ( mLineIndexCurrent == 0 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureLurkerToDefenderFx;
            }
            else if ( mLineIndexCurrent == 1 ) {
                alternateLaneLineTransitionFX = prefabs.CreatureLurkerToNormalFx;
            }
        }

        // No effect is played when the line did not change.
        if (alternateLaneLineTransitionFX != null)
            PlayFxFromPrefab(alternateLaneLineTransitionFX);

        if ( mLineIndexCurrent == 0 ) {
            updateMesh( uiData.CreatureTokenMeshDefender, uiData.CreatureTokenMaterialDefender );
            updateHighlightTexture( uiData.CreatureTokenHighlightDefender );
        }
        else if ( mLineIndexCurrent == 2 ) {
            updateMesh( uiData.CreatureTokenMeshBackline, uiData.CreatureTokenMaterialBackline );
            updateHighlightTexture( uiData.CreatureTokenHighlightBackline );
        }
        else {
            updateMesh( uiData.CreatureTokenMeshDefault, uiData.CreatureTokenMaterialDefault );
            updateHighlightTexture( uiData.CreatureTokenHighlightDefault );
        }

            // Stored for the next comparison.
            laneLine = GetLaneLine();
        }

        ///<summary> Makes creatures use different meshes based on lanes</summary>
        private void updateMesh(Mesh mesh, Material material)
        {
            // The collider gets the same mesh, so clicks and raycasts match the visible shape.
            var backgroundMeshFilter = background.gameObject.GetComponent< MeshFilter >();
            if (XDebug.Verify(backgroundMeshFilter != null, ParamGuard.Guard))
            {
                backgroundMeshFilter.sharedMesh = mesh;
            }
            background.material = material;
            meshCollider.sharedMesh = mesh;
            // Starts from 0, so a mesh with every vertex at z at or below 0 gives a nose of 0.
            TokenNose = 0;
            foreach(Vector3 vertex in mesh.vertices)
            {
                TokenNose = Mathf.Max(TokenNose, vertex.z);
            }
        }

        /// <summary>
        /// Finds the lowest mesh vertex along local z, scaled by the world z scale, and returns the
        /// point that distance from AnimationRoot along the creature's up axis. Example: lowest z
        /// -0.5 with lossy z scale 2 gives a point 1 unit against up.
        /// </summary>
        public Vector3 GetBottomVertex()
        {
            var mesh = meshCollider.sharedMesh;
            var lowestVertexDepth = float.MaxValue;
            foreach(var vertex in mesh.vertices)
            {
                // Scaling each vertex before taking the minimum accounts for a negative scale
                // flipping which vertex is lowest.
                lowestVertexDepth = Mathf.Min(lowestVertexDepth, vertex.z * transform.lossyScale.z);
            }
            return AnimationRoot.transform.position + transform.rotation * Vector3.up * lowestVertexDepth;
        }

        /// <summary>
        /// Skips the texture change when the highlight already uses this texture.
        /// </summary>
        private static void updateHighlightTexture(Highlight highlight, Texture texture)
        {
            if (highlight != null && highlight.Texture != texture)
            {
                highlight.SetTexture(texture);
            }
        }

        /// <summary>
        /// All six highlight styles share the line's texture so every outline matches the current
        /// mesh.
        /// </summary>
        private void updateHighlightTexture(Texture texture)
        {
            if (highlightSelector != null)
            {
                updateHighlightTexture(highlightSelector.SelectedHighlight, texture);
                updateHighlightTexture(highlightSelector.ActionableHighlight, texture);
                updateHighlightTexture(highlightSelector.BurningHighlight, texture);
                updateHighlightTexture(highlightSelector.CastingHighlight, texture);
                updateHighlightTexture(highlightSelector.TargetableHighlight, texture);
                updateHighlightTexture(highlightSelector.TargetedHighlight, texture);
            }
        }

        /// <summary>
        /// Turns the targetable and targeted highlights on or off, and raises the token above the
        /// darkening overlay while it is a valid or chosen target during a TargetingDarken modal.
        /// The emblems are handled separately because spring anchors may have moved them out of
        /// this hierarchy.
        /// </summary>
        private void setTargetState(TargetableObject.TargetStateT targetState)
        {
            highlightSelector.EnableFlags(HighlightStyleFlags.Targetable, targetState != TargetableObject.TargetStateT.Untargetable);
            highlightSelector.EnableFlags(HighlightStyleFlags.Targeted, targetState == TargetableObject.TargetStateT.Targeted);
            // Only targetable or targeted states during TargetingDarken use AboveOverlay; every
            // other case returns to Default.
            int layer = (targetState == TargetableObject.TargetStateT.Targetable || targetState == TargetableObject.TargetStateT.Targeted) &&
                ModalStates.Instance.IsActive(ModalState.TargetingDarken) ? Layers.AboveOverlay : Layers.Default;
            if (gameObject.layer != layer)
            {
                CcgUtil.SetLayerRecursively(gameObject, layer);
            }
            // The emblem objects may sit under CreatureSpringAnchorParent, out of reach of the
            // recursive call above.
            if (PowerText.gameObject.layer != layer)
            {
                CcgUtil.SetLayerRecursively(PowerText.gameObject, layer);
            }
            if (HealthText.gameObject.layer != layer)
            {
                CcgUtil.SetLayerRecursively(HealthText.gameObject, layer);
            }
        }

        /// <summary>
        /// Selectable only while present and idle, with selection not disabled by a modal, and,
        /// during targeting, only as a valid target.
        /// </summary>
        public bool IsSelectable(SelectionController controller)
        {
            return this.ExistsInScene() && (IdleInPlay &&
                !ModalStates.Instance.IsSelectionDisabled() &&
                (!TargetingController.Instance.IsTargeting || TargetingController.Instance.IsValidTarget(this)));
        }

        /// <summary>
        /// Highlights and plays the select sound, and tells the players only when not dragging,
        /// since a drag has its own notifications.
        /// </summary>
        void ISelectableObject.OnSelected(SelectionController controller)
        {
            highlightSelector.EnableFlags(HighlightStyleFlags.Selected, true);
            AudioData.Instance.GameplayUnitSelectOn?.Play(transform);
            // During a drag, OnBeginDragCreature and OnDragCreature take the place of select
            // notifications.
            if (!Dragging)
            {
                foreach (var pc in GameController.Instance.Players)
                {
                    pc.OnSelectCreature(this);
                }
            }
        }

        /// <summary>
        /// Players are told first, then the highlight goes off; a zoom started from this creature
        /// is also closed.
        /// </summary>
        void ISelectableObject.OnUnselected(SelectionController controller)
        {
            foreach (var pc in GameController.Instance.Players)
            {
                pc.OnUnselectCreature(this);
            }
            highlightSelector.EnableFlags(HighlightStyleFlags.Selected, false);
            // Clearing the CardZoom modal is what unzooms the card.
            if (IsZoomed)
                ModalStates.Instance.Clear(ModalState.CardZoom);
        }

        public void SetTargetable(bool targetable)
        {
            highlightSelector.EnableFlags(HighlightStyleFlags.Targetable, targetable);
        }

        /// <summary>
        /// Highlights this creature as threatened and records it, then lets updateAttackProngs play
        /// the threatened or unthreatened effect based on the attacker.
        /// </summary>
        public void OnThreatenAttackBy(Creature attacker, bool isThreatening)
        {
            highlightSelector.EnableFlags(HighlightStyleFlags.Targeted, isThreatening);
            if (isThreatening)
                AudioData.Instance.GameplayUnitAttackHoverOn?.Play(transform);

            // Stored before updateAttackProngs, which reads it.
            isThreatenedByAnotherCreature = isThreatening;
            updateAttackProngs(attacker);
        }

        public bool IsZoomed { get { return Zoomed; } }

        /// <summary>
        /// Only an idle creature whose card is in no zoom phase can start a zoom.
        /// </summary>
        public bool CanBeZoomed()
        {
            return IdleInPlay && !card.Zooming && !card.Zoomed && !card.Unzooming;
        }

        public bool CanBeUnzoomed()
        {
            return Zoomed;
        }

        public void Zoom()
        {
            // A hint zoom is used only when a GameController with hints exists, ZoomHint allows it
            // and a hint is available for this card.
            bool hintZoom = GameController.IsInstantiated && GameController.Instance.Hints != null ? ZoomHint.AllowZoomHint() && GameController.Instance.Hints.ZoomHintAvailable(card) : false;
            Zoom(hintZoom, true);
        }

        public void Zoom(bool hintZoom, bool allowTooltips)
        {
            // Closes the action menu and cancels a pending menu show; a double click that zooms
            // therefore also cancels the menu queued by the first click.
            ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
            cancelActionMenuShowCoroutine();
            // If the tooltip is not already showing the card, the card is moved to the token and
            // rotated to read correctly, so the zoom starts from the token.
            if (!CardTooltipController.CardShown(card))
            {
                card.SetPosition(transform.position);
                card.transform.localRotation = GetReadingOrientation();
            }
            card.Zoom(hintZoom, allowTooltips);
        }

        public void Unzoom(BaseCard baseCard)
        {
            var card = baseCard as Card;

            if (XDebug.Verify(card != null, ParamGuard.Guard))
            {
                // After the unzoom animation the card goes back to its idle-in-play pose under
                // this creature.
                card.Unzoom(Layers.Default, true, () =>
                {
                    card.GoIdleInPlay(this);
                });
            }
        }

        public void Unzoom()
        {
            // Unzooming goes through the modal system rather than animating here.
            ModalStates.Instance.Clear(ModalState.CardZoom);
        }

        public void AltZoom()
        {
            card.AltZoom();
        }

        private void EnableCollider(bool value)
        {
            meshCollider.enabled = value;
        }

        /// <summary>
        /// The quality setting overrides the request: High always casts shadows, Disabled never
        /// does, and other levels follow the argument. Prongs follow the token's setting.
        /// </summary>
        private void EnableShadows(bool value)
        {
            if (GlobalSingleton<QualitySettingsManager>.Instance.ShadowQuality == ShadowQualityT.High)
            {
                value = true;
            }
            else if (GlobalSingleton<QualitySettingsManager>.Instance.ShadowQuality == ShadowQualityT.Disabled)
            {
                value = false;
            }

            // One setting is shared by the token background and every prong renderer.
            var shadowSetting = value ? UnityEngine.Rendering.ShadowCastingMode.On : UnityEngine.Rendering.ShadowCastingMode.Off;
            background.shadowCastingMode = shadowSetting;

            if (XDebug.Verify(AttackProngLeft != null, ParamGuard.Guard))
            {
                foreach (var meshRenderer in AttackProngLeft.GetComponentsInChildren<MeshRenderer>())
                {
                    meshRenderer.shadowCastingMode = shadowSetting;
                }
            }
            if (XDebug.Verify(AttackProngRight != null, ParamGuard.Guard))
            {
                foreach (var meshRenderer in AttackProngRight.GetComponentsInChildren<MeshRenderer>())
                {
                    meshRenderer.shadowCastingMode = shadowSetting;
                }
            }
        }

        /// <summary>
        /// All three flags stay false unless it is the controller's turn, the game is valid, the
        /// turn has begun and the simulation creature exists, is on its player's turn, is alive and
        /// is not stunned.
        /// </summary>
        private void getActionFlags(out bool canAttack, out bool canMove, out bool canActivateAbility)
        {
            canAttack = false;
            canMove = false;
            canActivateAbility = false;
            if (Controller.IsCurrentTurn && GameController.IsGameValid && GameController.Instance.HasTurnBegun)
            {
                var sgame = GameController.Instance.SGame;
                // Sets the shared simulation's acting player first, because the rule queries below
                // read it.
                sgame.ActingPlayer = Controller.Index;
                var screature = sgame.GetEntity<SCreature>(Iid);
                if (screature != null)
                {
                    // Each disqualifying condition returns early, leaving all three flags false.
                    if (!screature.IsPlayersTurn(sgame))
                    {
                        return;
                    }
                    if (!screature.IsAlive)
                    {
                        return;
                    }
                    if (screature.Stunned)
                    {
                        return;
                    }
                    // Movement counts only when at least one destination exists.
                    canAttack = screature.CanAttack(sgame);
                    canMove = screature.GetMoveDestinations(sgame).Any();
                    canActivateAbility = screature.CanActivateAnyAbilities(sgame, false, true, true);
                }
            }
        }

        /// <summary>
        /// Recomputes what the creature can do and updates hover, ability glow and prongs from it;
        /// called after almost every state change.
        /// </summary>
        public void UpdateActionIndicators()
        {
            bool canAttack, canMove, canActivateAbility;
            getActionFlags(out canAttack, out canMove, out canActivateAbility);

            updateActionableHover(canAttack || canMove || canActivateAbility || isPendingAttack);
            // Button state follows whether the action menu currently belongs to this creature.
            bool showButtons = BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.ActiveCreature == this;
            updateActivatableAbilityGlow(canActivateAbility, showButtons);
            updateAttackProngs();
        }

        /// <summary>
        /// Starts the begin-then-loop hover when actionable and neither clip is playing. Otherwise
        /// it runs the end clip when begin or loop is playing, and only turns shadows off when
        /// nothing needs to end.
        /// </summary>
        private void updateActionableHover(bool isActionable)
        {
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            var animationBegin = uiData.CreatureActionableAnimationBegin;
            var animationLoop = uiData.CreatureActionableAnimationLoop;
            if (isActionable)
            {
                EnableShadows(true);
                // A hover already playing is left running, so repeated refreshes do not restart
                // it.
                if (!AnimationRoot.IsPlaying(animationBegin.name) && !AnimationRoot.IsPlaying(animationLoop.name))
                {
                    StopActionableHoverCoroutine();
                    ActionableHoverCoroutine = StartCoroutine(DoActionableHover(animationBegin, animationLoop));
                }
            }
            else
            {
                var animationEnd = uiData.CreatureActionableAnimationEnd;
                // The end coroutine starts only when hover is playing and not already ending.
                if (AnimationRoot.IsPlaying(animationBegin.name) || AnimationRoot.IsPlaying(animationLoop.name))
                {
                    if (!AnimationRoot.IsPlaying(animationEnd.name))
                    {
                        StopActionableHoverCoroutine();
                        ActionableHoverCoroutine = StartCoroutine(DoActionableHoverEnd(animationLoop, animationEnd));
                        // Returns so shadows stay on until DoActionableHoverEnd turns them off
                        // after the end clip.
                        return;
                    }
                }
                // Reached when nothing was hovering or the end clip is already playing.
                EnableShadows(false);
            }
        }

        private void updateActivatableAbilityGlow(bool canActivateAbility, bool showButtons)
        {
            // The glow is created lazily the first time an ability becomes activatable; with no
            // glow and nothing to activate there is nothing to do.
            if (activatableAbilityGlow == null)
            {
                if (!canActivateAbility)
                {
                    return;
                }
                Animator prefab;
                prefab = GlobalSingleton<GameDatabase>.Instance.prefabs.ActivatableAbilityGlow;
                activatableAbilityGlow = UnityEngine.Object.Instantiate(prefab, AnimationRoot.transform);
            }
            // Both animator bools are set on every call so the glow tracks activation and menu
            // state.
            activatableAbilityGlow.SetBool( "CanActivateAbility", canActivateAbility );
            activatableAbilityGlow.SetBool( "ShowButtons", showButtons );
        }

        /// <summary>
        /// Turns springs on, plays the begin clip, then after the blend offset cross-fades into the
        /// loop for the rest of the begin clip. Example: a 1.2 second begin clip with a 0.4 second
        /// offset waits 0.4 seconds, then fades over 0.8 seconds.
        /// </summary>
        private IEnumerator DoActionableHover(AnimationClip beginClip, AnimationClip loopClip)
        {
            // Springs let the emblems lag behind the bobbing token.
            EnableAttackHealthSprings(true);
            AddAnimationClipAndPlay(beginClip, AnimationLayer.ActionableHover);
            float delay = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureActionableAnimationBeginLoopBlendOffset;
            yield return new WaitForSeconds(delay);
            AddAnimationClip(loopClip, AnimationLayer.ActionableHover);
            // StopAll also stops other clips on the same layer, so begin and loop do not keep
            // overlapping.
            AnimationRoot.CrossFade(loopClip.name, beginClip.length - delay, PlayMode.StopAll);
            // A random start phase keeps several hovering creatures out of step with each other.
            AnimationRoot[loopClip.name].normalizedTime = UnityEngine.Random.value;
            // The begin clip is dropped once the loop has taken over.
            AnimationRoot.RemoveClip(beginClip);
        }

        /// <summary>
        /// Cross-fades from the loop into the end clip, removes the loop after the fade, removes
        /// the end clip once it has played, then turns springs and shadows off. Example: 0.25
        /// second fade and 1.0 second end clip remove the loop at 0.25 seconds and the end clip at
        /// 1.0 second.
        /// </summary>
        private IEnumerator DoActionableHoverEnd(AnimationClip loopClip, AnimationClip endClip)
        {
            float fadeLength = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureActionableAnimationLoopEndBlendDuration;
            AddAnimationClip(endClip, AnimationLayer.ActionableHover);
            AnimationRoot.CrossFade(endClip.name, fadeLength, PlayMode.StopAll);
            yield return new WaitForSeconds(fadeLength);
            // Checked before removing because another path may already have removed the clip.
            if (AnimationRoot.GetClip(loopClip.name) != null)
            {
                AnimationRoot.RemoveClip(loopClip.name);
            }
            // Waits the rest of the end clip, not the full length, since the fade time already
            // passed.
            yield return new WaitForSeconds(endClip.length - fadeLength);
            if (AnimationRoot.GetClip(endClip.name) != null)
            {
                AnimationRoot.RemoveClip(endClip.name);
            }
            // Springs go off only after the token is back at rest, letting the emblems settle onto
            // their anchors.
            EnableAttackHealthSprings(false);
            EnableShadows(false);
        }

        private void StopActionableHoverCoroutine()
        {
            MonoBehaviourUtil.SafeStopCoroutine(this, ref ActionableHoverCoroutine);
        }

        /// <summary>
        /// Runs a small state machine over AttackProngState. From None it shows normal prongs, the
        /// frenzy double prong when double strike still allows an attack with a move, or the
        /// threatened effect. Shown can become FrenzyDoubleProng, which becomes FrenzySingleProng
        /// after the first attack; each shown state plays its end clip and returns to None when
        /// attacking is no longer possible. While attacking, the shown states are left unchanged.
        /// </summary>
        private void updateAttackProngs(Creature threateningCreature = null)
        {
            // Uses the tooltip count, so a pending haste action counts as an attack opportunity.
            var standardActionsLeftAfterAttack = StandardActionsForTooltip > 0;
            var doubleStrikeKeyword = HasVisibleEffectFlag(CardEffectFlag.DoubleStrike);
            // True unless the creature arrived this turn without Haste.
            var canPotentiallyMoveAlongWithAttack = (JustCameUnderControlThisTurn && Haste || !JustCameUnderControlThisTurn);
            // Double strike before the first attack, when a move can go with it or standard
            // actions remain.
            var attkMoveAction = doubleStrikeKeyword && !AttackedThisTurn && (canPotentiallyMoveAlongWithAttack || StandardActions > 0);
            // Double strike after an attack, while the frenzy action is unused and the first
            // attack either left a move possible or used a standard action.
            var attkFrenzyAction = doubleStrikeKeyword && !HasUsedFrenzyAction && (AttackedThisTurn && canPotentiallyMoveAlongWithAttack || AttackedThisTurnUsingStandard);
            // Prongs need a started turn belonging to the controller, no stun, no attack
            // restriction, and either a remaining standard action or a frenzy follow-up.
            var hasStandardActions = GameController.IsInstantiated && GameController.Instance.HasTurnBegun && Controller.IsCurrentTurn && 
                    !Stunned && (standardActionsLeftAfterAttack || attkFrenzyAction) && !AttackRestriction;
            // Silenced but not unsilenceable; only the single-prong state checks it.
            var hasActionSilenced = HasEffectFlag(CardEffectFlag.Silenced) && !HasEffectFlag(CardEffectFlag.Unsilenceable);

            bool isAttacking = Attacking;
            // Pending defends count as defending, so the threatened state is not cleared while a
            // defend is still queued.
            bool isDefending = Defending || PendingDefendCount > 0;
            bool canAttackNormally = hasStandardActions || isAttacking;

            // A hidden stealth creature counts as having power, so its prongs do not show a
            // zero-power creature.
            bool isNonZeroPower = Attack > 0 || HasStealthAndIdentityHidden;
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            var prongBeginClip = uiData.CreatureAttackProngBegin;
            var prongEndClip = uiData.CreatureAttackProngEnd;
            var attackProngFrenzyBeginFromNormal = uiData.CreatureAttackProngFrenzyBeginFromNormal;
            var attackProngFrenzyBegin = uiData.CreatureAttackProngFrenzyBegin;
            var attackProngFrenzyEnd = uiData.CreatureAttackProngFrenzyEnd;
            var attackProngFrenzySecondAttack = uiData.CreatureAttackProngFrenzySecondAttack;
            var attackProngFrenzySecondAttackEnd = uiData.CreatureAttackProngFrenzySecondAttackEnd;

            // Check to see if we are threatened by another attack since we are the defender
            var isThreatenedByOtherAttack = (threateningCreature != null && !threateningCreature.HasEffectFlag(CardEffectFlag.DefenderDoesntStrike));

            // The None state acts only with power; a zero-power creature shows nothing and stays
            // in None.
            if (AttackProngState == EAttackProngState.None && isNonZeroPower)
            {
                // A defender blocked from attacking, or an attack restriction, stops prongs even
                // with actions left.
                if (canAttackNormally && !DefenderCantAttack && !AttackRestriction)
                {
                    // A double-strike creature that still has standard actions starts straight in
                    // the double-prong frenzy state.
                    if (attkMoveAction && hasStandardActions)
                    {
                        AddAttackProngClipAndPlay(attackProngFrenzyBegin);
                        AttackProngState = EAttackProngState.FrenzyDoubleProng;
                    }
                    else
                    {
                        AddAttackProngClipAndPlay(prongBeginClip);
                        AttackProngState = EAttackProngState.Shown;
                    }
                }
                else if (isThreatenedByAnotherCreature && isThreatenedByOtherAttack)
                {
                    // The threatened effect plays once on entering the state; leaving plays the
                    // unthreatened effect further below.
                    FxRoot.PlayFromPrefab( GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureThreatenedByAnother, 
                        new FxParams() { Source = new FxEntity( this ) }, null );
                    AttackProngState = EAttackProngState.ThreatendByAnother;
                }
            }
            else if (AttackProngState == EAttackProngState.Shown && !isAttacking)
            {
                // Losing actions, power or permission ends the prongs, and the begin clip is
                // removed after the end clip starts.
                if (!hasStandardActions || !isNonZeroPower || DefenderCantAttack || AttackRestriction)
                {
                    AddAttackProngClipAndPlay(prongEndClip);
                    AttackProngState = EAttackProngState.None;
                    RemoveAttackProngClip(prongBeginClip);
                }
                else if (attkMoveAction && hasStandardActions)
                {
                    // Shown upgrades to the double prong when double strike becomes usable, using
                    // the transition clip made for that upgrade.
                    AddAttackProngClipAndPlay(attackProngFrenzyBeginFromNormal);
                    AttackProngState = EAttackProngState.FrenzyDoubleProng;
                }
            }
            else if (AttackProngState == EAttackProngState.FrenzyDoubleProng && !isAttacking)
            {
                // After the first double-strike attack the double prong narrows to a single prong,
                // and both begin clips are removed.
                if (doubleStrikeKeyword && AttackedThisTurn)
                {
                    AddAttackProngClipAndPlay(attackProngFrenzySecondAttack);
                    AttackProngState = EAttackProngState.FrenzySingleProng;
                    RemoveAttackProngClip(attackProngFrenzyBegin);
                    RemoveAttackProngClip(attackProngFrenzyBeginFromNormal);
                }
                else if(!hasStandardActions || !isNonZeroPower || DefenderCantAttack || AttackRestriction)
                {
                    AddAttackProngClipAndPlay(attackProngFrenzyEnd);
                    AttackProngState = EAttackProngState.None;
                    RemoveAttackProngClip(attackProngFrenzyBegin);
                }
            }
            else if (AttackProngState == EAttackProngState.FrenzySingleProng && !isAttacking)
            {
                // The single prong ends when the follow-up is no longer available, power is gone,
                // the creature is silenced, or a defender or restriction rule blocks it.
                if (!attkMoveAction || !isNonZeroPower || hasActionSilenced || DefenderCantAttack || AttackRestriction)
                {
                    AddAttackProngClipAndPlay(attackProngFrenzySecondAttackEnd);
                    AttackProngState = EAttackProngState.None;
                    RemoveAttackProngClip(attackProngFrenzySecondAttack);
                }
            }
            else if (AttackProngState == EAttackProngState.ThreatendByAnother && !isThreatenedByAnotherCreature && !isDefending)
            {
                // Leaves the threatened state only once no threat is recorded and no defend is
                // pending.
                FxRoot.PlayFromPrefab(GlobalSingleton<GameDatabase>.Instance.prefabs.CreatureUnthreatenedByAnother, 
                    new FxParams() { Source = new FxEntity( this ) }, null);
                AttackProngState = EAttackProngState.None;
            }
        }

        private void RemoveAttackProngClip(AnimationClip clip)
        {
            bool clipFound = false;
            foreach (var animationState in (IEnumerable)AnimationRoot)
            {
                if (animationState as AnimationClip == clip)
                    clipFound = true;
            }
            if (clipFound)
            {
                AnimationRoot.RemoveClip(clip);
            }
        }

        private void AddAttackProngClipAndPlay(AnimationClip clip)
        {
            if (IsDefender)
            {
                AddAnimationClipAndPlay(clip, AnimationLayer.AttackProngs);
            }
            else
            {
                AddAnimationClipAndPlay(clip, AnimationLayer.AttackProngs);
            }
        }

        /// <summary>
        /// Legacy Animation layers; higher layer numbers take priority, so ability targeting
        /// overrides hover and hover overrides the prongs.
        /// </summary>
        private enum AnimationLayer
        {
            AttackProngs = 1,
            ActionableHover = 2,
            AbilityTargetingBegin = 3,
            AbilityTargetingLoop = 4,
            AbilityTargetingEnd = 5
        }

        /// <summary>
        /// Adds the clip under its own name and assigns the layer that all later lookups by name
        /// use.
        /// </summary>
        private void AddAnimationClip(AnimationClip clip, AnimationLayer layer)
        {
            if (XDebug.Verify(clip != null, ParamGuard.Guard))
            {
                AnimationRoot.AddClip(clip, clip.name);
                // The layer is set on the AnimationState that AddClip just made.
                AnimationRoot[clip.name].layer = (int)layer;
            }
        }

        /// <summary>
        /// Adds and plays by name; a null clip is logged and ignored.
        /// </summary>
        private void AddAnimationClipAndPlay(AnimationClip clip, AnimationLayer layer)
        {
            if (XDebug.Verify(clip != null, ParamGuard.Guard))
            {
                AddAnimationClip(clip, layer);
                AnimationRoot.Play(clip.name);
            }
        }

        //
        // Public Methods
        //
        public void SetIsPendingAttack(bool isPendingAttack)
        {
            // Refreshes at once so the hover reflects the pending attack.
            this.isPendingAttack = isPendingAttack;
            UpdateActionIndicators();
        }

        public bool CanAttack
        {
            get
            {
                // Each Can* check applies the normal-turn gate first, then the tutorial gate, then
                // asks the simulation.
                if (!GameController.CanPerformNormalTurnActions(Controller.Index))
                {
                    return false;
                }
                if (!TutorialController.CanAttack(this))
                {
                    return false;
                }
                var sgame = GameController.Instance.SGame;
                // Sets the acting player because the simulation's CanAttack reads it.
                sgame.ActingPlayer = Controller.Index;
                var screature = sgame.GetEntity<SCreature>(Iid);
                return screature != null && screature.CanAttack(sgame);
            }
        }

        public bool CanAttackLane(Lane lane)
        {
            if (!GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                return false;
            }
            if (!TutorialController.CanAttack(this))
            {
                return false;
            }
            var sgame = GameController.Instance.SGame;
            var screature = sgame.GetEntity<SCreature>(Iid);
            // Checks the target lane by its team and index.
            return screature != null && screature.CanAttackLane(sgame, lane.TeamIndex, lane.Index);
        }

        public bool CanAttackPlayerThroughLane(int playerIndex, int targetLane)
        {
            if (!GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                return false;
            }
            if (!TutorialController.CanAttack(this))
            {
                return false;
            }
            var sgame = GameController.Instance.SGame;
            var screature = sgame.GetEntity<SCreature>(Iid);
            // Turns the target player index into a team index before asking the simulation.
            return screature != null && screature.CanAttackPlayerThroughLane(sgame, sgame.GetTeamIndex(playerIndex), targetLane);
        }

        public bool CanMove
        {
            get
            {
                if (!GameController.CanPerformNormalTurnActions(Controller.Index))
                {
                    return false;
                }
                if (!TutorialController.CanMove(this))
                {
                    return false;
                }
                var sgame = GameController.Instance.SGame;
                var screature = sgame.GetEntity<SCreature>(Iid);
                return screature != null && screature.CanMove(sgame);
            }
        }

        public bool CanMoveToLane(Lane lane)
        {
            if (!GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                return false;
            }
            if (!TutorialController.CanMove(this))
            {
                return false;
            }
            var sgame = GameController.Instance.SGame;
            var screature = sgame.GetEntity<SCreature>(Iid);
            // Passes the acting controller as well as the lane's player, team and index, since
            // lanes belong to players in team modes.
            return screature != null && screature.CanMoveToLane(sgame, Controller.Index, lane.PlayerIdx, lane.TeamIndex, lane.Index);
        }

        public void MoveToLane(Lane source, Lane destination, int laneLine, float animTime, FxRoot fxPrefab)
        {
            // The move effect plays at the destination, and its timing decides between teleporting
            // and walking.
            var moveFx = PlayFxFromPrefab(fxPrefab, destination);

            // A move across more than one lane with an effect teleports in step with that effect;
            // moves to an adjacent lane, or moves without an effect, use root motion. Example:
            // lane 0 to 2 teleports, and lane 1 to 2 walks.
            if (moveFx != null && (Mathf.Abs(source.Index - destination.Index) > 1))
            {
                MonoBehaviourUtil.SafeStartSingleCoroutine(this, ref moveToLaneCoroutine, DoTeleportToLaneCoroutine(destination, moveFx.ContactTime, moveFx.ReleaseTime));
            }
            else
            {
                PlayRootMotionToLane(destination, animTime);
            }
            // Shadows stay on for the move; Settle turns them off on arrival.
            EnableShadows(true);
            SetState(State.Moving);
            // Registers the creature in the destination lane at once, while the animation is still
            // travelling there.
            Controller.AddCreatureToLane(this, destination, laneLine, false);
            // Unselects locally so hover state does not follow the creature mid-move.
            SelectionController.FrontPlayer.Unselect(this);
            TutorialController.OnMove(this);
        }

        public void PlayRootMotionToLane(Lane destination, float animTime)
        {
            Vector3 pos, dir;
            Quaternion rot;
            // The target is computed on the creature's current line in the destination lane.
            destination.GetCreaturePosition(out pos, out rot, out dir, GetLaneLine());
            var path = new[]{
                new AnimPath.Node( pos, rot, animTime, AnimPath.FieldFlags.Default )
            };
            // A single node animates straight to the destination over animTime, and Settle runs
            // when it ends.
            AnimPath.Animate(gameObject, path, Settle);
            // The collider is off during travel so the moving token cannot be clicked or raycast.
            EnableCollider(false);
            EnableShadows(true);
            UpdateActionIndicators();
            EnableAttackHealthSprings(true);
        }

        private IEnumerator DoTeleportToLaneCoroutine(Lane destination, float contactTime, float releaseTime)
        {
            // Waits for the effect's contact moment, snaps to the destination, then waits until
            // release before settling. Example: contact 0.4 and release 1.0 snap at 0.4 seconds
            // and settle at 1.0 second.
            yield return new WaitForSeconds(contactTime);
            Vector3 pos, dir;
            Quaternion rot;
            destination.GetCreaturePosition(out pos, out rot, out dir, GetLaneLine());
            transform.position = pos;
            transform.rotation = rot;
            // Clamped at zero in case release comes before contact.
            yield return new WaitForSeconds(XMath.Max(0f, releaseTime - contactTime));
            Settle();
        }

        public void ChangeTeam(int newTeam, Lane newLane)
        {
            // The team is set first so Controller, orientation and framing resolve for the new
            // team.
            this.controller = newTeam;
            // Flips the token to the new team's side, which also rebuilds the icons.
            OrientToFrontOrBackSide(Controller.IsOnFrontTeam);
            SetupArt(CardDataOrStealthCardData);
            Controller.AddCreatureToLane(this, newLane, GetLaneLine());
        }

        public bool CanActivateAnyAbilities(bool onlyAbilitiesThatRequireAnAction, bool onlyLocallyRevealedAbilities)
        {
            if (!GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                return false;
            }
            if (!TutorialController.CanActivateAbilities(this))
            {
                return false;
            }
            var sgame = GameController.Instance.SGame;
            var screature = sgame.GetEntity<SCreature>(Iid);
            // Requires it to be the creature's player's turn and the creature able to act before
            // checking abilities.
            return screature != null && screature.IsPlayersTurn(sgame) && !screature.CannotAct(sgame) && screature.CanActivateAnyAbilities(sgame, onlyAbilitiesThatRequireAnAction, false, onlyLocallyRevealedAbilities);
        }

        public bool HasValidMoveDestinations
        {
            get
            {
                var sgame = GameController.Instance.SGame;
                var screature = sgame.GetEntity<SCreature>(Iid);
                return screature != null && screature.GetMoveDestinations(sgame).Any();
            }
        }

        public bool HasTags( HashSet<string> tags )
        {
            return this.Card.HasTags( tags );
        }

        private bool CanAct(bool onlyAbilitiesThatRequireAnAction)
        {
            if (!GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                return false;
            }
            var screature = GameController.Instance.SGame.GetEntity<SCreature>(Iid);
            if (screature == null)
            {
                return false;
            }
            // Moving counts only when a destination exists; ability checks are limited to locally
            // revealed abilities.
            return CanAttack || (CanMove && HasValidMoveDestinations) || CanActivateAnyAbilities(onlyAbilitiesThatRequireAnAction, true);
        }

        public void PositionTooltipCard()
        {
            if (card != null)
            {
                // A missing collider gives zero size instead of aborting the positioning.
                var collider = Vector3.zero;
                if (XDebug.Verify(meshCollider != null, ParamGuard.Guard))
                {
                    collider = meshCollider.bounds.size;
                }
                CardPositioning.PositionCreatureActionMenuCardAndTooltipsNew(this, collider);
            }
        }

        private void ShowCardTooltip(bool show, bool lerp = true)
        {
            if (show)
            {
                PositionTooltipCard();
                // Shows after a delay; the callback cancels a pending menu show and declines while
                // the creature is zoomed.
                CardTooltipController.ShowDelayed(this, CardTooltipTarget, card, false, () => { cancelActionMenuShowCoroutine(); return !Zoomed; }, true);
            }
            else
            {
                CardTooltipController.Hide(this, lerp);
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            // Hovering tries to select; the tooltip shows only when selection succeeded on an
            // idle, non-dragging creature.
            SelectionController.FrontPlayer.TrySelect(this);
            // TrySelect may refuse, for example during a modal, so the selection result is
            // checked.
            if (IdleInPlay && !Dragging && SelectionController.FrontPlayer.SelectedObject == this)
            {
                ShowCardTooltip(true);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            // Ignored once the game is no longer valid, such as during teardown.
            if (!GameController.IsGameValid) {
                return;
            }
            if (!Zoomed && SelectionController.FrontPlayer != null)
            {
                SelectionController.FrontPlayer.Unselect(this);
                ShowCardTooltip(false);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            SelectionController.FrontPlayer.TrySelect(this);
            // Recorded so a later click can be matched to this press by pointer and time.
            pointerDownTime = Time.time;
            pointerDownId = eventData.pointerId;
        }

        private void showModalCreatureMenuOnDelay(PointerEventData eventData, float delay)
        {
            if (gameObject.ExistsInScene())
            {
                cancelActionMenuShowCoroutine();
                ShowCardTooltip(false);
                // Queues the menu only when turn actions are allowed, the controller's UI is on,
                // the creature can act, no targeting is running, and the click comes from the
                // pressing pointer within the long-press window. Example: with a 0.5 second
                // window, a press at 10.0 followed by a click at 10.3 qualifies and one at 10.6
                // does not.
                if (GameController.CanPerformNormalTurnActions(Controller.Index) && Controller.IsUiEnabled
                    && CanAct(false) && !ModalStates.Instance.IsActive(ModalState.Targeting)
                    && pointerDownId == eventData.pointerId && Time.time < pointerDownTime + InputNormalizer.LongPressSeconds)
                {
                    actionMenuShowCoroutine = this.StartCoroutine(actionMenuShowDelayed(delay));
                }
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // While dragging, only a left click soon after the drag began ends it; later clicks
            // are ignored, leaving the drag to OnEndDrag.
            if (Dragging && eventData.button == PointerEventData.InputButton.Left)
            {
                // Clicks after the double-press window are ignored rather than ending the drag.
                if (Time.time - beginDragTime > InputNormalizer.DoublePressTimeSensitivity)
                {
                    return;
                }
                EndDrag();
            }
            else
            {
                switch (eventData.button)
                {
                    case PointerEventData.InputButton.Left:
                        {
                            float doublepressTime = InputNormalizer.DoublePressTimeSensitivity;
                            int clicked = GameController.Instance.FrontPlayer.SelectionController.CheckDoubleClick(this, doublepressTime);
                            // A single click opens the menu only after the double-click window
                            // plus 0.05 seconds, so a second click can zoom instead; Zoom cancels
                            // the queued menu.
                            if (clicked == 1)
                            {
                                showModalCreatureMenuOnDelay(eventData, InputNormalizer.DoublePressTimeSensitivity + 0.05f);
                            }
                            else if (clicked == 2 && CanBeZoomed())
                            {
                                Zoom();
                            }
                        }
                        break;
                    case PointerEventData.InputButton.Right:
                        {
                            // Right click toggles the menu: it opens with no delay, or closes an
                            // open one.
                            if (!ModalStates.Instance.IsActive(ModalState.CreatureActionMenu))
                            {
                                showModalCreatureMenuOnDelay(eventData, 0);
                            }
                            else
                            {
                                ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
                            }
                        }
                        break;
                }
            }
        }

        private void cancelActionMenuShowCoroutine()
        {
            // Stops a queued menu show and clears its pre-menu state, so no half-opened menu is
            // left behind.
            MonoBehaviourUtil.SafeStopCoroutine(this, ref actionMenuShowCoroutine);
            // Clearing the pre-menu state also runs the highlight refresh registered with it.
            ModalStates.Instance.Clear(ModalState.CreatureActionMenuPre);
        }

        private IEnumerator actionMenuShowDelayed(float delay)
        {
            // Gives up at once when selection is disabled, clearing the coroutine handle itself.
            if (ModalStates.Instance.IsSelectionDisabled())
            {
                actionMenuShowCoroutine = null;
                yield break;
            }
            // The pre-menu state marks a menu as about to open; hand highlights are refreshed now
            // and through the callback registered with the state.
            ModalStates.Instance.Set(ModalState.CreatureActionMenuPre, null, () => { Controller.Hand.UpdateCastableHighlights(); });
            Controller.Hand.UpdateCastableHighlights();
            yield return new WaitForSeconds(delay);
            // Checks again after the wait, since a modal may have disabled selection in the
            // meantime.
            if (ModalStates.Instance.IsSelectionDisabled())
            {
                cancelActionMenuShowCoroutine();
                yield break;
            }
            actionMenuShow();
            actionMenuShowCoroutine = null;
        }

        private void actionMenuShow()
        {
            // A creature that became zoomed, started dragging or lost its turn actions drops the
            // pending menu instead of opening it.
            if (Zoomed || Dragging || !GameController.CanPerformNormalTurnActions(Controller.Index))
            {
                ModalStates.Instance.Clear(ModalState.CreatureActionMenuPre);
                return;
            }
            // Clears double-click tracking so the click that opened the menu is not paired with a
            // later one.
            SelectionController.FrontPlayer.ClearDoubleClick();
            BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.Init(this);
            // Run after Init so the prongs and glow reflect the menu now owned by this creature.
            UpdateActionIndicators();  // reset attack prong states
            BeginModalTargeting();
        }

        public void BeginModalTargeting()
        {
            // Checked after CreatureActionMenu.Init, so it is true when the menu took this
            // creature.
            bool didEnable = BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.ActiveCreature == this;
            bool anyTargetsFound = false;
            foreach (var pc in GameController.Instance.Players)
            {
                // Every player gets a chance; any one finding targets is enough to enter the
                // modal.
                anyTargetsFound |= pc.TryCreatureActionTargeting(this);
            }
            // With neither menu nor targets, no modal is set and nothing else happens.
            if (didEnable || anyTargetsFound)
            {
                ModalStates.Instance.Set(ModalState.CreatureActionMenu, this, onCancelActionMenu);
                Controller.Hand.UpdateCastableHighlights();
                // Listens for the settings menu so it can close the action menu;
                // onCancelActionMenu removes the listener.
                ModalStates.Instance.Changed += onModalStateChangeDuringActionMenu;
                // The arrow follows the mouse, so touch-only input does not show it.
                if (Input.mousePresent)
                    showTargetingArrow();
            }
        }

        private void EndDrag()
        {
            // Runs both from the modal clear callback and from the Changed listener, so it
            // unsubscribes first to avoid running twice.
            ModalStates.Instance.Changed -= EndDrag;
            foreach (var pc in GameController.Instance.Players)
            {
                pc.OnEndDragCreature(this);
            }
            hideTargetingArrow();
            BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.OnEndDrag();
            Controller.Hand.UpdateCastableHighlights();
        }

        private void EndDrag(object sender, ModalStateChangedArgs args)
        {
            // Any other modal state being set ends the drag; clears and the drag's own state are
            // ignored.
            if (args.Set && args.State != ModalState.CreatureDragging)
            {
                EndDrag();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            // A drag starts only with the left button, a creature that can attack, move or
            // activate, allowed turn actions, the controller's UI on and no targeting active;
            // anything else cancels the drag.
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                // Any ability counts here, revealed or not.
                if (CanAttack || CanMove || CanActivateAnyAbilities(false, false))
                {
                    if (GameController.CanPerformNormalTurnActions(Controller.Index) && Controller.IsUiEnabled && !ModalStates.Instance.IsActive(ModalState.Targeting))
                    {
                        cancelActionMenuShowCoroutine();
                        ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
                        ShowCardTooltip(false);
                        // EndDrag is registered as the clear callback, so clearing
                        // CreatureDragging from anywhere ends the drag.
                        ModalStates.Instance.Set(ModalState.CreatureDragging, this, EndDrag);
                        Controller.Hand.UpdateCastableHighlights();
                        // Subscribed after the Set, so the drag's own modal change is not seen by
                        // the listener.
                        ModalStates.Instance.Changed += EndDrag;
                        foreach (var pc in GameController.Instance.Players)
                        {
                            pc.OnBeginDragCreature(this);
                        }
                        showTargetingArrow();
                        // Recorded for OnPointerClick's quick-click drag end.
                        beginDragTime = Time.time;
                        BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.Init(this);
                        return;
                    }
                }
                // Setting pointerDrag to null tells the event system not to send OnDrag or
                // OnEndDrag for this press.
                eventData.pointerDrag = null;
            }
            else
            {
                eventData.pointerDrag = null;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            // Drag updates are forwarded only while this creature is the one dragging.
            if (Dragging)
            {
                foreach (var pc in GameController.Instance.Players)
                {
                    pc.OnDragCreature(this);
                }
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                if (Dragging)
                {
                    // Clearing the modal state runs EndDrag through the callback given in
                    // OnBeginDrag.
                    ModalStates.Instance.Clear(ModalState.CreatureDragging);
                }
            }
        }

        private void onModalStateChangeDuringActionMenu(object sender, ModalStateChangedArgs args)
        {
            // Opening the settings menu closes the action menu, which then runs
            // onCancelActionMenu.
            if (args.Set && args.State == ModalState.SettingsMenu)
            {
                ModalStates.Instance.Clear(ModalState.CreatureActionMenu);
            }
        }

        private void onCancelActionMenu()
        {
            // Undoes BeginModalTargeting in reverse: listener, per-player targeting and shields,
            // arrow, menu, then indicators and hand highlights.
            ModalStates.Instance.Changed -= onModalStateChangeDuringActionMenu;
            foreach (var pc in GameController.Instance.Players)
            {
                pc.EndCreatureActionTargeting(this);
                pc.DisableAttackPlayerShieldHighlights();
            }
            hideTargetingArrow();
            BrisaTec.Util.SceneSingleton<CreatureActionMenu>.Instance.Disable();
            UpdateActionIndicators();
            Controller.Hand.UpdateCastableHighlights();
        }

        public void SetActionTarget(GameObject target)
        {
            // A null target releases the sticky target and the arrow follows the pointer again.
            if (targetingArrow != null)
            {
                targetingArrow.StickyTarget = target != null ? target.transform : null;
            }
        }

        private void showTargetingArrow()
        {
            // Starts the arrow only when none is held, anchored to the animated root in the
            // standard action colour.
            if (targetingArrow == null)
            {
                targetingArrow = TargetingController.Instance.TargetingArrow;
                targetingArrow.Begin(GlobalSingleton<GameDatabase>.Instance.uiData.StandardActionTargetingArrowColor, AnimationRoot.transform);
            }
        }

        private void hideTargetingArrow()
        {
            if (targetingArrow != null)
            {
                targetingArrow.End();
                targetingArrow = null;
            }
        }

        private void CombatAnimation(State state, AnimPath.Node[] nodes, Action endFn)
        {
            // Shared setup for combat moves: unselect everywhere, set the state, cast shadows,
            // disable the collider, enable springs and start the path.
            SelectionController.AllPlayersUnselect(this);
            SetState(state);
            EnableShadows(true);
            EnableCollider(false);
            EnableAttackHealthSprings(true);
            AnimPath.Animate(gameObject, nodes, endFn);
        }

        public float BeginAttackAnimation(AnimPath.Node[] animNodes)
        {
            // Refuses unless idle and returns 0, so callers scheduling on the result get no wait.
            if (!IdleInPlay)
            {
                XDebug.LogWarning(String.Format("Creature expected to be IdleInPlay, but is {0}", state));
                return 0;
            }

            if (!XDebug.Verify(animNodes != null && animNodes.Length > 0, ParamGuard.Guard))
            {
                return 0;
            }

            // Returns the last node's time as the attack's duration; an empty path is rejected
            // above.
            float finalAnimTime = animNodes[animNodes.Length - 1].time;
            CombatAnimation(State.Attacking, animNodes, null);

            return finalAnimTime;
        }

        public float EndAttackCreatureAnimation(Creature defender, int attackerLaneIdx, int defenderLaneIdx, int animationAttackPower, int laneLine)
        {
            // The attack spec scales timings and effects with the animated power.
            var attackSpec = Combat.GetAttackAnimationSpec(animationAttackPower);
            
            Combat.CreatureAttackCreatureContact contact = new Combat.CreatureAttackCreatureContact();
            // Computes where the attacker stands at contact with the defender, which is where the
            // unwind starts.
            contact.Calculate(this, defender, attackerLaneIdx, defenderLaneIdx, animationAttackPower);
            float unwindTime = EndAttackAnimation(contact.AttackerPosition, contact.AttackerRotation, attackSpec.AttackUnwindTime, laneLine);
            PlayFxFromPrefab(attackSpec.AttackCreatureUnwindFx);
            return unwindTime;
        }

        public float EndAttackPlayerAnimation(Lane attackedLane, int animationAttackPower, int creatureLaneLine)
        {
            var attackSpec = Combat.GetAttackAnimationSpec(animationAttackPower);
            // Unwinds from the lane's player attack target instead of a creature contact point.
            var target = attackedLane.PlayerAttackTarget;
            float unwindTime = EndAttackAnimation(target.position, target.rotation, attackSpec.AttackPlayerUnwindTime, creatureLaneLine);
            PlayFxFromPrefab(attackSpec.AttackPlayerUnwindFx);
            return unwindTime;
        }

        private float EndAttackAnimation(Vector3 initialPos, Quaternion initialRot, float unwindTime, int laneLine)
        {
            Vector3 curPos, curDir;
            Quaternion curRot;
            // Home position on the given line in the creature's current lane.
            lane.GetCreaturePosition(out curPos, out curRot, out curDir, laneLine);
            // Because the root bone local forward/up is -z / -y, use the inverse of forward and up axes.
            var inverseBoneRotation = Quaternion.LookRotation(lane.transform.forward, lane.transform.up);
            // Faces the contact point from home, corrected by the lane's axes for the root bone
            // orientation noted above.
            Quaternion rot = Quaternion.LookRotation(initialPos - curPos, Vector3.up) * inverseBoneRotation;
            // Jumps to the contact pose at time 0, then travels home over unwindTime and settles
            // there.
            var path = new[]{
                new AnimPath.Node( initialPos, rot, 0.0f, AnimPath.FieldFlags.Default ),
                new AnimPath.Node( curPos, curRot, unwindTime, AnimPath.FieldFlags.Default ) };
            CombatAnimation(State.Attacking, path, Settle);
            return unwindTime;
        }

        public void DefendAnimation(AnimPath.Node[] nodes, int animationAttackPower)
        {
            // The defend reaction plays at the start of the incoming attack, and the state stays
            // Defending until Settle.
            var attackSpec = Combat.GetAttackAnimationSpec(animationAttackPower);
            CombatAnimation(State.Defending, nodes, null);
            PlayFxFromPrefab(attackSpec.CreatureDefendFx);
        }

        public float DefendAnimationEnd(Lane attackerLane, int animationAttackPower, int laneLine)
        {
            var attackSpec = Combat.GetAttackAnimationSpec(animationAttackPower);
            // Impact direction runs from the attacker's spot on the same line toward this
            // creature.
            var attackerPos = attackerLane.GetCreaturePosition(laneLine);
            Vector3 curPos, curDir;
            Quaternion curRot;
            lane.GetCreaturePosition(out curPos, out curRot, out curDir, laneLine);
            // Normalized below, so the knockback distance is the spec's and does not depend on
            // lane spacing.
            var impactOffset = curPos - attackerPos;
            // Because the root bone local forward/up is -z / -y, use the inverse of forward and up axes.
            var inverseBoneRotation = Quaternion.LookRotation(attackerLane.transform.forward, attackerLane.transform.up);
            Quaternion rot = Quaternion.LookRotation(attackerPos - curPos, Vector3.up) * inverseBoneRotation;
            impactOffset.Normalize();
            // Pushes back from home by DefenderImpactDistance.
            Vector3 impactOffsetNorm = impactOffset * attackSpec.DefenderImpactDistance;
            float tImpact = attackSpec.DefendHandleImpactTime;
            float tImpactPause = tImpact + attackSpec.DefendHandleImpactPauseTime;
            // Node times add up: impact 0.1, pause 0.2 and unwind 0.3 give nodes at 0.1, 0.3 and
            // 0.6 seconds, and 0.6 is returned.
            float tDefend = tImpactPause + attackSpec.DefendHandleImpactUnwindTime;
            var path = new[]
            {
                new AnimPath.Node( curPos + impactOffsetNorm, rot, tImpact, AnimPath.FieldFlags.Default ),
                new AnimPath.Node( curPos + impactOffsetNorm, rot, tImpactPause, AnimPath.FieldFlags.Default ),
                new AnimPath.Node( curPos, curRot, tDefend, AnimPath.FieldFlags.Default ) };
            // Passes the current state, so a defending creature stays Defending until Settle.
            CombatAnimation(state, path, Settle);
            base.PlayFxFromPrefab(attackSpec.CreatureDefendUnwindFx);
            return tDefend;
        }

        private void Settle()
        {
            // Every combat or move path ends here: back to idle, shadows and springs off, collider
            // on, indicators and emblems rebuilt from the mirrored values.
            SetState(State.IdleInPlay);
            EnableShadows(false);
            EnableCollider(true);
            EnableAttackHealthSprings(false);
            UpdateActionIndicators();
            SetupAttackHealthText();
        }

        //
        // Public Methods: Presentation Model -> Client
        //

        public void RemoveFromGame()
        {
            // Lets the card run its own removal first, when one is held.
            if (card != null)
            {
                card.RemoveFromGame();
            }
            RemovePersistentFx();
            // Deactivating also stops coroutines running on this behaviour, such as icon cycling
            // or a teleport.
            gameObject.transform.gameObject.SetActive(false);
            SelectionController.AllPlayersUnselect(this);
            EnableCollider(false);
            // Leaves the lane before destruction is scheduled so lane lookups no longer find it.
            Controller.RemoveCreatureFromLane(this);
            // Marked pending so its Iid is known to be on its way out before the scheduled destroy
            // happens.
            GameController.Instance.PendingDestruction.Add(iid);
            GameController.Instance.ScheduleForDestruction(gameObject);
        }

        public float SendToGraveyard()
        {
            // Hides without a lerp so the tooltip does not fade while the card goes away.
            ShowCardTooltip(false, false);
            // Taken from the card's own graveyard animation and returned to the caller as the
            // duration.
            float duration = card.SendToGraveyard();
            RemoveFromGame();
            // Set after RemoveFromGame has deactivated the object, so it marks the terminal state
            // only.
            SetState(State.GoingToGraveyard);
            return duration;
        }

        public void SetHealth(int curHealth, int maxHealth)
        {
            // Sets the values straight away with no change animation, unlike ModifyHealth.
            MaxHealth = maxHealth;
            CurHealth = curHealth;
            HealthText.MaxValue = maxHealth;
            HealthText.CurrentValue = CurHealth;
            // Re-runs the life-support simulation for the new values.
            HealthText.LifeSupport = CalculateLifeSupport();
            HealthText.Rebuild();
        }

        public float ModifyHealth(int newHealth, float animTime)
        {
            var prevHealth = CurHealth;
            var healthChange = newHealth - prevHealth;
            // A creature already at 0 health or below ignores further changes and returns 0.
            if (prevHealth <= 0)
            {
                return 0f;
            }
            if (healthChange != 0)
            {
                // Clamps into range: with max 5, new 7 gives 5 and new -2 gives 0. The field is
                // written directly, bypassing the setter.
                curHealth = XMath.Clamp(newHealth, 0, MaxHealth);
                HealthText.AnimationTime = animTime;
                HealthText.CurrentValue = CurHealth;
                HealthText.HealthChange = true;
                HealthText.LifeSupport = CalculateLifeSupport();
                HealthText.Rebuild();
                UpdateActionIndicators();
            }
            return animTime;
        }

        public void ActivateAbilityFromUi(Player player, SCardAbility ability, int abilityIndex) {
            // The player must control the creature and be allowed to activate the ability, or
            // nothing happens.
            if ( !XDebug.Verify( player != null && CanBeControlledBy( player ), ParamGuard.Guard ) ) {
                return;
            }

            // Called with requireTarget false, so abilities still needing a target pass here and
            // are targeted below.
            if ( !XDebug.Verify( CanActivateAbility( player, ability, abilityIndex, false ), ParamGuard.Guard ) ) {
                return;
            }

            // Delays hand selection so the click that activated the ability does not also select a
            // hand card.
            player.Hand.SetSelectionDelay( GlobalSingleton<GameDatabase>.Instance.uiData.SelectionDelayAfterBurn );

            SGame sgame = GameController.Instance.SGame;
            SPlayer splayer = sgame.GetPlayer( player.Index );
            SCreature screature = sgame.GetEntity<SCreature>( Iid );
            if ( !XDebug.Verify( splayer != null && screature != null, ParamGuard.Guard ) ) {
                return;
            }

            // Check for player modifier summon abilities first.
            if ( ( ability.Data.abilityFlags & CardAbilityData.Flags.PlayerModifierSummon ) != 0 ) {
                // -1 means no single target player could be deduced.
                int toPlayerIndex = ability.GetDeducedTargetPlayer( sgame, screature, splayer );
                if ( XDebug.Verify( toPlayerIndex != -1, ParamGuard.Guard ) ) {
                    BeginPlayerModifierSummonTargeting( ability, abilityIndex, GameController.GetPlayer( toPlayerIndex ) );
                    return;
                }
            }

            ActionTarget inferredTarget;
            // When the simulation can infer the target, activation skips targeting entirely.
            if ( ability.GetInferredTarget( sgame, screature, splayer, out inferredTarget ) ) {
                sgame.ActingPlayer = splayer.Index;
                PresentActivationChoices( ability, abilityIndex, inferredTarget );
                return;
            }
            // Library, graveyard and hand abilities each open their own picker for the deduced
            // player and return, whether or not the picker started.
            if (ability.Data.targetFlags.HasAnyFlags( TargetFlagPreset.CardsInLibrary | TargetFlag.InLibrary )) {
                // Begin library targeting.
                var playerIndex = ability.GetDeducedTargetPlayer(sgame, screature, splayer);
                // An undeducible player falls through to the next picker or to on-board targeting.
                if (playerIndex != -1) {
                  var relevantPlayer = GameController.GetPlayer(playerIndex);
                  if (TargetingController.Instance.BeginLibraryTargeting(player.Index, this, ability, abilityIndex, relevantPlayer, OnEndLibraryTargeting)) {
                        BeginActivateAbilityTargeting();
                    }
                  return;
                } 
            }
            if(ability.Data.targetFlags.HasAnyFlags( TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard )) {
              //Begin graveyard targeting.
              var playerIndex = ability.GetDeducedTargetPlayer(sgame, screature, splayer);
              if (playerIndex != -1) {
                var relevantPlayer = GameController.GetPlayer(playerIndex);
                if (TargetingController.Instance.BeginGraveyardTargeting(player.Index, this, ability, abilityIndex, relevantPlayer, OnEndGraveyardTargeting)) {
                        BeginActivateAbilityTargeting();
                    }
                return;
                } 
            }
            if(ability.Data.targetFlags.HasAnyFlags( TargetFlagPreset.CardsInHand )) {
                //Begin hand targeting.
              var playerIndex = ability.GetDeducedTargetPlayer(sgame, screature, splayer);
              if (playerIndex != -1) {
                var relevantPlayer = GameController.GetPlayer(playerIndex);
                if (TargetingController.Instance.BeginHandTargeting(player.Index, this, ability, abilityIndex, relevantPlayer, OnEndHandTargeting)) {
                  BeginActivateAbilityTargeting();
                }
                return;
              }
            }
            // The fallback is on-board entity targeting.
            BeginActivateAbilityTargeting(player, abilityIndex);
        }

        private void BeginActivateAbilityTargeting(Player player, int abilityIndex)
        {
            // Enters the targeting state, then starts TargetingController with callbacks for
            // validity, completion, hover-in preview and hover-out cleanup.
            if ( !XDebug.Verify( player != null, ParamGuard.Guard ) ) {
                return;
            }
            BeginActivateAbilityTargeting();
            // The lambdas capture player and abilityIndex so the callbacks know which ability they
            // belong to.
            TargetingController.Instance.StartTargeting(player.Index, this, TargetingStyle.SpellAbilitySecondPhase
                , entity => AbilityCanTargetEntity(player, abilityIndex, entity)
                , (x) => onEndActiveAbilityTargeting(player, abilityIndex, x.target)
                , tgt => onEnterTargetFn(abilityIndex, tgt)
                , onExitTargetFn);
        }

        private void onEndActiveAbilityTargeting(Player player, int abilityIndex, IEntity target)
        {
            // Clears any hover preview before acting on the result.
            hidePreview();
            if ( !XDebug.Verify( player != null, ParamGuard.Guard ) ) {
                return;
            }

            if ( !XDebug.Verify( Targeting, ParamGuard.Guard ) ) {
                return;
            }

            // A Null target means targeting was cancelled, so the creature goes back to idle.
            if ( target.ActionTargetType == ActionTarget.Type.Null ) { 
              // Player cancelled the targeting in the late modes.
              CancelActivateAbilityTargeting( true );
              return;
            }

            SGame sgame = GameController.Instance.SGame;
            SCreature screature = sgame.GetEntity<SCreature>(Iid);
            if ( screature == null ) {
                return;
            }

            int playerIndex = player.Index;
            sgame.ActingPlayer = playerIndex;
            // A target missing from the simulation becomes the null entity instead of null.
            ISEntity starget = sgame.GetEntity( target.Iid ) ?? NullSEntity.Instance;
            var abilities = screature.Abilities.GetAbilities( screature.CardData );
            // Ability data comes from the simulation creature, not this token.
            if ( XDebug.Verify( abilities != null && abilities.IsValidIdx( abilityIndex ), ParamGuard.Guard ) ) {
              // A chosen target may open a second stage: library, then graveyard, then hand
              // picking for that target's player; any other target goes straight to activation
              // choices.
              if (AbilityCanTargetCardInTargetLibrary(sgame, playerIndex, abilities, abilityIndex, starget)) {
                Player relevantPlayer = GameController.GetPlayer(starget.GetPlayerIdx(sgame));
                TargetingController.Instance.BeginLibraryTargeting(playerIndex, this, abilities[abilityIndex], abilityIndex,
                    relevantPlayer, OnEndLibraryTargeting);
              }
              else if (AbilityCanTargetCardInTargetGraveyard(sgame, playerIndex, screature, abilities, abilityIndex, starget)) {
                Player relevantPlayer = GameController.GetPlayer(starget.GetPlayerIdx(sgame));
                TargetingController.Instance.BeginGraveyardTargeting(playerIndex, this, abilities[abilityIndex], abilityIndex,
                    relevantPlayer, OnEndGraveyardTargeting);
              }
              else if ( AbilityCanTargetCardInTargetHand( sgame, playerIndex, screature, abilities, abilityIndex, starget ) ) {
                Player relevantPlayer = GameController.GetPlayer( starget.GetPlayerIdx( sgame ) );
                TargetingController.Instance.BeginHandTargeting( playerIndex, this, abilities[ abilityIndex ], abilityIndex,
                    relevantPlayer, OnEndHandTargeting );
              }
              else {
                  // Direct targets go to the choice panel or straight to activation.
                  PresentActivationChoices( abilities[ abilityIndex ], abilityIndex, target );
              }
            }
        }

        private void PresentActivationChoices(SCardAbility ability, int abilityIndex, ActionTarget[] targets)
        {
            var activationChoices = GameController.Instance.CastingChoicePanel;
            // Abilities with activation choices show the panel first; without a panel, the Verify
            // fails and the ability activates directly.
            if (ability.Data.HasActivationChoices && XDebug.Verify(activationChoices != null, ParamGuard.Guard))
            {
                activationChoices.Show(Localization.Get("ChooseAnOption"), ability.Data.ActivationChoices, option =>
                {
                    // Picking None does nothing, and no activation is sent.
                    if (option != CastingChoice.None)
                    {
                        // The chosen option travels to the action as an int under the
                        // CastingChoice key.
                        var valueStore = new Dictionary<string, object>() { { "CastingChoice", (int)option } };
                        PerformActivateAbility(ability, abilityIndex, targets, valueStore);
                    }
                });
            }
            else
            {
                PerformActivateAbility(ability, abilityIndex, targets);
            }
        }

        private void PresentActivationChoices(SCardAbility ability, int abilityIndex, IEnumerable<ActionTarget> targets)
        {
            // Every overload funnels into the array version, so choices and activation run the
            // same way.
            PresentActivationChoices(ability, abilityIndex, targets.ToArray());
        }

        private void PresentActivationChoices(SCardAbility ability, int abilityIndex, IEntity target)
        {
            PresentActivationChoices(ability, abilityIndex, target.BuildActionTarget());
        }

        private void PresentActivationChoices(SCardAbility ability, int abilityIndex, ActionTarget target)
        {
            PresentActivationChoices(ability, abilityIndex, new[] { target });
        }

        private void PresentActivationChoices(SCardAbility ability, int abilityIndex, List<IEntity> targets)
        {
            // Leaves ability targeting before converting the picked entities to simulation
            // entities; any that cannot be found are logged and dropped.
            ModalStates.Instance.Clear(ModalState.CreatureActivateAbilityTargeting);
            var list = new List<ISEntity>(targets.Count);
            foreach (var target in targets)
            {
                var starget = GameController.Instance.SGame.GetEntity(target.Iid);
                // Entities missing from the simulation are left out of the target list.
                if (XDebug.Verify(starget != null, ParamGuard.Guard))
                {
                    list.Add(starget);
                }
            }

            PresentActivationChoices(ability, abilityIndex, list.ToArray().BuildActionTargets());
        }

        private void PerformActivateAbility(SCardAbility ability, int abilityIndex, ActionTarget[] targets, Dictionary<string, object> valueStore = null)
        {
            // Clears targeting mode before sending, whatever path led here.
            ModalStates.Instance.Clear(ModalState.CreatureActivateAbilityTargeting);
            var screature = GameController.Instance.SGame.GetEntity<SCreature>(Iid);
            if ( !XDebug.Verify( screature != null, ParamGuard.Guard ) ) {
              return;
            }

            var action = GameAction.BuildActivateAbility(
                screature.BuildActionTarget(),
                targets,
                abilityIndex,
                valueStore);
            // Sends the action as the controller through GamePerformer.
            GamePerformer.Instance.Perform(Controller, action, true, true);
        }

        public int GetActiveController(SGame sgame, SCreature screature) {
            // Two-Headed Giant splits control by simulation lane for team t: lanes below 6 give
            // player index t*2, lanes above 6 give t*2+1, and lane 6 goes to whichever seat is a
            // local human, with a held Ctrl key choosing the second. Example: team 1, lane 8 gives
            // 3; lane 6 with two local humans gives 2, or 3 with Ctrl held. Other modes use the
            // creature's own player index.
            GameMode gameMode = sgame.GameMode;

            if (gameMode == GameMode.TwoHeadedGiant) { //Two Headed Giant: If there a creature top lane or a creature bottom lane, it's easy. 
                int myTeam = screature.TeamIndex;
                int prevLane = screature.PreviousOrCurrentLane;
                if (prevLane < 6) { //if it's lurker line, return the player in the top spot
                    return myTeam * 2;
                }
            
                if (prevLane > 6) { //if its defender line, return player in second spot
                    return myTeam * 2 + 1;
                }               

                //Both players on a team control the creature in the neutral lane. 
                int aPlayerIdx = myTeam * 2;
                var a = GameController.GetPlayer(aPlayerIdx);
                var b = GameController.GetPlayer(aPlayerIdx + 1);

                // A seat counts as locally controlled only when it is local and not AI.
                bool aIsControllingLocalPlayer = a.IsLocal && !a.IsAi;
                bool bIsControllingLocalPlayer = b.IsLocal && !b.IsAi;

                //If it's ai versus ai or local human players versus local human players, then either player can control them. (The person on the earlier turn is used)
                if (!aIsControllingLocalPlayer && !bIsControllingLocalPlayer) { 
                    return a.Index;
                }
                
                //If the first surviving team player is AI, then it must be the second player, otherwise it would have been AI vs AI, covered earlier.
                if (!aIsControllingLocalPlayer) { 
                  return b.Index;
                }
                if(!bIsControllingLocalPlayer) {
                    return a.Index;
                }
                
                //If the control key is held, then we know it's a local human verus local human, we switch players (firing order tiebreaker as fallback)
                if(Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) {
                    return b.Index;
                }
                
                //If the control key isn't held, the first player (by firing order) defaults to controlling the creatures.
                return a.Index;
            }
                //Any other game is one controlling player for all his creatures.
            return screature.GetPlayerIdx( sgame );
        }

        public void BeginActivateAbility(CardAbilityData abilityData, IEnumerable<ISEntity> targets = null, bool isLocalUIAction = true)
        {
            // Unselects, lights the casting highlight and enters ActivatingAbility.
            SelectionController.FrontPlayer.Unselect(this);
            highlightSelector.EnableFlags(HighlightStyleFlags.Casting, true);
            // Read before the state change, because targeting has already started the hover and it
            // should not restart.
            bool startHover = !Targeting;
            SetState(State.ActivatingAbility);
            if (startHover)
            {
                StartTargetingHover();
            }
            // Targeting lines are drawn only for abilities not started from this client's UI, and
            // only when casting arrows are enabled and the ability uses a targeting line.
            if (!isLocalUIAction && GameController.Instance.ShowCastingArrows && abilityData.TargetingLine)
            {
                ShowTargetingLines(Controller, targets);
            }
        }

        public void EndActivateAbility(float animLength)
        {
            // Turns the casting highlight off, returns to idle, ends the hover and cancels this
            // creature's casting arrows.
            highlightSelector.EnableFlags(HighlightStyleFlags.Casting, false);
            UpdateActionIndicators();
            SetState(State.IdleInPlay);
            EndTargetingHover(animLength);
            // Removes only the arrows tied to this creature's Iid.
            TargetingController.Instance.CancelCastingArrows(Iid);
        }

        public void BeginActivateAbilityTargeting()
        {
            // Repeated calls while already targeting skip the setup but still set the modal state.
            if (state != State.Targeting)
            {
                SelectionController.FrontPlayer.Unselect(this);
                highlightSelector.EnableFlags(HighlightStyleFlags.Casting, true);
                SetState(State.Targeting);
                StartTargetingHover();
            }
            // Set on every call so the modal stays active through multi-stage targeting.
            ModalStates.Instance.Set(ModalState.CreatureActivateAbilityTargeting);
        }

        public void CancelActivateAbilityTargeting(bool endHover = true)
        {
            // Undoes BeginActivateAbilityTargeting; endHover false leaves the hover for a caller
            // that ends it separately.
            ModalStates.Instance.Clear(ModalState.CreatureActivateAbilityTargeting);
            highlightSelector.EnableFlags(HighlightStyleFlags.Casting, false);
            SetState(State.IdleInPlay);
            if (endHover)
            {
                EndTargetingHover(GlobalSingleton<GameDatabase>.Instance.uiData.CreatureAbilityTargetFadeOutTime);
            }
            Controller.Hand.UpdateCastableHighlights();
        }

        private void StartTargetingHover()
        {
            var uiData = GlobalSingleton<GameDatabase>.Instance.uiData;
            // Adds the fade component and its clips only once, then refreshes its clips and
            // timings from UI data each time before starting.
            if (AbilityTargetAnimationLoopFade == null)
            {
                AbilityTargetAnimationLoopFade = gameObject.AddComponent<AnimationLoopFade>();
                AddAnimationClip(uiData.CreatureAbilityTargetBegin, AnimationLayer.AbilityTargetingBegin);
                AddAnimationClip(uiData.CreatureAbilityTargetLoop, AnimationLayer.AbilityTargetingLoop);
                AddAnimationClip(uiData.CreatureAbilityTargetEnd, AnimationLayer.AbilityTargetingEnd);
            }
            // Reassigned on every call so UI data changes apply the next time targeting begins.
            AbilityTargetAnimationLoopFade.BeginClip = uiData.CreatureAbilityTargetBegin;
            AbilityTargetAnimationLoopFade.LoopClip = uiData.CreatureAbilityTargetLoop;
            AbilityTargetAnimationLoopFade.EndClip = uiData.CreatureAbilityTargetEnd;
            AbilityTargetAnimationLoopFade.BeginFadeSeconds = uiData.CreatureAbilityTargetFadeInTime;
            AbilityTargetAnimationLoopFade.LoopFadeInSeconds = uiData.CreatureAbilityTargetLoopFadeInTime;
            AbilityTargetAnimationLoopFade.LoopFadeOutSeconds = uiData.CreatureAbilityTargetLoopFadeOutTime;
            AbilityTargetAnimationLoopFade.EndFadeOutSeconds = uiData.CreatureAbilityTargetFadeOutTime;
            // Initialized again before every begin so each targeting session starts from the begin
            // clip.
            AbilityTargetAnimationLoopFade.Initialize();
            AbilityTargetAnimationLoopFade.BeginAnimation();
        }

        private void EndTargetingHover(float animLength)
        {
            // Nothing to end when targeting never started a hover.
            if (AbilityTargetAnimationLoopFade != null)
            {
                AbilityTargetAnimationLoopFade.EndAnimation();
            }
        }

        public void UpdateTargetable()
        {
            // Asks TargetingController to recompute this creature's targetable state.
            var to = gameObject.GetComponent<TargetableObject>();
            if (XDebug.Verify(to.ExistsInScene(), ParamGuard.Guard))
            {
                TargetingController.Instance.UpdateTargetable(to);
            }
        }

        public void UpdateTargetableIfTargeting()
        {
            // Only meaningful while a targeting modal is active.
            if (ModalStates.Instance.IsActive(ModalState.Targeting))
                UpdateTargetable();
        }

        private void ActivateAbilityTargetPlayer(SCardAbility ability, int abilityIndex, Action<Player> onTargetedPlayer)
        {
            // Enters targeting, then starts player targeting under the active controller; picking
            // a player passes it to onTargetedPlayer.
            BeginActivateAbilityTargeting();
            // The active controller may differ from the owner, for example in shared team lanes.
            var activeController = GameController.GetActiveController(this);
            TargetingController.Instance.StartTargeting(activeController, this, TargetingStyle.SpellAbilitySecondPhase
                , entity => isValidPlayerTargetFn(ability, entity)
                , x => onEndActiveAbilityTargeting(x.target, onTargetedPlayer)
                , x => onEnterTargetFn(abilityIndex, x)
                , onExitTargetFn);
        }

        private bool isValidPlayerTargetFn(SCardAbility ability, IEntity target)
        {
            // Only players qualify.
            if (target == null || target.ActionTargetType != ActionTarget.Type.Player)
            {
                return false;
            }
            var sgame = GameController.Instance.SGame;
            var player = sgame.players[Controller.Index];
            // Relation between the controller and the hovered player, such as ally or enemy,
            // decides validity through the ability's target flags.
            var relation = sgame.GetRelation(player.GetPlayerIdx(sgame), target.PlayerIdx);
            return (ability.Data.targetFlags.CanTargetRelation(relation));
        }

        private void onEndActiveAbilityTargeting(IEntity target, Action<Player> onTargetedPlayer)
        {
            // A non-player result cancels targeting; a player result is passed on.
            var otherPlayer = target as Player;
            if (XDebug.Verify(otherPlayer != null, ParamGuard.Guard))
            {
                onTargetedPlayer(otherPlayer);
            }
            else
            {
                CancelActivateAbilityTargeting(true);
            }
        }

        private void onEnterTargetFn(int abilityIndex, IEntity target)
        {
            // Previews run only with extended combat preview on and a real hover target.
            if (!GlobalSingleton<ClientController>.Instance.ExtendedCombatPreview || target == null)
            {
                return;
            }

            var sgame = GameController.Instance.SGame;
            var screature = sgame.GetEntity<SCreature>(Iid);
            if ( !XDebug.Verify( screature != null, ParamGuard.Guard ) ) {
                return;
            }

            // A Null target previews against the null entity; a target missing from the simulation
            // shows no preview.
            ISEntity starget = target.ActionTargetType == ActionTarget.Type.Null ? NullSEntity.Instance : sgame.GetEntity( target.Iid );
            if ( starget == null ) {
                return;
            }

            // The acting player is the creature's player, so the preview applies the action from
            // that side.
            sgame.ActingPlayer = screature.GetPlayerIdx( sgame );
            // Previews from the target's lane.
            GameActionPreview gameActionPreview = new GameActionPreview(sgame, sgame.ActingPlayer, starget.Lane);
            gameActionPreview.SpecificOnly = false;
            GameAction act = GameAction.BuildActivateAbility(screature, starget.BuildActionTarget(), abilityIndex, null);
            // A non-null reason means the preview could not apply the action; a warning is logged
            // and nothing is shown.
            string reason = gameActionPreview.ApplyAction(PlayerIdx, act);
            if (!XDebug.VerifyWarn(reason == null, "Failed to preview activate player modifier: {0}", reason, ParamGuard.Guard))
            {
                return;
            }
            // Shown until hidePreview runs on hover-out or on targeting end.
            gameActionPreview.Show();
        }

        private void hidePreview()
        {
            // Removes preview effects by their "$preview_" key prefix, then hides the preview
            // itself.
            BrisaTec.Util.SceneSingleton<GameController>.Instance.RemoveKeyedPersistentFx((key) => key.StartsWith("$preview_"));
            GameActionPreview.Hide();
        }

        private void onExitTargetFn(IEntity target)
        {
            hidePreview();
        }

        private void OnEndHandTargeting(SCardAbility ability, int abilityIndex, List<IEntity> targets)
        {
            // Each picker callback treats a null list as a cancel and any list, even an empty one,
            // as the chosen targets.
            if (targets != null)
            {
                PresentActivationChoices(ability, abilityIndex, targets);
            }
            else
            {
                CancelActivateAbilityTargeting(true);
            }
        }

        private void OnEndGraveyardTargeting(SCardAbility ability, int abilityIndex, List<IEntity> targets)
        {
            if (targets != null)
            {
                PresentActivationChoices(ability, abilityIndex, targets);
            }
            else
            {
                CancelActivateAbilityTargeting(true);
            }
        }

        private void OnEndLibraryTargeting(SCardAbility ability, int abilityIndex, List<ActionTarget> targets)
        {
            if (targets != null)
            {
                PresentActivationChoices(ability, abilityIndex, targets);
            }
            else
            {
                CancelActivateAbilityTargeting(true);
            }
        }

        private void BeginPlayerModifierSummonTargeting(SCardAbility ability, int abilityIndex, Player targetPlayer)
        {
            // Rechecks activation, since this can be re-entered after choosing a player.
            if (!CanActivateAbility(Controller, ability, abilityIndex, false))
            {
                return;
            }

            // With a target player, it finds the artifact to place and asks for a slot; without
            // one, it first targets a player and then calls itself again with that player.
            if (targetPlayer != null)
            {
                BeginActivateAbilityTargeting();
                CardData artifactCardData = null;
                // Takes the first GrantPlayerModifier effect whose matching value evaluates to a
                // valid GUID with known card data; Values is indexed in step with effects.
                for (int i = 0; i < ability.Data.effects.Length; i++)
                {
                    if (ability.Data.effects[i].effectType == CardEffect.Type.GrantPlayerModifier)
                    {
                        var sgame = GameController.Instance.SGame;
                        ISEntity sentity = sgame.GetEntity(Iid);
                        var sactivationcontext = new SActivationContext( sgame, sentity, Trigger.Activate, sentity );
                        // Evaluated against the live simulation with an Activate trigger context
                        // for this creature.
                        var cardGuid = ability.Values[i].EvaluateGuid(ref sactivationcontext);
                        if (cardGuid.IsValid)
                        {
                            artifactCardData = MTSingleton<CardDatabase>.Instance.GetCardData(cardGuid);
                            if (artifactCardData != null)
                            {
                                break;
                            }
                        }
                    }
                }
                // Without a resolvable artifact, targeting is cancelled.
                if (artifactCardData != null)
                {
                    // A null slot means the slot picker was cancelled.
                    TargetingController.Instance.GetArtifactCastTarget(targetPlayer, this, artifactCardData, delegate(PlayerModifierSlot targetSlot)
                    {
                        if (targetSlot != null)
                        {
                            PresentActivationChoices(ability, abilityIndex, targetSlot.BuildActionTarget());
                        }
                        else
                        {
                            CancelActivateAbilityTargeting(true);
                        }
                    });
                }
                else
                {
                    CancelActivateAbilityTargeting(true);
                }
            }
            else
            {
                // After a player is chosen, the callback re-enters with it and goes on to slot
                // picking.
                ActivateAbilityTargetPlayer(ability, abilityIndex, xplayer => BeginPlayerModifierSummonTargeting(ability, abilityIndex, xplayer));
            }
        }

        private void OnArtifactReplacementTarget(SCardAbility ability, int abilityIndex, IEntity target, int instructionid)
        {
            // Hides the instruction with the given id before acting on the result.
            BrisaTec.Util.SceneSingleton<GameController>.Instance.HideInstruction(instructionid);
            // Both null and the null entity mean no target was chosen.
            if (target != null && target != NullEntity.Instance)
            {
                PresentActivationChoices(ability, abilityIndex, target.BuildActionTarget());
            }
            else
            {
                CancelActivateAbilityTargeting(true);
            }
        }

        public void ReturnFromPlay(SAbilities postReturnAbilities)
        {
            // Returns the creature's card from play: leaves selection and lane, puts the card back
            // at the token unless zoom-locked, applies the abilities it keeps after returning,
            // detaches it and schedules this token for destruction.
            if ( !XDebug.Verify( this.gameObject != null, ParamGuard.Guard ) ) {
                return;
            }

            // Dropped from every player's selection first, before it leaves the lane.
            SelectionController.AllPlayersUnselect(this);
            Controller.RemoveCreatureFromLane(this);
            ShowCardTooltip(false, false);
            // A zoom-locked card keeps its position rather than being moved to the token.
            if (!card.ZoomLocked)
            {
                card.ShowCard();
                card.SetPosition(transform.position);
                card.transform.localRotation = GetReadingOrientation();
            }

            // Abilities are replaced before Setup so the card rebuilds with the returned set.
            card.OverwriteAbilities(postReturnAbilities);
            card.Setup(null);
            // Detaching ends this container's ownership of the card.
            card.SetContainerZoomAware(null, 0);
            RemovePersistentFx();
            // Marked pending and scheduled the same way as RemoveFromGame.
            GameController.Instance.PendingDestruction.Add(Iid);
            GameController.Instance.ScheduleForDestruction(gameObject);
        }

        public static float PresentStealthCreatureReveal(SGame sgame, SCreature screature, Presentation presentation)
        {
            // Snapshots the reveal data now and applies it to the presentation token at the reveal
            // effect's contact time; returns the effect's release time, or 0 when no effect could
            // be prepared.
            float timeUntilReveal = 0f;

            // The values are copied now because the presentation runs later, after the simulation
            // may have changed again.
            var iid = screature.Iid;
            var sflags = screature.flags;
            var sRevealed = screature.SCard.revealed;
            var sRevealedStealth = screature.SCard.revealedStealth;
            // Cloned so later simulation changes to the abilities do not reach the pending reveal.
            var sAbilities = screature.Abilities.Clone();

            var sRevealFxPrefab = GlobalSingleton<GameDatabase>.Instance.prefabs.StealthRevealFx;
            if ( XDebug.Verify( sRevealFxPrefab != null, ParamGuard.Guard ) ) {
              var sRevealFx = FxRoot.CreateFromPrefab( sRevealFxPrefab );
              if ( XDebug.Verify( sRevealFx != null, ParamGuard.Guard ) ) {
                var preparedSFx = SCardAbility.PrepareFx(screature, screature, sRevealFx);
                if ( preparedSFx != null ) {
                  // Starts the reveal effect at once on this Iid's effect channel.
                  presentation.Sequence(iid , PresentationChannel.Fx , 0f, () => SCardAbility.ResolveAndStartFx(preparedSFx, iid, iid, "StealthRevealFx"));
                  // Runs at contact time, spread until release, so the creature changes
                  // mid-effect.
                  presentation.Sequence(iid, PresentationChannel.Fx, preparedSFx.ContactTime, preparedSFx.ReleaseTime, () =>
                    {
                      // Looked up at run time because the token may have been destroyed by then; a
                      // missing one is skipped.
                      var card = GameController.Instance.TryGetObject<Creature>(iid);
                      if(card != null) {
                        card.Flags = sflags;
                        card.SetReveal( sRevealed, sRevealedStealth, true );
                        card.OverwriteAbilities(sAbilities);
                        card.UpdateLaneLine();

                      }
                    });
                  // Callers wait this long for the reveal to finish.
                  timeUntilReveal = preparedSFx.ReleaseTime;
                }
              }
            }

            return timeUntilReveal;
        }

        public void WardBlockEffect()
        {
        }

        public void ReturnFromDestruction()
        {
            // Kept in a local because FinalizeRemoveCard detaches the card.
            var card = Card;
            // Leaves selection and lane and schedules destruction, then the card is shown at the
            // token unless zoom-locked.
            FinalizeRemoveCard();

            if (card != null)
            {
                // A destroyed card object or a zoom-locked card is left where it is.
                if (XDebug.Verify(card.gameObject != null, ParamGuard.Guard) && !card.ZoomLocked)
                {
                    card.SetPosition(transform.position);
                    card.transform.localRotation = GetReadingOrientation();
                    card.ShowCard();
                }
            }
        }

        public void FinalizeRemoveCard()
        {
            // Shared removal: unselect, leave the lane, hide the tooltip, mark pending, schedule
            // destruction, detach the card.
            SelectionController.AllPlayersUnselect(this);
            Controller.RemoveCreatureFromLane(this);
            ShowCardTooltip(false, false);
            GameController.Instance.PendingDestruction.Add(Iid);
            GameController.Instance.ScheduleForDestruction(gameObject);

            if (card != null)
            {
                // Detaching ends the container link so the card can be rehomed.
                card.SetContainerZoomAware(null, 0);
            }
        }

        public override string ToString()
        {
            return String.Format("Creature({0})", Desc);
        }

        public bool Validate(SCreature screature, int actualLane)
        {
            // Each check logs a described mismatch and returns false at the first failure, so
            // later checks do not run.
            if (!XDebug.Verify(Iid == screature.Iid, String.Format("Creature {0} IID mismatch (Presentation:{1}  Simulation:{2})", Desc, Iid, screature.Iid), ParamGuard.Guard)) return false;
            if (!XDebug.Verify(Card != null && screature.HasCard, String.Format("Creature {0} missing card (Presentation:{1}  Simulation:{2})", Desc, Card == null ? "null" : Card.Desc, !screature.HasCard ? "null" : screature.SCard.Desc), ParamGuard.Guard)) return false;
            // Card-level validation runs before the creature's own fields are compared.
            if (!Card.Validate(screature.SCard)) return false;
            if (!XDebug.Verify(controller == screature.TeamIndex, String.Format("Creature {0} controller mismatch (Presentation:{1}  Simulation:{2})", Desc, controller, screature.TeamIndex), ParamGuard.Guard)) return false;
            if (!XDebug.Verify(Lane == actualLane && screature.lane == actualLane, String.Format("Creature {0} lane mismatch (Presentation:{1}  Simulation:{2})", Desc, Lane, screature.lane), ParamGuard.Guard)) return false;
            if (!XDebug.Verify(Attack == screature.Attack, String.Format("Creature {0} attack mismatch (Presentation:{1}  Simulation:{2})", Desc, Attack, screature.Attack), ParamGuard.Guard)) return false;
            // Preview text overrides the emblem while previewing, so the text check is skipped
            // then.
            if (!combatPreviewEnabled)
            {
                // Hidden stealth creatures show '*' rather than their power.
                var expectedAttack = HasStealthAndIdentityHidden ? '*'.ToString() : Attack.ToString();
                if (!XDebug.Verify(PowerText.Text.Text == expectedAttack, String.Format("Creature {0} attack text mismatch (Text:{1}  Expected:{2})", Desc, PowerText.Text.Text, expectedAttack), ParamGuard.Guard)) return false;
            }
            if (!XDebug.Verify(CurHealth == screature.CurHealth, String.Format("Creature {0} cur health mismatch (Presentation:{1}  Simulation:{2})", Desc, CurHealth, screature.CurHealth), ParamGuard.Guard)) return false;
            var expectedCurrentHealthString = HasStealthAndIdentityHidden ? '*'.ToString() : CurHealth.ToString();
            if (!XDebug.Verify( HealthText.Text.Text == expectedCurrentHealthString, $"Creature {Desc} health text mismatch (Text:{HealthText.Text.Text}  Expected:{expectedCurrentHealthString})", ParamGuard.Guard)) return false;
            if (!XDebug.Verify(MaxHealth == screature.MaxHealth, String.Format("Creature {0} max health mismatch (Presentation:{1}  Simulation:{2})", Desc, MaxHealth, screature.MaxHealth), ParamGuard.Guard)) return false;
            // Bits in Validate_Mask are left out of the flag comparison.
            if (!XDebug.Verify((Flags & ~SCreature.CreatureFlags.Validate_Mask) == (screature.flags & ~SCreature.CreatureFlags.Validate_Mask), String.Format("Creature {0} flags mismatch (Presentation:{1}  Simulation:{2})", Desc, Flags & ~SCreature.CreatureFlags.Validate_Mask, screature.flags & ~SCreature.CreatureFlags.Validate_Mask), ParamGuard.Guard)) return false;
            // Action counts are compared raw, without the haste or swift tooltip additions.
            if (!XDebug.Verify(StandardActions == screature.StandardActions, $"Creature {Desc} standard action mismatch (Presentation:{StandardActions}  Simulation:{screature.StandardActions})")) return false;
            if (!XDebug.Verify(MoveActions == screature.MoveActions, $"Creature {Desc} move action mismatch (Presentation:{MoveActions}  Simulation:{screature.MoveActions})")) return false;
            return true;
        }

        public void ShowCombatPreview(int actingPlayer, GameAction? action, int targetIndex, SGame beforeSGame, SCreature before, SGame afterSGame, SCreature after, bool showPositive, bool stealthCreatureExists)
        {
            // Stays set until HideCombatPreview, even on the early returns below.
            combatPreviewEnabled = true;
            // When a stealth creature is involved the preview only says the outcome is unknown.
            if (stealthCreatureExists)
            {
                ShowCombatPreviewText(Localization.Get("CombatPreviewUnknown"));
                return;
            }
            // Attack previews update the power emblem first and then go on to the health or fate
            // preview.
            if (action.HasValue && action.Value.type == GameAction.Type.Attack)
            {
                showCombatPreviewPower(actingPlayer, action.Value, targetIndex, beforeSGame, before, afterSGame, after);
            }
            // A card that ends up in its owner's hand shows the bounce symbol.
            if (after.HasCard)
            {
                var currPlayer = afterSGame.GetPlayer(after.scard.owner);
                if (currPlayer != null && currPlayer.hand.Contains(after.SCard))
                {
                    ShowCombatPreviewSymbol(GlobalSingleton<GameDatabase>.Instance.uiData.CombatPreviewBounce);
                    return;
                }
            }
            // Precedence: transform symbol when the card data changes, otherwise the health
            // change; a dead creature shows death.
            if (after.IsAlive)
            {
                // A different card data GUID means the creature turns into another creature.
                if (before.SCard.CardData.guid != after.SCard.CardData.guid)
                {
                    ShowCombatPreviewSymbol(GlobalSingleton<GameDatabase>.Instance.uiData.Transform);
                }
                else
                {
                    // Losses always show, gains only with showPositive: 5 to 3 shows "-2", and 3
                    // to 5 shows "+2" only when allowed.
                    int change = after.CurHealth - before.CurHealth;
                    if (change < 0 || (change > 0 && showPositive))
                    {
                        string changeText = change > 0 ? "+" + change : change.ToString();
                        ShowCombatPreviewText(changeText);
                    }
                }
            }
            else
            {
                ShowCombatPreviewSymbol(GlobalSingleton<GameDatabase>.Instance.uiData.Death);
            }
        }

        private void showCombatPreviewPower(int actingPlayer, GameAction action, int targetIndex, SGame beforeSGame, SCreature before, SGame afterSGame, SCreature after)
        {
            // Works only on the before state; a missing actor or an action without a target shows
            // nothing.
            var actor = beforeSGame.GetEntity<SCreature>(action.actor.iid);
            if (actor == null)
            {
                return;
            }
            if (action.TargetCount < 1)
            {
                return;
            }
            // Adds Slayer, and Focused when the attack goes straight ahead, to the power shown.
            var slayerBonus = 0;
            // Trident attacks reach the attacker's lane and both neighbours on the opposing team.
            if (actor.HasEffectFlag(CardEffectFlag.TridentAttack))
            {
                var slayerTeam = beforeSGame.GetOpposingTeamFromPlayerIndex(actor.GetPlayerIdx(beforeSGame));
                if (!XDebug.Verify(slayerTeam != null, ParamGuard.Guard))
                {
                    return;
                }
                // When this creature is the attacker, Slayer counts for the lane matching
                // targetIndex and Focused when that lane is the attacker's own. Example: attacker
                // in lane 2 aiming at lane 2 with a creature there gets Slayer plus Focused, while
                // lane 3 gets only Slayer.
                if (actor.iid == Iid && actor.Attack > 0)
                {//We're attacking, calculate slay and add it.
                    // Scans lanes attacker-1 to attacker+1, skipping invalid indices at the board
                    // edges.
                    for (int laneIdx = actor.Lane - 1; laneIdx <= actor.Lane + 1; laneIdx++)
                    {
                        if (slayerTeam.lanes.IsValidIdx(laneIdx))
                        {
                            var creatureInSlayerLane = slayerTeam.GetCreatureFromLane(laneIdx);
                            if (creatureInSlayerLane != null && targetIndex == creatureInSlayerLane.Lane)
                            {
                                slayerBonus += actor.GetCachedValue(CardEffect.EffectCache.Slayer);
                            }
                        }
                    }
                    if (targetIndex == actor.Lane)
                    {
                        slayerBonus += actor.GetCachedValue(CardEffect.EffectCache.Focused);
                    }
                }
                else
                {//Someone is attacking us, see if they get slay, and add it.
                    // When another creature is the attacker, bonuses come from this creature's
                    // cached values if it sits in one of the three lanes.
                    for (int laneIdx = actor.Lane - 1; laneIdx <= actor.Lane + 1; laneIdx++)
                    {
                        if (slayerTeam.lanes.IsValidIdx(laneIdx))
                        {
                            var creatureInSlayerLane = slayerTeam.GetCreatureFromLane(laneIdx);
                            // Only the entry that is this creature adds a bonus.
                            if (creatureInSlayerLane != null && creatureInSlayerLane.Iid == Iid)
                            {
                                slayerBonus += creatureInSlayerLane.GetCachedValue(CardEffect.EffectCache.Slayer);
                                if (actor.Lane == creatureInSlayerLane.Lane)
                                {
                                    slayerBonus += creatureInSlayerLane.GetCachedValue(CardEffect.EffectCache.Focused);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // For single-target attacks, Slayer applies against creatures and Focused when the
                // target index is the attacker's lane.
                ActionTarget target = action.Target;
                var targetEntity = beforeSGame.GetEntity<SEntity>(target.iid) as ISEntity;
                // Power greater than 0 is required before the attacker gains bonuses.
                if (actor.iid == Iid && actor.Attack > 0)
                { //We're attacking, calculate slay and add it.
                    if (targetEntity.ActionTargetType == ActionTarget.Type.Creature)
                    {
                        slayerBonus += actor.GetCachedValue(CardEffect.EffectCache.Slayer);
                    }
                    if (target.index == actor.Lane)
                    {
                        slayerBonus += actor.GetCachedValue(CardEffect.EffectCache.Focused);
                    }
                }
                else if (targetEntity.Iid == Iid)
                { //Someone is attacking us, see if they get slay, and add it.
                    // The defending side reads its bonuses from this creature's simulation entity.
                    var sourceCreature = beforeSGame.GetEntity<SCreature>(Iid);
                    if (XDebug.Verify(sourceCreature != null, ParamGuard.Guard))
                    {
                        slayerBonus += sourceCreature.GetCachedValue(CardEffect.EffectCache.Slayer);
                        if (actor.Lane == targetEntity.Lane)
                        {
                            slayerBonus += sourceCreature.GetCachedValue(CardEffect.EffectCache.Focused);
                        }
                    }
                }
            }

            // Shows the pre-attack power plus the bonus, with current and max set alike.
            PowerText.MaxValue = PowerText.CurrentValue = before.Attack + slayerBonus;
            PowerText.SpecialBuffed = slayerBonus > 0;
            PowerText.Rebuild();
        }

        public void SetAttackBuff(int value, bool buffed)
        {
            // Sets current and max together and marks the emblem as specially buffed when asked.
            PowerText.MaxValue = PowerText.CurrentValue = value;
            PowerText.SpecialBuffed = buffed;
            PowerText.Rebuild();
        }

        private MeshRenderer GetOrCreateCombatPreviewSymbol()
        {
            // Created once under the animated root and reused.
            if (combatPreviewSymbol == null)
            {
                combatPreviewSymbol = UnityEngine.Object.Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.CombatPreviewSymbol, AnimationRoot.transform, false);
            }
            return combatPreviewSymbol;
        }

        private void ShowCombatPreviewSymbol(Material material)
        {
            GetOrCreateCombatPreviewSymbol();
            // Takes the token's layer so it renders above or below the overlay along with the
            // token.
            combatPreviewSymbol.gameObject.layer = gameObject.layer;
            combatPreviewSymbol.material = material;
            combatPreviewSymbol.transform.localRotation = GetReadingOrientation();
            // Skips the fade-in when the preview was hidden this same frame, so it does not
            // flicker.
            LerpToggle.TryEnable(combatPreviewSymbol.GetComponent<LerpToggleMesh>(), true, !(combatPreviewDisableFrame == Time.frameCount));
            combatPreviewSymbol.gameObject.SetActive(true);
        }

        private void ShowCombatPreviewText(string text)
        {
            var combatPreviewTextPrefab = GlobalSingleton<GameDatabase>.Instance.prefabs.CombatPreviewText;
            // Created once under the animated root and reused.
            if (combatPreviewText == null)
            {
                combatPreviewText = UnityEngine.Object.Instantiate(combatPreviewTextPrefab, AnimationRoot.transform, false);
            }
            combatPreviewText.Text = text;
            combatPreviewText.transform.localRotation = GetReadingOrientation();
            combatPreviewText.ComputeTypogenicTextHeight(out float combatPreviewTextHeight);
            // Starts from the prefab's position, lifted by half the measured text height along the
            // reading direction: height 0.4 lifts it 0.2.
            combatPreviewText.transform.localPosition = (Vector3)(combatPreviewTextPrefab.transform.position + combatPreviewText.transform.localRotation
                * new Vector3(0, combatPreviewTextHeight / 2, 0));
            combatPreviewText.gameObject.SetActive(true);
            // Enabled after activation, with the same same-frame fade rule as the symbol.
            LerpToggle.TryEnable(combatPreviewText.GetComponent<LerpToggleTypogenic>(), true, !(combatPreviewDisableFrame == Time.frameCount));
        }

        public void HideCombatPreview()
        {
            // Rebuilds the emblems from the mirrored values, undoing any preview power.
            SetupAttackHealthText();
            ComponentUtil.SetActiveIfNotNull(combatPreviewText, false);
            ComponentUtil.SetActiveIfNotNull(combatPreviewSymbol, false);
            // Recorded so a preview shown again in this frame does not fade in.
            combatPreviewDisableFrame = Time.frameCount;
            combatPreviewEnabled = false;
        }

        private static void DisableIfNotNull(Component component)
        {
            if (component != null)
            {
                component.gameObject.SetActive(false);
            }
        }

        public void EnableAttackHealthSprings(bool enable)
        {
            // Enabling creates or reconfigures both springs; disabling lets each spring finish and
            // then returns its emblem to its anchor.
            attackHealthSpringsEnabled = enable;
            if (attackHealthSpringsEnabled)
            {
                initializeSpringAnchor(ref attackSpringAnchor, PowerEmblemTransform, PowerTextAnchor);
                initializeSpringAnchor(ref healthSpringAnchor, HealthEmblemTransform, HealthTextAnchor);
            }
            else
            {
                disableSpringAnchor(attackSpringAnchor, onAttackSpringAnchorRest);
                disableSpringAnchor(healthSpringAnchor, onHealthSpringAnchorRest);
            }
        }

        private void initializeSpringAnchor(ref SpringAnchor springAnchor, Transform target, Transform anchor)
        {
            // Reuses an existing spring so repeated enables do not stack components.
            if (springAnchor == null)
            {
                springAnchor = gameObject.AddComponent<SpringAnchor>();
            }
            // Drops any pending rest callback from a previous disable, so an emblem is not snapped
            // back while springs are on again.
            springAnchor.OnAtRest -= onAttackSpringAnchorRest;
            springAnchor.OnAtRest -= onHealthSpringAnchorRest;
            springAnchor.Anchor = anchor;
            springAnchor.Target = target;
            springAnchor.SpringConstant = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureAttackHealthSpringAnchorSpringConstant;
            springAnchor.Damping = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureAttackHealthSpringAnchorDamping;
            springAnchor.MinDistance = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureAttackHealthSpringAnchorMinDistance;
            springAnchor.MaxDistance = GlobalSingleton<GameDatabase>.Instance.uiData.CreatureAttackHealthSpringAnchorMaxDistance;
            // Moves the emblem out of the token hierarchy, keeping its world pose, so it can trail
            // behind the moving anchor.
            target.SetParent(GameController.Instance.CreatureSpringAnchorParent, true);
        }

        private void disableSpringAnchor(SpringAnchor springAnchor, EventHandler onAtRest)
        {
            // Nothing to settle when no spring exists.
            if (springAnchor != null)
            {
                // A spring already at rest settles at once; a moving one settles when it comes to
                // rest.
                if (springAnchor.AtRest)
                {
                    onAtRest(this, EventArgs.Empty);
                }
                else
                {
                    // Waits for the rest event instead of snapping mid-motion.
                    springAnchor.OnAtRest += onAtRest;
                }
            }
        }

        private void onAttackSpringAnchorRest(object sender, EventArgs args)
        {
            // Unsubscribes before settling, so the callback runs once per disable.
            if (attackSpringAnchor != null)
            {
                attackSpringAnchor.OnAtRest -= onAttackSpringAnchorRest;
                onSpringAnchorRest(ref attackSpringAnchor);
            }
        }

        private void onHealthSpringAnchorRest(object sender, EventArgs args)
        {
            if (healthSpringAnchor != null)
            {
                healthSpringAnchor.OnAtRest -= onHealthSpringAnchorRest;
                onSpringAnchorRest(ref healthSpringAnchor);
            }
        }

        private void onSpringAnchorRest(ref SpringAnchor springAnchor)
        {
            // Puts the emblem back under its anchor at zero offset and rotation, then removes the
            // spring and clears the field through the ref.
            springAnchor.Target.SetParent(springAnchor.Anchor, true);
            springAnchor.Target.localPosition = Vector3.zero;
            springAnchor.Target.localRotation = Quaternion.identity;
            // The ref clears the attack or health field itself, so the next enable creates a fresh
            // spring.
            safeDestroyComponent(ref springAnchor);
        }

        private void safeDestroyComponent<TMonoBehaviour>(ref TMonoBehaviour monoBehaviour) where TMonoBehaviour : MonoBehaviour
        {
            // Destroys the component and resets the caller's field through the ref.
            if (monoBehaviour != null)
            {
                Destroy(monoBehaviour);
                monoBehaviour = default(TMonoBehaviour);
            }
        }

        public bool DefenderCantAttack
        {
            get
            {
                // Non-defenders and creatures whose identity is hidden are never blocked by this
                // rule.
                if (!IsDefender || HasStealthAndIdentityHidden)
                {
                    return false;
                }
                var cAttackingPlayer = Controller;
                // With no controller, or one that cannot control this creature, the defender is
                // treated as unable to attack.
                if (cAttackingPlayer == null || !XDebug.Verify(CanBeControlledBy(Controller), ParamGuard.Guard)) return true;
                // Defenders may attack only when the controlling player carries the
                // DefendersCanAttack tag.
                return !cAttackingPlayer.Abilities.HasTag(cAttackingPlayer.CardData, "DefendersCanAttack");
            }
        }

        public void ChangedShadowQuality()
        {
            // Shadow quality affects EnableShadows, so indicators are refreshed to apply the new
            // setting.
            UpdateActionIndicators();
        }
    }
}

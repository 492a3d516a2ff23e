using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A game card shown on the board: drawn into a hand, dragged, cast or burned, sent to the graveyard; with
	/// what its owner and the other players can see of it.</summary>
	public class Card : BaseCard
	{
		/// <summary>
		/// The single card the local player is dragging. It is static so any code can reach it
		/// through GetDraggingCard. EndDrag and OnDestroy clear it only while it still points at
		/// that card, so a newer drag is never cleared by an older one.
		/// </summary>
		private static Card dragging;

		public HighlightSelector HighlightSelector;
		public LerpToggleBase LerpToggle;
		[Tooltip("Shown while the card threatens to be burned.")]
		public GameObject BurnThreat;
		[Tooltip("Shown on a card in hand that can be burned now.")]
		public GameObject BurnButton;
		[Tooltip("Seconds a card takes to move to its place in its container.")]
		public float AdjustSec = 0.25f;

		/// <summary>How far in front of the camera's plane a selected card is held.</summary>
		public const float SelectionCameraPlaneOffset = 2f;

		/// <summary>
		/// Bit masks by player index: bit i set means player i is shown the card. For example,
		/// player 2 is bit 1u &lt;&lt; 2 = 4. The owner sees the card whether or not its bit is set
		/// (see IsRevealed).
		/// </summary>
		private uint revealed;
		/// <summary>
		/// Same layout as revealed, but for the players who see through the card's stealth.
		/// </summary>
		private uint revealedStealth;
		private Placeholder placeholder;
		private Action<Card> dropAction;
		private int curHealth;
		private int maxHealth;
		private int curDurability;
		private int maxDurability;
		private bool ephemeral;
		private ISEntity revealSource;

		public BurnState BurnState { get; set; }
		public int Attack { get; set; }
		public int CurHealth { get { return curHealth; } }
		public int MaxHealth { get { return maxHealth; } }
		public int CurDurability { get { return curDurability; } }
		public int MaxDurability { get { return maxDurability; } }

		public bool Drawing { get; private set; }
		public bool Dragging { get; private set; }
		public bool Casting { get; private set; }
		public bool PendingCast { get; private set; }
		public bool Animating { get; private set; }
		public bool HasBrokenStealth { get; set; }
		public bool TriedToShowTooltipsButHadNone { get; private set; }
		public bool IsCardShown { get { return gameObject.activeInHierarchy && !IsFaceDisabled; } }
		public bool IsVisible { get { return gameObject.activeInHierarchy; } }
		public Action<Card> DropAction { get { return dropAction; } }

		/// <summary>
		/// Both the state and the logical container must agree. A card idle in hand but held by
		/// another container does not count, and neither does a card without an owner.
		/// </summary>
		public bool IsInHand { get { return State == CardState.IdleInHand && Owner != null && LogicalContainer == (ICardContainer)Owner.Hand; } }
		public bool IdleInGraveyard { get { return State == CardState.IdleInGraveyard; } }
		/// <summary>True while the card is shown in a card wheel.</summary>
		public bool CardWheel { get { return State == CardState.CardWheel; } }
		/// <summary>True when its hand may move the card to its place in the hand.</summary>
		public bool CanAdjust { get { return !Drawing && !Dragging && !Casting && !ZoomLocked && !Animating; } }
		/// <summary>
		/// The simulation card decides when there is one. Otherwise the local flag set by Init
		/// decides, which is true for a card not added to the game.
		/// </summary>
		public bool IsEphemeral { get { SCard scard = SCard; return scard != null ? scard.IsEphemeral : ephemeral; } }

		public uint RevealedFlags { get { return revealed; } }
		public uint RevealedStealthFlags { get { return revealedStealth; } }
		/// <summary>The players who know the card: shown to them, or seen through its stealth.</summary>
		public uint RevealedAndRevealedStealthFlags { get { return revealed | revealedStealth; } }

		public bool HasStealth { get { return HasEffectFlag(CardEffectFlag.Stealth); } }
		/// <summary>True when the card has stealth and the front player may not know which card it is.</summary>
		public bool HasStealthAndIdentityHidden
		{
			get
			{
				// Once stealth is broken, the identity is known to everyone.
				if (!HasStealth || HasBrokenStealth)
				{
					return false;
				}
				SelectionController front = SelectionController.FrontPlayer;
				// With no front player, or a front player without a Player, the identity stays
				// hidden. Otherwise it is hidden unless that player's bit is set. For example,
				// front index 1 with revealedStealth 0b01 gives bit 1 clear, so the identity is
				// hidden.
				return front == null || front.Player == null || (revealedStealth & (1u << front.Player.Index)) == 0;
			}
		}

		/// <summary>The data shown: the card's own, or none while its identity is hidden by stealth.</summary>
		public CardData CardDataOrStealthCardData { get { return HasStealthAndIdentityHidden ? CardData.Invalid : CardData; } }

		//── Creating ──────────────────────────────────────

		/// <summary>A new card object of this data, not yet in any container.</summary>
		public static Card Instantiate(CardData cardData)
		{
			var obj = new GameObject(cardData != null ? cardData.name : "Card");
			// The collider is added first so the GetComponent below finds it for Collider.
			obj.AddComponent<BoxCollider>();
			var card = obj.AddComponent<Card>();
			card.Collider = obj.GetComponent<BoxCollider>();
			card.HighlightSelector = obj.AddComponent<HighlightSelector>();
			// The same component serves as both LerpToggle and LerpToggleCard.
			card.LerpToggle = card.LerpToggleCard = obj.AddComponent<LerpToggle>();
			if (cardData != null)
			{
				card.SetData(cardData);
			}
			return card;
		}

		/// <summary>The card the local player drags now, or null.</summary>
		public static Card GetDraggingCard()
		{
			return dragging != null && dragging.Dragging ? dragging : null;
		}

		/// <summary>How far in front of the camera's plane a selected card is held.</summary>
		public static float GetSelectionCameraPlaneOffset()
		{
			return SelectionCameraPlaneOffset;
		}

		public void Init(IID iid, int ownerIndex)
		{
			// Reuses the card's current CardData.
			Init(iid, CardData, ownerIndex, CardFlags.None, false);
		}

		public void Init(IID iid, CardData cardData, BurnState burnState, int ownerIndex, CardFlags flags, uint revealed, uint revealedStealth,
			bool inLibrary, bool addToGame)
		{
			BurnState = burnState;
			this.revealed = revealed;
			this.revealedStealth = revealedStealth;
			// A card kept out of the game counts as ephemeral. The base Init gets IID.Invalid for
			// it, and its real id is set afterwards with SetIid.
			ephemeral = !addToGame;
			Init(addToGame ? iid : IID.Invalid, cardData, ownerIndex, flags, false);
			if (!addToGame)
			{
				SetIid(iid);
			}
			SetState(inLibrary ? CardState.IdleInLibrary : CardState.InPlay);
		}

		public override void SetData(CardData cardData)
		{
			base.SetData(cardData);
			if (cardData != null)
			{
				Attack = cardData.attack;
				// New data resets both current and max health to the data's value.
				curHealth = maxHealth = cardData.health;
			}
		}

		//── Values ────────────────────────────────────────

		public void SetHealth(int cur, int max = -1)
		{
			curHealth = cur;
			// A negative max (the default -1) keeps the old max but raises it to cur. For example,
			// max 5 with SetHealth(7) gives max 7, while SetHealth(3) leaves max at 5.
			maxHealth = max >= 0 ? max : XMath.Max(maxHealth, cur);
		}

		public void SetDurability(int cur, int max = -1)
		{
			curDurability = cur;
			// Same rule as SetHealth. For example, max 2 with SetDurability(4) gives max 4.
			maxDurability = max >= 0 ? max : XMath.Max(maxDurability, cur);
		}

		/// <summary>Sets who sees the card and who sees through its stealth; desired: whether the reveal is shown (null:
		/// as it was); sentity: the simulation's entity the card is shown for, whose card's effect flags count.</summary>
		public void SetReveal(uint revealed, uint revealedStealth, bool? desired, ISEntity sentity = null)
		{
			this.revealed = revealed;
			this.revealedStealth = revealedStealth;
			if (desired.HasValue)
			{
				RevealShown = desired.Value;
			}
			// Replaced even by null. HasEffectFlag then falls back to the card's own simulation
			// card.
			revealSource = sentity;
			UpdateHidden();
		}

		/// <summary>True when the card shows that it was revealed.</summary>
		public bool RevealShown { get; private set; }

		/// <summary>True when the player may see the card's face.</summary>
		public bool IsRevealed(Player player)
		{
			// A null player never sees the face. The owner always does.
			return player != null && (player.Index == OwnerIndex || (revealed & (1u << player.Index)) != 0);
		}

		/// <summary>Shows the face only to the players it is revealed to, as seen from the front player.</summary>
		public void UpdateHidden()
		{
			SelectionController front = SelectionController.FrontPlayer;
			// With no front player the face is never disabled.
			IsFaceDisabled = front != null && !IsRevealed(front.Player);
			UpdateFaceActive();
		}

		public bool HasEffectFlag(CardEffectFlagSet flag)
		{
			// The reveal source's card decides the effect flags when it has one.
			SCard scard = revealSource != null && revealSource.SCard != null ? revealSource.SCard : SCard;
			return scard != null && scard.HasEffectFlag(flag);
		}

		public int GetCachedValue(CardEffect.EffectCache cacheIndex)
		{
			return Abilities.GetCachedValue(CardData, cacheIndex);
		}

		public void AddAbilities(SCardAbility[] added)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext();
			foreach (SCardAbility ability in added)
			{
				AddAbility(ability, ref context);
			}
		}

		public void AddAbility(SCardAbility ability, ref AddOrRemoveAbilityContext context)
		{
			abilities.AddAbility(CardData, ability, ref context);
			UpdateText();
		}

		public void RefreshCardText(SCard scard = null)
		{
			UpdateText(scard);
		}

		//── Hand, drawing and dragging ────────────────────

		public void BeginDraw()
		{
			Drawing = true;
			// The state becomes IdleInHand at once. Drawing keeps CanAdjust false so the hand
			// doesn't move the card during the draw animation.
			SetState(CardState.IdleInHand);
		}

		/// <summary>Moves the card from the library into its place in the hand.</summary>
		public void Draw(AnimPath.Node node)
		{
			Drawing = true;
			// GoIdleAfterDraw runs when the animation ends.
			AnimPath.Animate(gameObject, new[] { node }, GoIdleAfterDraw);
		}

		public void GoIdleAfterDraw()
		{
			Drawing = false;
			SetState(CardState.IdleInHand);
			// The highlight is refreshed only now. CanBeCast needs IsInHand, and the state has
			// just become IdleInHand again.
			UpdateCastableHighlight();
		}

		public void BeginAnimating()
		{
			Animating = true;
		}

		public override void SetState(CardState state)
		{
			base.SetState(state);
			// Animating survives only a change into the CardWheel state. Any other state clears
			// it.
			if (state != CardState.CardWheel)
			{
				Animating = false;
			}
		}

		/// <summary>Moves the card to its place in its container.</summary>
		public void Adjust(Vector3 pos, Quaternion rot, Vector3 sca, bool instant, bool combatTarget)
		{
			if (instant)
			{
				// The running animation is cancelled first; otherwise it would keep overwriting
				// the transform set here.
				AnimPath.Cancel(gameObject);
				transform.position = pos;
				transform.rotation = rot;
				transform.localScale = sca;
			}
			else
			{
				AnimPath.Animate(gameObject, new[] { new AnimPath.Node(pos, rot, sca, AdjustSec) });
			}
		}

		public Placeholder CreatePlaceholder(ICardContainer container, int index)
		{
			// A card has at most one placeholder. A new one replaces the old.
			DestroyPlaceholder();
			var obj = new GameObject("Placeholder " + Name);
			placeholder = obj.AddComponent<Placeholder>();
			placeholder.card = this;
			// With no container, the placeholder sits at the root. Passing false keeps its local
			// transform values.
			obj.transform.SetParent(container != null ? container.PlaceholderParent : null, false);
			return placeholder;
		}

		public void DestroyPlaceholder()
		{
			if (placeholder != null)
			{
				Destroy(placeholder.gameObject);
				placeholder = null;
			}
		}

		public void BeginDrag()
		{
			Dragging = true;
			// A newer drag takes over the static reference from any earlier card.
			dragging = this;
		}

		public void EndDrag()
		{
			Dragging = false;
			if (dragging == this)
			{
				dragging = null;
			}
			// The action is cleared before it is invoked. It runs once, and it may set a new drop
			// action without that being wiped.
			Action<Card> action = dropAction;
			dropAction = null;
			action?.Invoke(this);
		}

		/// <summary>What happens when the dragged card is let go (burning it on the mana bar, ...); null: nothing.</summary>
		public void SetDropAction(Action<Card> action)
		{
			dropAction = action;
		}

		/// <summary>Puts the card back at its place in its owner's hand.</summary>
		public void SnapBackToHand()
		{
			Casting = false;
			PendingCast = false;
			Dragging = false;
			if (Owner != null && Owner.Hand != null)
			{
				SetState(CardState.IdleInHand);
				// Index Count puts the card at the end of the hand before the hand re-lays out its
				// cards.
				SetVisualContainer(Owner.Hand, Owner.Hand.Count);
				Owner.Hand.AdjustCardPositions();
			}
		}

		/// <summary>True when the screen position falls on the card (its collider's corners as seen by the main camera).</summary>
		public bool ScreenPositionIsInside(Vector3 screenPos)
		{
			Camera camera = Camera.main;
			if (camera == null || Collider == null)
			{
				return false;
			}
			Vector3 half = Collider.size * 0.5f;
			// The collider's two opposite corners are projected to the screen. Min and max are
			// used because the projected corners may come out in either order. Only x and y are
			// tested.
			Vector3 a = camera.WorldToScreenPoint(transform.TransformPoint(Collider.center - half));
			Vector3 b = camera.WorldToScreenPoint(transform.TransformPoint(Collider.center + half));
			return screenPos.x >= XMath.Min(a.x, b.x) && screenPos.x <= XMath.Max(a.x, b.x)
				&& screenPos.y >= XMath.Min(a.y, b.y) && screenPos.y <= XMath.Max(a.y, b.y);
		}

		public bool IsInCardWheel()
		{
			CardWheel wheel = Owner != null && Owner.Hand != null ? Owner.Hand.CardWheel : null;
			return wheel != null && wheel.IsInCardWheel(this);
		}

		//── Casting and burning ───────────────────────────

		public bool CanBeCast()
		{
			Player owner = Owner;
			// Casting needs the owner's turn and a payable cost. A card already casting can't be
			// cast again.
			return IsInHand && !Casting && owner != null && owner.IsCurrentTurn && owner.CanPayCastingCost(this);
		}

		public bool CanBeBurned()
		{
			Player owner = Owner;
			// Burning needs BurnState Available and the owner's CanBurn. The turn is not checked
			// here.
			return IsInHand && !Casting && BurnState == BurnState.Available && owner != null && owner.CanBurn;
		}

		/// <summary>Why the card can't be burned now.</summary>
		public string GetBurnError()
		{
			// The checks run in order: unburnable, then not the owner's turn. Anything else is
			// reported as already burned.
			if (BurnState == BurnState.Unburnable)
			{
				return Localization.Get("CardUnburnable");
			}
			if (Owner != null && !Owner.IsCurrentTurn)
			{
				return Localization.Get("NotYourTurn");
			}
			return Localization.Get("AlreadyBurned");
		}

		/// <summary>Shows or hides the threat of burning the card (while it is dragged over the mana bar).</summary>
		public void ThreatenBurn(bool threaten)
		{
			if (BurnThreat != null)
			{
				BurnThreat.SetActive(threaten);
			}
			if (HighlightSelector != null)
			{
				HighlightSelector.EnableFlags(HighlightStyleFlags.Burning, threaten);
			}
		}

		public void UpdateBurnButton()
		{
			if (BurnButton != null)
			{
				BurnButton.SetActive(CanBeBurned());
			}
		}

		public void UpdateCastableHighlight()
		{
			if (HighlightSelector != null)
			{
				HighlightSelector.EnableFlags(HighlightStyleFlags.Actionable, IsInHand && CanBeCast());
			}
		}

		public void BurnFromUi()
		{
			SCard scard = SCard;
			// If the check fails, nothing is performed.
			if (XDebug.Verify(scard != null && CanBeBurned()))
			{
				GamePerformer.Instance.Perform(Owner, GameAction.BuildBurn(scard), true, true);
			}
		}

		/// <summary>Casts the card where no choice is left: a creature or an enchantment in the first free lane, an
		/// artifact in the first free slot, a spell at its only possible target.</summary>
		public void CastFromUi()
		{
			SCard scard = SCard;
			Player owner = Owner;
			if (!XDebug.Verify(scard != null && owner != null && CanBeCast()))
			{
				return;
			}
			SGame sgame = GameController.Instance.SGame;
			GameAction? action = null;
			switch (CardType)
			{
				case CardType.Creature:
				case CardType.LaneEnchantment:
					// Lanes are tried in index order 0 to LanesPerSide - 1. The loop stops at the
					// first lane for which an action was built.
					for (int lane = 0; lane < sgame.LanesPerSide && action == null; lane++)
					{
						if (CardType == CardType.Creature && owner.Team.GetCreatureInLaneByIndex(lane) == null)
						{
							action = GameAction.BuildSummon(scard, owner.TeamIndex, lane);
						}
						else if (CardType == CardType.LaneEnchantment && owner.Team.GetEnchantmentInLaneByIndex(lane) == null)
						{
							action = GameAction.BuildEnchantLane(scard, owner.TeamIndex, lane);
						}
					}
					break;
				case CardType.Artifact:
					foreach (PlayerModifierSlot slot in owner.PlayerModifierSlots)
					{
						if (slot.PlayerModifier == null)
						{
							// The first empty slot wins. The break leaves only the foreach.
							action = GameAction.BuildCastArtifact(scard, sgame.GetEntity<SPlayerModifierSlot>(slot.Iid));
							break;
						}
					}
					break;
				default:
					List<ISEntity> targets = sgame.GetTargets(scard, Trigger.PlayCard).ToList();
					// Zero targets or several targets leave the action null, so the player gets
					// the NoValidTarget error instead.
					if (targets.Count == 1)
					{
						action = GameAction.BuildCastSpell(scard, targets[0].BuildActionTarget());
					}
					break;
			}
			if (action == null)
			{
				GameController.Instance.DisplayError(Localization.Get("NoValidTarget"));
				return;
			}
			// Set before Perform. PrepareToCastOrBurn or SnapBackToHand clears it.
			PendingCast = true;
			GamePerformer.Instance.Perform(owner, action.Value, true, true);
		}

		/// <summary>The card leaves the hand to be cast or burned.</summary>
		public void PrepareToCastOrBurn()
		{
			PendingCast = false;
			Casting = true;
			Dragging = false;
			// The card leaves the hand, so its hand placeholder and burn threat go.
			DestroyPlaceholder();
			ThreatenBurn(false);
			if (HighlightSelector != null)
			{
				HighlightSelector.EnableFlags(HighlightStyleFlags.Casting, true);
			}
		}

		private void endCast()
		{
			Casting = false;
			if (HighlightSelector != null)
			{
				HighlightSelector.EnableFlags(HighlightStyleFlags.Casting, false);
			}
		}

		/// <summary>The card is burned for mana: it is shuffled back into its library, or goes out of the game when ephemeral.</summary>
		public void Burn(bool isCardEphemeral)
		{
			BurnState = BurnState.Burned;
			endCast();
			if (isCardEphemeral)
			{
				RemoveFromGame();
			}
			else
			{
				// Needs an Owner with a Library. A zero-second shuffle animation is passed.
				Owner.Library.AnimateAddCardShuffled(this, 0f);
			}
		}

		/// <summary>The card becomes a creature in the lane.</summary>
		public void Summon(Lane lane, int line, bool isLocalUIAction = false)
		{
			endCast();
			SetContainer(null);
			SetState(CardState.InPlay);
			// the creature stands for the card now: the card shows again as its tooltip, or when it leaves play
			ShowCard(0f, false);
			if (lane != null)
			{
				Vector3 pos, sca;
				Quaternion rot;
				lane.GetCreaturePosition(out pos, out rot, out sca, line);
				SetPosition(pos);
			}
		}

		/// <summary>The card becomes an enchantment of the lane.</summary>
		public void Enchant(Lane lane, float animLength, bool isLocalUIAction = false)
		{
			endCast();
			SetContainer(null);
			SetState(CardState.InPlay);
			if (lane != null)
			{
				Vector3 pos, sca;
				Quaternion rot;
				lane.GetEnchantmentPosition(out pos, out rot, out sca);
				// A local UI action moves the card at once with length 0.
				AnimPath.Animate(gameObject, pos, rot, isLocalUIAction ? 0f : animLength);
			}
		}

		/// <summary>The card goes to a player modifier slot; returns how long that takes.</summary>
		public float CastArtifact(Player player, int slotIndex, bool isLocalUIAction)
		{
			endCast();
			SetContainer(null);
			SetState(CardState.InPlay);
			// For example, with ShowCastArtifactTime 0.5 and PlayCardAnimateTime 0.3, this gives
			// 0.5 + 0.6 = 1.1 s, or 0.6 s for a local UI action.
			float time = (isLocalUIAction ? 0f : GameDatabase.UiData.ShowCastArtifactTime) + GameDatabase.UiData.PlayCardAnimateTime * 2f;
			// An out-of-range slot skips the animation, but the time is still returned.
			if (player != null && slotIndex >= 0 && slotIndex < player.PlayerModifierSlots.Length)
			{
				Transform target = player.PlayerModifierSlots[slotIndex].transform;
				AnimPath.Animate(gameObject, target.position, target.rotation, time);
			}
			return time;
		}

		/// <summary>The spell is shown cast at its targets, then goes to the graveyard.</summary>
		public void CastSpell(Player player, ISEntity[] targets, bool isLocalUIAction)
		{
			endCast();
			SetContainer(null);
			SendToGraveyard();
		}

		/// <summary>Sends the card to its owner's graveyard; returns how long it takes to get there.</summary>
		public float SendToGraveyard()
		{
			endCast();
			Player owner = Owner;
			if (owner == null || owner.Graveyard == null)
			{
				// Without an owner or a graveyard, the card leaves the game instead and 0 is
				// returned.
				RemoveFromGame();
				return 0f;
			}
			// Made active so the card shows in the graveyard.
			SetActive(true);
			SetState(CardState.IdleInGraveyard);
			// it leaves the container that shows it (a creature lets go of its card's visual while it still holds it)
			SetVisualContainer(null);
			return owner.Graveyard.Add(this);
		}

		/// <summary>Takes the card out of the game: it leaves its containers and is destroyed.</summary>
		public void RemoveFromGame()
		{
			endCast();
			SetContainer(null);
			// Unselected for every player before destruction, so no selection is left on the card.
			SelectionController.AllPlayersUnselect(this);
			SetState(CardState.PendingDestruction);
			// Without a GameController, nothing schedules the destruction, and the card stays in
			// PendingDestruction.
			if (GameController.IsInstantiated)
			{
				GameController.Instance.ScheduleForDestruction(gameObject);
			}
		}

		/// <summary>The card is banished: taken out of the game for good.</summary>
		public void BanishFromGame()
		{
			RemoveFromGame();
		}

		//── Zooming and tooltips ──────────────────────────

		public void Zoom(bool hintZoom, bool allowTooltips)
		{
			Zoom();
			if (allowTooltips)
			{
				ShowTooltips(true, hintZoom);
			}
		}

		public void ShowTooltips(bool show, bool hint = false)
		{
			if (!show)
			{
				HideTooltipCollection();
				return;
			}
			// Records whether tooltips were asked for while the card had none.
			TriedToShowTooltipsButHadNone = !HasTooltipCollection;
			if (HasTooltipCollection)
			{
				ShowTooltipCollection(IsZoomed);
			}
		}

		protected override void OnDestroy()
		{
			if (dragging == this)
			{
				dragging = null;
			}
			DestroyPlaceholder();
			base.OnDestroy();
		}
	}
}

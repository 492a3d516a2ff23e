/*
 * Runs a player's graveyard on the game board: it keeps the ordered list of cards in the pile,
 * shows only the newest idle card on a stack whose height grows with the count, and drives the
 * count label and hover tooltip. Cards arrive through Add, which animates them onto the stack and
 * then finishes in finishAdd; UpdateStack then hides all but the top card and resets the zoom
 * state. Clicking the pile opens the shared CardWheel, and closing the wheel sends its cards back
 * through Add. The card list, zoom state and pointer flag are shared by these paths, and Validate
 * checks the pile against the game-state SGraveyard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using Moona;
using UnityEngine;
using UnityEngine.EventSystems;

namespace BrisaTec.Ccg
{
	public class Graveyard : Entity, IEntity, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler, ICardContainer, ISelectableObject, IZoomableObject
	{
		/// <summary>
		/// Moved up and down by UpdateStack so its height follows the number of idle cards.
		/// </summary>
		public Transform Stack;

		/// <summary>
		/// Pile mesh under the top card; shown only when more than one idle card is in the pile,
		/// and hidden while zoomed.
		/// </summary>
		public GameObject Model;

        /// <summary>
        /// World pose every card animates to, snaps to or is parented under.
        /// </summary>
        public Transform topCardTarget;

		public Transform CardTooltipTarget;

		public LerpToggle TargetableHighlight;

		public LerpToggle TargetedHighlight;

		public TypogenicText CountText;

		public LerpToggleBase CountLerp;

		private IID iid;

		private readonly List<Card> cards = new List<Card>();

		private Player owner;

		private State state;

		private bool pointerInside;

		/// <summary>
		/// Height added per card, set in Start from the collider depth divided by
		/// expectedMaxGraveyardCount.
		/// </summary>
		private float perCardOff;

		/// <summary>
		/// Local Y of Stack when Start runs, used as the height of an empty stack.
		/// </summary>
		private float stackBaseOffset;

		/// <summary>
		/// Sentinel time for Add meaning "use GraveyardAddTimeSec from the UI data".
		/// </summary>
		public const float DefaultAddTime = -1f;

		/// <summary>
		/// Cards parented to topCardTarget by AddTempCard; they are never in the card list and are
		/// destroyed by DestroyTempCards.
		/// </summary>
		private readonly List<Card> tempCards = new List<Card>();

		/// <summary>
		/// Divides the collider depth in Start, so the stack reaches full collider depth at this
		/// many cards; it must not be zero.
		/// </summary>
		public int expectedMaxGraveyardCount = 100;

		/// <summary>
		/// Peak lift of the midpoint in Add's arc, scaled down for short moves.
		/// </summary>
		public float moveHeight = 1f;

		public IID Iid
		{
			get
			{
				return this.iid;
			}
		}

		/// <summary>
		/// Debug label built from the owner's player index.
		/// </summary>
		public string Desc
		{
			get
			{
				return string.Format("Player[{0}].Boneyard", this.owner.Index);
			}
		}

		public int PlayerIdx
		{
			get
			{
				return this.owner.Index;
			}
		}

		/// <summary>
		/// These members answer the entity interfaces for a zone rather than a card: no card,
		/// invalid GUID, lane -1 and empty abilities.
		/// </summary>
		public bool HasCard
		{
			get
			{
				return false;
			}
		}

		public BaseCard Card
		{
			get
			{
				return null;
			}
		}

		public GUID CardGuid
		{
			get
			{
				return GUID.Invalid;
			}
		}

		public CardData CardData
		{
			get
			{
				return null;
			}
		}

		public int Lane
		{
			get
			{
				return -1;
			}
		}

		public ActionTarget.Type ActionTargetType
		{
			get
			{
				return ActionTarget.Type.Graveyard;
			}
		}

		public ActionTarget BuildActionTarget()
		{
			return ActionTarget.BuildGraveyard(this);
		}

		public SAbilities Abilities
		{
			get
			{
				return default(SAbilities);
			}
		}

		public MonoBehaviour ToMonoBehaviour()
		{
			return this;
		}

		public Transform Transform
		{
			get
			{
				return base.transform;
			}
		}

		public override IEntity IEntity
		{
			get
			{
				return this;
			}
		}

		/// <summary>
		/// Hit area used for modal selection; null when the TargetableObject or its
		/// modalSelectionCanvas is missing.
		/// </summary>
		public RectTransform PointerHitRect
		{
			get
			{
				TargetableObject component = base.GetComponent<TargetableObject>();
				if (XDebug.Verify(component != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 73) && XDebug.Verify(component.modalSelectionCanvas != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 74))
				{
					RectTransform component2 = component.modalSelectionCanvas.GetComponent<RectTransform>();
					XDebug.Verify(component2 != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 77);
					return component2;
				}
				return null;
			}
		}

		public int CardCount
		{
			get
			{
				return this.cards.Count;
			}
		}

		public Player Owner
		{
			get
			{
				return this.owner;
			}
		}

		/// <summary>
		/// Returns the live list, not a copy; index 0 is the oldest card and the last entry is the
		/// top of the pile.
		/// </summary>
		public List<Card> Cards
		{
            get
            {
                return this.cards;
            }
		}

		private bool Zoomed
		{
            get
            {
                return this.state == State.Zoomed;
            }
		}

		private bool Zooming
		{
            get
            {
                return this.state == State.Zooming;
            }
		}

		private bool Unzooming
		{
            get
            {
                return this.state == State.Unzooming;
            }
		}

		private bool Idle
		{
            get
            {
                return this.state == State.Idle;
            }
		}

		/// <summary>
		/// The wheel is global, so it is returned only while this graveyard is its Source;
		/// otherwise null, even if a wheel exists.
		/// </summary>
		public CardWheel CardWheel
		{
			get
			{
				if (GameController.Instance == null)
				{
					return null;
				}
				CardWheel cardWheel = GameController.Instance.CardWheel;
				if (cardWheel == null || cardWheel.Source != this)
				{
					return null;
				}
				return cardWheel;
			}
		}

		private bool IsCardWheelActive
		{
			get
			{
				CardWheel cardWheel = this.CardWheel;
				return cardWheel != null && this.CardWheel.IsActive;
			}
		}

		/// <summary>
		/// Stores owner and id, runs the base Entity setup, lays out the stack, registers the
		/// entity and routes target-state changes from the TargetableObject to setTargetState.
		/// </summary>
		public void Init(Player player, IID iid)
		{
			this.owner = player;
			this.iid = iid;
			this.Init();
			this.UpdateStack();
			GameController.AddEntity(this);

			TargetableObject targetableObject = base.GetComponent<TargetableObject>();
			if (XDebug.Verify(targetableObject != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 135))
			{
				targetableObject.SetTargetState = new Action<TargetableObject.TargetStateT>(this.setTargetState);
			}
		}

		/// <summary>
		/// Falls back to a 0.25 depth if no BoxCollider is found; with the default count of 100
		/// that gives a per-card offset of 0.0025.
		/// </summary>
		private void Start()
		{
			this.stackBaseOffset = this.Stack.transform.localPosition.y;
			float num = 0.25f;
			BoxCollider componentInChildren = base.GetComponentInChildren<BoxCollider>(true);
			if (XDebug.Verify(componentInChildren != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 147))
			{
				num = componentInChildren.size.z;
			}
			this.perCardOff = num / (float)this.expectedMaxGraveyardCount;
			if (this.CountLerp != null)
			{
				// Deactivates the count label's object only after its fade-out has finished, so
				// the fade is seen first.
				this.CountLerp.OnLerpComplete += delegate(object obj, LerpCompleteArgs args)
				{
					LerpToggleBase lerpToggleBase = obj as LerpToggleBase;
					if (lerpToggleBase != null && lerpToggleBase.IsLerpComplete && !lerpToggleBase.IsOn)
					{
						lerpToggleBase.SetGameObjectActive(false);
					}
				};
				this.CountLerp.IsOn = false;
			}
		}

		public bool Contains(Card card)
		{
			return this.Cards.IndexOf(card) >= 0;
		}

		/// <summary>
		/// Returns how long the caller should wait, which is the second animation leg, or 0 when
		/// the card is placed at once or is ZoomLocked.
		/// </summary>
		public float Add(Card card, float time = -1f)
		{
			// Ephemeral cards never become pile members; they only play the animation and are
			// banished in finishAdd.
			if (!this.Contains(card) && !card.IsEphemeral)
			{
				card.SetLogicalContainer(this);
			}
			// A ZoomLocked card still gets its logical container but skips reveal, visuals and
			// animation.
			if (card.ZoomLocked)
			{
				return 0f;
			}
			SelectionController.AllPlayersUnselect(card);
			// Cards in a graveyard are revealed to all players.
			uint allPlayersRevealedFlags = GameController.Instance.SGame.AllPlayersRevealedFlags;
			card.SetReveal(allPlayersRevealedFlags, allPlayersRevealedFlags, new bool?(false), null);
			if (!card.IsEphemeral)
			{
				card.SetVisualContainer(this, this.CardCount);
			}
			card.ShowTooltips(false, false);
			card.UpdateCastableHighlight();
			// Only exactly -1 picks the default time; 0 or any other non-positive value takes the
			// instant branch below.
			if (time == -1f)
			{
				time = GameDatabase.Instance.uiData.GraveyardAddTimeSec;
			}
            
			if (time > 0f)
			{
				card.BeginAnimating();
				// Path timing: with time 0.6 and a 3-unit distance, num4 = (0.6 - 0.6/3)/2 = 0.2,
				// so the first leg takes 0.2 s, the second 0.4 s, and 0.4 is returned. The 0.01
				// floor on distance keeps the divisions finite, and for distances at or below 1
				// the leg time drops to the 0.05 floor.
				int num = 2;
				float num2 = XMath.Max(0.01f, Vector3.Magnitude(card.transform.position - topCardTarget.transform.position));
				float num3 = time;
				float num4 = XMath.Max(0.05f, (num3 - num3 / num2) / (float)num);
				float num5 = 0.5f;
				Vector3 vector = Vector3.Lerp(card.transform.position, topCardTarget.transform.position, num5);
				Quaternion quaternion = Quaternion.Slerp(card.transform.rotation, topCardTarget.transform.rotation, num5);
				// Lift of the midpoint: moveHeight 1 and distance 3 raise it by 1 - 1/3 ≈ 0.67;
				// for a distance under 1 the term is negative and the midpoint is lowered.
				vector.y += this.moveHeight - this.moveHeight / num2;
				float num6 = num4 * 2f;
                AnimPath.Animate(card.gameObject, new AnimPath.Node[]
                {
                    new AnimPath.Node(vector, quaternion, num4 * 1f, AnimPath.FieldFlags.None),
                    new AnimPath.Node(this.topCardTarget.transform.position, this.topCardTarget.transform.rotation, num6, AnimPath.FieldFlags.None)
                }, delegate
                {
					// Runs when the path ends, so the card reaches its idle state only after it
					// lands.
					this.finishAdd(card);
				}, AnimPath.PathFlags.Default);

				Moona.MSound gameplayCardToGraveyard = GlobalSingleton<AudioData>.Instance.GameplayCardToGraveyard;
				if (gameplayCardToGraveyard == null)
				{
					// The sound is optional; the wait time is returned whether or not it plays.
					return num6;
				}
				((global::MObject)gameplayCardToGraveyard).Play(base.transform, (global::MInstanceParameters)null);
				return num6;
			}
			else
			{
				card.SetPosition(this.topCardTarget.transform.position);
				card.transform.rotation = this.topCardTarget.transform.rotation;
				this.finishAdd(card);
				return 0f;
			}
		}

		/// <summary>
		/// Last step of Add for both the animated and instant paths; it does nothing once the game
		/// is no longer active.
		/// </summary>
		private void finishAdd(Card card)
		{
			if (!GameController.IsActive)
			{
				return;
			}
			if (card.IsEphemeral)
			{
				card.BanishFromGame();
				return;
			}
			card.SetState(CardState.IdleInGraveyard);
			// Reports the card's new zone and flags to the card tracker under the graveyard
			// owner's index.
			GameController.TrackCard(card.Owner.Index, this.PlayerIdx, card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags, CardTracker.TrackedZone.Graveyard);
			bool flag = true;
			CardWheel cardWheel = this.CardWheel;
			// While this graveyard's wheel is open, the wheel takes the card and the stack layout
			// is left alone; otherwise the stack is rebuilt.
			if (cardWheel != null && this.CardWheel.IsActive && cardWheel.AddCard(card))
			{
				flag = false;
			}
			if (flag)
			{
				this.UpdateStack();
			}
		}

		/// <summary>
		/// Scans from the end so the newest card in IdleInGraveyard state wins; cards still
		/// animating or zooming are passed over, and null comes back when none is idle.
		/// </summary>
		private Card getTopCard()
		{
            for (int i = this.cards.Count - 1; i >= 0; i--)
            {
                Card card = this.cards[i];
				if (XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 272) && card.IdleInGraveyard)
				{
					XDebug.Verify(!card.ZoomLocked && !AnimPath.IsAnimating(card.gameObject), default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 276);
					return card;
				}
			}
			return null;
		}

		/// <summary>
		/// Rebuilds the visible pile: the newest idle card stays active on topCardTarget, and every
		/// older idle card is deactivated.
		/// </summary>
		private void UpdateStack()
		{
			int num = 0;
			Card card = null;
			for (int i = this.cards.Count - 1; i >= 0; i--)
			{
                Card card2 = this.cards[i];
				if (XDebug.Verify(card2 != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 293) && card2.IdleInGraveyard)
				{
					num++;
					if (card == null)
					{
						card = card2;
					}
					else
					{
						card2.gameObject.SetActive(false);
					}
				}
			}
            
			if (XDebug.Verify(this.Model != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 310))
			{
				this.Model.SetActive(num > 1);
			}

			// Example: 10 cards, all idle, with offset 0.0025 gives min(9, 10) × 0.0025 = 0.0225
			// above the base. An empty pile gives min(-1, 0) = -1, one offset below the base.
			float stackHeight = this.stackBaseOffset + (float)Mathf.Min(this.cards.Count - 1, num) * this.perCardOff;
			this.Stack.localPosition = new Vector3(this.Stack.localPosition.x, stackHeight, this.Stack.localPosition.z);
			if (card != null)
			{
				card.gameObject.SetActive(true);
				card.RefreshCardText(null);
				card.SetPosition(this.topCardTarget.transform.position);
				card.transform.rotation = this.topCardTarget.transform.rotation;
			}
			this.setTooltipCard(card);
            
            // The state returns to Idle only when every card in the list is idle, so a pile with
            // cards still moving keeps its zoom state.
            if (num == this.CardCount)
			{
				this.state = State.Idle;
			}
			if (XDebug.Verify(this.CountText != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 330))
			{
				this.CountText.Text = this.CardCount.ToString();
			}
			// Refreshes the tooltip for the new top card if the pointer is still over the pile.
			if (this.pointerInside)
			{
				this.ShowCardTooltip(true, true);
			}
		}

		public Transform PlaceholderParent
		{
			get
			{
				return base.transform;
			}
		}

		Transform ICardContainer.transform
		{
			get
			{
				return base.transform;
			}
		}

		/// <summary>
		/// Appends at the end, making the card the new top; a card already in the list is not added
		/// twice, and non-Card objects are rejected.
		/// </summary>
		public void AddLogical(BaseCard baseCard)
		{
			Card card = baseCard as Card;
			if (!XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 347))
			{
				return;
			}
			if (!this.cards.Contains(card))
			{
				this.cards.Add(card);
			}
		}

		/// <summary>
		/// Reparents while keeping the world pose, so an animation in progress is not thrown off,
		/// and resets the card's scale and layer.
		/// </summary>
		public void AddVisual(BaseCard baseCard, int index)
		{
			Card card = baseCard as Card;
			if (!XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 361))
			{
				return;
			}
			card.transform.SetParent(base.transform, true);
			card.transform.localScale = Vector3.one;
			card.SetLayer(Layers.Default);
		}

		/// <summary>
		/// Removes only when this graveyard is the card's logical container, and re-lays the stack
		/// only if the card was really in the list; a card shown in the wheel is also taken out of
		/// it.
		/// </summary>
		public void RemoveLogical(BaseCard baseCard)
		{
			Card card = baseCard as Card;
			if (!XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 374))
			{
				return;
			}
			if (XDebug.Verify(card.LogicalContainer == this, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 378) && this.cards.Remove(card))
			{
				this.UpdateStack();
			}

			if (card.IsInCardWheel())
			{
				CardWheel cardWheel = this.CardWheel;
				if (XDebug.Verify(cardWheel != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 385))
				{
					cardWheel.RemoveCard(card);
				}
			}
		}

		/// <summary>
		/// Detaches the card from this transform only when this graveyard is its visual container.
		/// </summary>
		public void RemoveVisual(BaseCard card)
		{
			if (XDebug.Verify(card.VisualContainer == this, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 395))
			{
				card.transform.SetParent(null);
			}
		}

		/// <summary>
		/// Reports membership and clears the card's zoom-aware container, but leaves the card in
		/// the list.
		/// </summary>
		public bool TryRemove(Card card)
		{
			bool result = this.cards.IndexOf(card) >= 0;
			card.SetContainerZoomAware(null, 0);
			return result;
		}

		/// <summary>
		/// Puts the card back on top of the pile in place; a ZoomLocked card keeps its pose and is
		/// only set up again.
		/// </summary>
		public void Bounce(Card card)
		{
			this.TryRemove(card);
			if (!card.ZoomLocked)
			{
				card.SetPosition(this.topCardTarget.transform.position);
				card.transform.localRotation = this.topCardTarget.transform.rotation;
				card.ShowCard(1f, false);
			}
			card.Setup(null);
		}

		public void Select(BaseCard card, SelectionController selector)
		{
		}

		public void Unselect(BaseCard card, SelectionController selector)
		{
		}

		public bool SelectNext(int dir)
		{
			return false;
		}

		/// <summary>
		/// Both index methods return the list position, so logical and visual order match; -1 means
		/// the card is absent or not a Card.
		/// </summary>
		public int LogicalIndex(BaseCard baseCard)
		{
			Card card = baseCard as Card;
			if (!XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 429))
			{
				return -1;
			}
			return this.cards.IndexOf(card);
		}

		public int VisualIndex(BaseCard baseCard)
		{
			Card card = baseCard as Card;
			if (!XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 438))
			{
				return -1;
			}
			return this.cards.IndexOf(card);
		}

		/// <summary>
		/// The pile supplies no per-card layout, so every card gets the origin, no rotation and
		/// unit scale.
		/// </summary>
		public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
		{
			pos = Vector3.zero;
			rot = Quaternion.identity;
			sca = Vector3.one;
		}

		public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
		{
			XDebug.Verify(placeholder.card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 458);
			this.GetCardPosition(placeholder.card, out pos, out rot, out sca);
		}

		public bool IsZoomed
		{
			get
			{
				return this.Zoomed;
			}
		}

		/// <summary>
		/// Zooming needs an idle pile with at least one card.
		/// </summary>
		public bool CanBeZoomed()
		{
			return this.state == State.Idle && this.CardCount > 0;
		}

		public bool CanBeUnzoomed()
		{
			return this.state == State.Zooming || this.state == State.Zoomed;
		}

		/// <summary>
		/// Outside targeting the pile is always selectable; during targeting only when its owner is
		/// a valid target.
		/// </summary>
		public bool IsSelectable(SelectionController controller)
		{
			return !TargetingController.Instance.IsTargeting || TargetingController.Instance.IsValidTarget(this.Owner);
		}

		public void OnSelected(SelectionController controller)
		{
		}

		public void OnUnselected(SelectionController controller)
		{
		}

		/// <summary>
		/// Opens the shared wheel only if the pile is idle, has cards, and the wheel exists and is
		/// not already open.
		/// </summary>
		public void Zoom()
		{
			this.ShowCardTooltip(false, true);
			CardWheel cardWheel = GameController.Instance.CardWheel;
			if (this.Idle && this.cards.Count > 0 && cardWheel != null && !cardWheel.IsActive)
			{
				this.state = State.Zooming;
				if (XDebug.Verify(this.Model != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 489))
				{
					this.Model.SetActive(false);
				}
                // Hidden cards below the top are switched back on so the wheel can show all of
                // them.
                foreach (Card card in this.cards)
				{
					card.SetActive(true);
					card.ShowTooltips(false, false);
				}
				cardWheel.ClearValues();
				cardWheel.TitleTextLocalized = Localization.Get("Graveyard");
				cardWheel.TargetingMode = TargetingMode.None;
				// The Zooming-to-Zoomed step and the return of cards on close depend on these two
				// handlers.
				cardWheel.OnAnimatedIn += this.OnZoomed;
				cardWheel.OnClose += this.UnzoomCardWheel;
				cardWheel.SetLeftRightLabels(Localization.Get("GraveyardTop"), null);
				// The list is reversed so the newest card, the top of the pile, comes first in the
				// wheel.
				cardWheel.Show(CardWheelType.GraveyardZoom, this, this.cards.Reverse<Card>(), null, true);
			}
		}

		/// <summary>
		/// Called when the wheel's opening animation ends; it moves the state from Zooming to
		/// Zoomed.
		/// </summary>
		public void OnZoomed(object cardWheel, EventArgs args)
		{
			if (XDebug.Verify(this.Zoomed || this.Zooming, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 515))
			{
				this.state = State.Zoomed;
			}
		}

		/// <summary>
		/// On close, an empty wheel just returns the pile to Idle; otherwise each card still shown
		/// in the wheel is unselected and animated back with the wheel's animate-in time, and
		/// UpdateStack sets Idle once all have landed.
		/// </summary>
		private void UnzoomCardWheel(object cardWheelObj, CardWheel.SelectionEventArgs args)
		{
			CardWheel cardWheel = this.CardWheel;
			if (XDebug.Verify(cardWheel != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 526))
			{
				if (cardWheel.CardCount <= 0)
				{
					this.state = State.Idle;
					return;
				}
				foreach (Card card in cardWheel.Cards)
				{
					if (card.VisualContainer == cardWheel && card.gameObject.activeSelf)
					{
						cardWheel.ControllingPlayer.SelectionController.Unselect(card);
						this.Add(card, cardWheel.AnimateInTime);
					}
				}
				this.ShowCardTooltip(false, true);
			}
		}

		/// <summary>
		/// Marks the pile as Unzooming and asks an open wheel to cancel; a call when not zoomed or
		/// zooming changes nothing.
		/// </summary>
		public void Unzoom()
		{
			if (XDebug.Verify(this.Zoomed || this.Zooming, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 550))
			{
				this.state = State.Unzooming;
				if (this.IsCardWheelActive)
				{
					this.CardWheel.Cancel();
				}
			}
		}

		/// <summary>
		/// A card shown in this graveyard's open wheel is handed to the wheel; any other card
		/// unzooms back to the idle graveyard state and then rebuilds the stack.
		/// </summary>
		public void Unzoom(BaseCard baseCard)
		{
			Card card = baseCard as Card;
			if (XDebug.Verify(card != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 565))
			{
				if (this.IsCardWheelActive && card.IsInCardWheel())
				{
					this.CardWheel.Unzoom(card);
					return;
				}
				card.Unzoom(CardState.IdleInGraveyard, Layers.Default, false, new Action(this.UpdateStack));
			}
		}

		/// <summary>
		/// Selection is tried on every enter, but the hover flag and tooltip are skipped while
		/// targeting.
		/// </summary>
		public void OnPointerEnter(PointerEventData eventData)
		{
			if (GameController.Instance != null)
			{
				SelectionController.FrontPlayer.TrySelect(this);
			}
			if (!TargetingController.Instance.IsTargeting)
			{
				this.pointerInside = true;
                ShowCardTooltip(true, true);
			}
		}

		public void OnPointerExit(PointerEventData eventData)
		{
			if (!GameController.IsGameValid)
			{
				return;
			}
			// The pile stays selected while zoomed, even after the pointer leaves.
			if (!this.Zoomed)
			{
				SelectionController.FrontPlayer.Unselect(this);
			}
			this.pointerInside = false;
            ShowCardTooltip(false, true);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if (!GameController.IsInstantiated)
			{
				return;
			}
			// Targeting is read before TrySelect, so the zoom decision uses the state at the
			// moment of the click.
			bool isTargeting = TargetingController.Instance.IsTargeting;
			SelectionController.FrontPlayer.TrySelect(this);
			if (!isTargeting)
			{
				this.Zoom();
			}
		}

		/// <summary>
		/// A null card hides the tooltip; otherwise the tooltip controller gets the new top card.
		/// </summary>
		private void setTooltipCard(Card card)
		{
			if (card == null)
			{
				this.ShowCardTooltip(false, true);
				return;
			}
			CardTooltipController.UpdateCard(this, this.CardTooltipTarget, card);
		}

		public virtual void OnDestroy()
		{
			CardTooltipController.Hide(this, true);
		}

		/// <summary>
		/// The delayed show checks its condition again when it fires, so moving away, zooming or
		/// emptying the pile before the delay ends stops the tooltip. The count label follows the
		/// same show flag.
		/// </summary>
		private void ShowCardTooltip(bool show, bool lerp = true)
		{
			Card top = null;
			if (show && this.CardCount > 0)
			{
				top = this.getTopCard();
			}
			if (top != null)
			{
				CardTooltipController.ShowDelayed(this, this.CardTooltipTarget, top, true, () => this.pointerInside && !this.Zoomed && this.CardCount > 0, true, true);
			}
			else
			{
				CardTooltipController.Hide(this, lerp);
			}
			if ((UnityEngine.Object)this.CountLerp != (UnityEngine.Object)null)
			{
				if (show && this.CardCount > 0)
				{
					this.CountLerp.SetGameObjectActive(true);
					this.CountLerp.IsOn = true;
				}
				else
				{
					this.CountLerp.IsOn = false;
				}
			}
		}

		/// <summary>
		/// Refreshes the text on every card and on any tooltip shown for them.
		/// </summary>
		public void RefreshCardText()
		{
			foreach (Card card in this.cards)
			{
				card.RefreshCardText(null);
				CardTooltipController.RefreshCardText(this, card.Iid, card.CardData);
			}
		}

		/// <summary>
		/// Sets the two highlight toggles for the target state, then moves the top card to the
		/// AboveOverlay layer when it is targetable or targeted while TargetingDarken is active,
		/// and back to Default otherwise.
		/// </summary>
		private void setTargetState(TargetableObject.TargetStateT targetState)
		{
			if (!XDebug.Verify(this.TargetableHighlight != null && this.TargetedHighlight != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 679))
			{
				return;
			}
			switch (targetState)
			{
			case TargetableObject.TargetStateT.None:
				this.TargetableHighlight.IsOn = false;
				this.TargetedHighlight.IsOn = false;
				break;
			case TargetableObject.TargetStateT.Targetable:
				this.TargetableHighlight.IsOn = true;
				this.TargetedHighlight.IsOn = false;
				break;
			case TargetableObject.TargetStateT.Targeted:
				this.TargetableHighlight.IsOn = true;
				this.TargetedHighlight.IsOn = true;
				break;
			default:
				XDebug.LogWarning("Unhandled target state", default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 698);
				break;
			}
			Card topCard = this.getTopCard();
			if (topCard != null)
			{

                int layer = ((targetState == TargetableObject.TargetStateT.Targetable || targetState == TargetableObject.TargetStateT.Targeted) && ModalStates.Instance.IsActive(ModalState.TargetingDarken)) ? Layers.AboveOverlay : Layers.Default;
				// The layer is set again only when it differs, which avoids walking the hierarchy
				// on every call.
				if (topCard.gameObject.layer != layer)
				{
					CcgUtil.SetLayerRecursively(topCard.gameObject, layer);
				}
			}
		}

		/// <summary>
		/// Temporary cards sit exactly on topCardTarget as its children and do not affect the
		/// count, stack or tooltip.
		/// </summary>
		public void AddTempCard(Card card)
		{
			this.tempCards.Add(card);
			if (XDebug.Verify(this.topCardTarget != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 718))
			{
				card.transform.SetParent(this.topCardTarget);
				card.transform.localPosition = Vector3.zero;
				card.transform.localRotation = Quaternion.identity;
				card.transform.localScale = Vector3.one;
				card.gameObject.SetActive(true);
			}
		}

		/// <summary>
		/// The null check skips cards whose objects were already destroyed elsewhere.
		/// </summary>
		public void DestroyTempCards()
		{
			foreach (Card card in this.tempCards)
			{
				if (card != null)
				{
					UnityEngine.Object.Destroy(card.gameObject);
				}
			}
			this.tempCards.Clear();
		}

		/// <summary>
		/// Only a count mismatch returns false; later duplicate or missing-card mismatches are
		/// reported through Verify while the method still returns true. A duplicate IID makes the
		/// following Dictionary.Add throw ArgumentException.
		/// </summary>
		public bool Validate(SGraveyard sgraveyard)
		{
			if (!XDebug.Verify<string, int, int>(sgraveyard.Count == this.CardCount, "Player {0} Graveyard count mismatch (Presentation:{1}  SGame:{2})", this.owner.Desc, this.CardCount, sgraveyard.Count, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 744))
			{
				return false;
			}
			Dictionary<IID, SCard> dictionary = new Dictionary<IID, SCard>();
			foreach (SCard scard in sgraveyard.Cards)
			{
				XDebug.Verify<string, IID>(!dictionary.ContainsKey(scard.Iid), "Duplicate card in graveyard:{0} IID:{1}", this.owner.Desc, scard.Iid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 752);
				dictionary.Add(scard.Iid, scard);
			}
			Dictionary<IID, Card> dictionary2 = new Dictionary<IID, Card>();
			foreach (Card card in this.Cards)
			{
				XDebug.Verify<string, IID>(!dictionary2.ContainsKey(card.Iid), "Duplicate card in graveyard:{0} IID:{1}", this.owner.Desc, card.Iid, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 758);
				// Each presentation card is validated against its game-state card, and the loop
				// below checks the same pairing in the other direction.
				if (XDebug.Verify<string, string>(dictionary.ContainsKey(card.Iid), "Graveyard mismatch:{0} missing Card:{1}", this.owner.Desc, card.Desc, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 759))
				{
					card.Validate(dictionary[card.Iid]);
				}
				dictionary2.Add(card.Iid, card);
			}
			foreach (SCard scard2 in sgraveyard.Cards)
			{
				if (XDebug.Verify<string, string>(dictionary2.ContainsKey(scard2.Iid), "Graveyard mismatch:{0} missing SCard:{1}", this.owner.Desc, scard2.Desc, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\Graveyard.cs", 767))
				{
					dictionary2[scard2.Iid].Validate(scard2);
				}
			}
			return true;
		}

		/// <summary>
		/// Zoom cycle: Idle to Zooming in Zoom, Zooming to Zoomed when the wheel finishes animating
		/// in, Unzooming in Unzoom, and back to Idle through UpdateStack or an empty wheel closing.
		/// </summary>
		private enum State
		{
			Idle,
			Zooming,
			Zoomed,
			Unzooming
		}
	}
}

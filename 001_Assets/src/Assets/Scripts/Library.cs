using UnityEngine;
using UnityEngine.EventSystems;
using System;
using Moona;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Presents one player's library as a 3D stack whose height follows Count, a count text, and
    /// the cards revealed by the last look. Validate checks Count against the game state, and
    /// knownCards never changes Count.
    /// </summary>
    public class Library : Entity, IEntity, IPointerEnterHandler, IPointerExitHandler, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, ICardContainer, ISelectableObject, IZoomableObject
    {

        /// <summary>
        /// Tracks the card-wheel zoom. Zooming and applying a new known list both require Idle.
        /// </summary>
        private enum State
        {
            Idle,
            Zooming,
            Zoomed,
            Unzooming
        }

        //── Properties ──────────────────────────────────── 

        // The default offset from card to card.
        public float perCardOffs;

        // A pointer to the text (3D Mesh) that renders the NumCardsInLibrary.
        public TypogenicText countText;

        public LerpToggle CountTextLerpToggle;

        // The stack... the root object from which the 3D model is pivoted
        public Transform Stack;

        // This is actually an empty Unity object whose Z-position determines the height of the
        // top card in the library.  It used to correspond to an actual card object.
        public Transform TopCardTarget;

        // This is actually an empty Unity object whose Z-position determines where cards drawn
        // into the hand should appear (above the library). It used to correspond to an actual
        // card object.
        public Transform DrawTopCardTarget;

        // This is actually an empty Unity object whose Z-position determines where cards inserted
        // into the bottom of the library should appear.
        public Transform InsertBottomCardTarget;

        // This is actually an empty Unity object that corresponds to the card tooltip box's
        // close-to-library anchor.
        public Transform CardTooltipTarget;

        // Relative offset from BottomTargetPoint
        public Vector3 BottomTargetSideOffset;

        // The 3D model for displaying the library.
        public GameObject Model;

        // Targetable highlight
        public LerpToggle TargetableHighlight;

        // Targeted highlight
        public LerpToggle TargetedHighlight;

        // UI functionality variables
        //

        // How far from its original position the deck is before being completely depleted.
        const float zDelta = -0.66f;

        // The 100% full card count
        const int fullCardCount = 100;

        private IID iid;

        /// <summary>
        /// Index 0 is the top of the library. Entries keep the order given to SetKnownList and are
        /// inactive copies without an iid.
        /// </summary>
        readonly List<Card> knownCards = new List<Card>();
        public List<Card> KnownCards { get { return knownCards; } }

        private State state = State.Idle;
        private float zBase;
        private bool pointerInside = false;
        float pointerDownTime;
        Coroutine requestLibraryCountTextDelayedCoroutine;
        bool showCountLow = false;
        List<SLibCard> pendingKnownList;

        public Player Player { get; private set; }

        public Player Owner
        {
            get { return this.Player; }
        }

        // Uniquely identifies this card container.
        public IID Iid
        {
            get
            {
                return this.iid;
            }
        }

        // A descriptive string useful for debugging.
        public string Desc
        {
            get
            {
                return string.Format("Player[{0}].Deck", this.Player.Index);
            }
        }


        public int PlayerIdx
        {
            get
            {
                return this.Player.Index;
            }
        }

        // Returns true if this card container actually collects cards as they arrive.
        public bool HasCard
        {
            get
            {
                // A library does not hold a single card, so Card, CardGuid and CardData report
                // none.
                return false;
            }

        }


        // Returns the card being held.
        public BaseCard Card
        {
            get
            {
                return null;
            }

        }


        // Returns the GUID of the card being held.
        public GUID CardGuid
        {
            get
            {
                return GUID.Invalid;
            }

        }


        // Returns the card data of the card this hand controls.
        public CardData CardData
        {
            get
            {
                return null;
            }

        }


        // Return a lane index for holding containers that are on a battlefield.
        public int Lane
        {
            get
            {
                // -1 means the library is not on a battlefield lane.
                return -1;
            }

        }

        public ActionTarget.Type ActionTargetType
        {
            get
            {
                return ActionTarget.Type.Library;
            }
        }

        public ActionTarget BuildActionTarget()
        {
            return ActionTarget.BuildLibrary(this);
        }

        public SAbilities Abilities
        {
            get
            {
                return new SAbilities();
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
                return transform;
            }
        }

        Transform ICardContainer.transform
        {
            get
            {
                return transform;
            }
        }

        public override IEntity IEntity
        {
            get
            {
                return this;
            }
        }

        public RectTransform PointerHitRect
        {
            get
            {
                var targetable = GetComponent<TargetableObject>();
                if (XDebug.Verify(targetable != null)
                    && XDebug.Verify(targetable.modalSelectionCanvas != null))
                {
                    var rt = targetable.modalSelectionCanvas.GetComponent<RectTransform>();
                    // Null is returned when either component is missing.
                    XDebug.Verify(rt != null);
                    return rt;
                }
                return null;
            }
        }

        //── Private Properties ────────────────────────── 
        //
        bool Zoomed
        {
            get
            {
                return state == State.Zoomed;
            }
        }

        bool Zooming
        {
            get
            {
                return state == State.Zooming;
            }
        }

        bool Unzooming
        {
            get
            {
                return state == State.Unzooming;
            }
        }

        bool Idle
        {
            get
            {
                return state == State.Idle;
            }
        }

        //── Public Methods ────────────────────────────── 

        // Add a card to the logical structure of this card container. This card may not
        // have any visual representation yet.

        public void AddLogical(BaseCard baseCard)
        {
            bool ok = XDebug.Verify(baseCard as Card != null);
        }

        // Remove a card from the logical structure of this card container. This card may
        // or may not still have some visual representation.
        public void RemoveLogical(BaseCard baseCard)
        {
            Card card = baseCard as Card;
            if (!XDebug.Verify(card != null))
            {
                return;
            }

            if (card.IsInCardWheel())
            {
                CardWheel cardWheel = this.CardWheel;
                if (XDebug.Verify(cardWheel != null))
                {
                    cardWheel.RemoveCard(card);
                }
            }
        }

        // Add a visual representation of a card to this card container. The card may or may
        // not already have a logical representation.
        public void AddVisual(BaseCard baseCard, int index)
        {
            Card card = baseCard as Card;
            if (!XDebug.Verify(card != null))
            {
                return;
            }

            // worldPositionStays is true, so the card keeps its world position when reparented,
            // and only the scale is reset.
            card.transform.SetParent(transform, true);
            card.transform.localScale = Vector3.one;
            card.SetLayer(Layers.Default);
        }

        // Remove any visual representations of a card associated with this card container.
        public void RemoveVisual(BaseCard card)
        {
            if (XDebug.Verify(card.VisualContainer == this))
            {
                card.transform.SetParent(null);
            }
        }

        // Return the logical index of a card in the card container.
        public int LogicalIndex(BaseCard baseCard)
        {
            Card card = baseCard as Card;
            if (!XDebug.Verify(card != null))
            {
                return -1;
            }

            // Only known cards have an index, and index 0 is the top card. Every other card gives
            // -1.
            return knownCards.IndexOf(card);
        }

        // Return the visual index of a card in the card container.
        public int VisualIndex(BaseCard baseCard)
        {
            Card card = baseCard as Card;
            if (!XDebug.Verify(card != null))
            {
                return -1;
            }

            return knownCards.IndexOf(card);
        }

        // Selects a card for the game
        public void Select(BaseCard card, SelectionController selector)
        {

        }

        // Unselects a card for the gameobject
        public void Unselect(BaseCard card, SelectionController selector)
        {

        }

        // Selects next adjacent card
        public bool SelectNext(int dir)
        {
            XDebug.Verify(false);
            return false;
        }

        // Returns a reasonable "parent" for a placeholder shadow
        public Transform PlaceholderParent
        {
            get
            {
                return transform;
            }
        }

        // Computes the position, rotation, and scale of a card placed in this card container.
        public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            XDebug.Verify(false);
            // C# requires out parameters to be assigned on every path, so values are set even
            // here.
            pos = DrawTarget;
            rot = transform.rotation;
            sca = Vector3.one;
        }


        // Computes the position, rotation, and scale of a shadow placed in this card container.
        public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            XDebug.Verify(false);
            GetCardPosition(placeholder.card, out pos, out rot, out sca);
        }

        public CardWheel CardWheel
        {
            get
            {
                if (GameController.Instance == null)
                {
                    return null;
                }

                CardWheel cardWheel = GameController.Instance.CardWheel;
                // A wheel opened from another container does not belong to this library, so it is
                // reported as null.
                if (cardWheel == null || cardWheel.Source as Library != this)
                {
                    return null;
                }
                return cardWheel;
            }
        }

        bool IsCardWheelActive
        {
            get
            {
                return CardWheel != null && CardWheel.IsActive;
            }
        }

        public int Count { get; private set; }

        public int KnownCount { get { return knownCards.Count; } }

        // Get a Vector3 which represents the position of the top of the library
        public Vector3 DrawTarget
        {
            get
            {
                return DrawTopCardTarget.position;
            }
        }

        public Vector3 BottomTarget
        {
            get
            {
                return InsertBottomCardTarget.position;
            }
        }

        public Vector3 BottomTargetSide
        {
            get
            {
                return BottomTarget + BottomTargetSideOffset;
            }
        }
        // Initialize 
        public void Init(Player player, IID iid, int cardsInLibrary)
        {
            this.iid = iid;
            this.Player = player;

            Init(); // MonoBehavour Init

            // zBase is read once here and UpdateStack offsets from it, so Stack's local z is taken
            // as the full-library height.
            if (XDebug.Verify(Stack != null))
            {
                // get the base Z position of the Stack.
                zBase = Stack.transform.localPosition.z;
            }

            // Overrides any value set in the inspector. With zDelta at -0.66 each missing card
            // moves the stack by -0.0066, so a library short by all 100 cards sits exactly zDelta
            // below zBase.
            perCardOffs = zDelta / 100f;

            //──────────────────────────────────────────── 

            // Set the count
            SetCount(cardsInLibrary);

            GameController.AddEntity(this);

            // This runs one frame later, so Player and Model must still be valid then.
            MonoBehaviourUtil.DoNextFrame(this, () =>
                CardUtil.SetupCardback(Player.SetupData.cardback, Model.GetComponent<Renderer>(), 1)
            );

            var targetable = GetComponent<TargetableObject>();
            if (XDebug.Verify(targetable != null))
            {
                targetable.SetTargetState = setTargetState;
            }
        }

        // Set the Deck count
        public void SetCount(int count)
        {
            Count = count;

            UpdateStack();
        }

        // Update the 'stack' and 'count'
        public void UpdateStack()
        {
            // This also covers Init: when the game is not ready, SetCount stores Count but leaves
            // the stack, model and text as they are.
            if (Player == null || !SceneSingleton<GameController>.IsInstantiated || SceneSingleton<GameController>.Instance.SGame == null)
            {
                // At the end of game, it might have been destroyed.
                return;
            }

            // Normalize between 0 - 100
            int offsetCount = fullCardCount - XMath.Clamp(Count, 0, fullCardCount);

            // Update the 3D model
            if (XDebug.Verify(Model != null))
            {
                // An empty library hides the model, while the stack position and text are still
                // updated.
                MonoBehaviourUtil.SetGameObjectActive(Model, Count > 0);
            }

            // offsetCount is how many cards short of fullCardCount the library is, with Count
            // clamped to 0..100 first. Count 40 gives offsetCount 60 and z = zBase - 0.396. Count
            // 0 gives zBase - 0.66. Any Count of 100 or more leaves the stack at zBase.
            Stack.localPosition = new Vector3(0.0f, 0.0f, zBase + perCardOffs * offsetCount);
            countText.Text = Count.ToString();

            // The two thresholds form a band. At or below Low the warning turns on, above High it
            // turns off, and in between the previous state is kept.
            if (Count <= GameDatabase.Instance.uiData.LibraryWarningThresholdLow)
            {
                updateShowCountLow(true);
                if (Count == 0 && CardDatabase.Instance.DepletionCardData != null)
                {
                    // At zero cards the tooltip shows a depletion card built from the game state
                    // instead of a library card.
                    CardTooltipController.UpdateCard(this, CardTooltipTarget, createDepletionCard());
                }
            }
            else if (Count > GameDatabase.Instance.uiData.LibraryWarningThresholdHigh)
            {
                updateShowCountLow(false);
            }
        }

        // Create depletion card SCard for tooltip.
        SCard createDepletionCard()
        {
            SPlayer player = SceneSingleton<GameController>.Instance.SGame.GetPlayer(Player.Index);
            if (!XDebug.Verify(player != null))
            {
                return null;
            }

            // Returns null if the game state has no player at this index.
            return player.CreateDepletionCard(0);
        }

        // Set cards revealed during last look.
        public void SetKnownList(List<SLibCard> list)
        {
            // Defer setting this until after other behaviors that rely on knownCards for pending behaviors.
            if (!Idle)
            {
                // Only the latest deferred list is kept, and SetIdle applies it once the zoom
                // round trip ends.
                pendingKnownList = list;
                return;
            }

            // This function can be called to replace an existing list, so clear out the old list.
            clearKnownList();

            if (XDebug.Verify(list != null))
            {
                foreach (SLibCard slibCard in list)
                {
                    CardData cardData = CardDatabase.Instance.GetCardData(slibCard.Guid);
                    Card cardObj = BrisaTec.Ccg.Card.Instantiate(cardData);
                    if (XDebug.Verify(cardObj != null))
                    {
                        cardObj.transform.position = DrawTarget;
                        cardObj.transform.rotation = transform.rotation;

                        cardObj.Init(slibCard.iid, cardData, slibCard.BurnState, Player.Index,
                            slibCard.Flags, slibCard.revealed, slibCard.revealed, true, false);
                        cardObj.SetState(CardState.IdleInLibrary);

                        GameController.TrackCard(Owner.Index, PlayerIdx,
                            cardObj.Iid, cardData.guid, cardObj.BurnState, cardObj.CardFlags, cardObj.RevealedAndRevealedStealthFlags,
                            CardTracker.TrackedZone.Library);
                        // TrackCard needs the iid, so the iid is cleared only after tracking.
                        // Known cards are then held as hidden copies without an iid.
                        cardObj.ClearIid();

                        cardObj.gameObject.SetActive(false);
                        knownCards.Add(cardObj);
                        cardObj.SetContainer(this, -1);
                    }
                }

                if (knownCards.Count > 0)
                {
                    setTooltipCard(knownCards[0]);
                }
                else if (Count > 0)
                    setTooltipCard(null);  // force an update of known texting being added (since we may have already beeng hovering over deck)
            }
        }

        //
        //── Private Functions ─────────────────────────── 
        //

        void clearKnownList()
        {
            // Remove the logical structure of the known cards from the library to make room for the items above.
            if (CardWheel != null && !CardWheel.IsActive)
            {
                // Cards are destroyed only when this library owns the card wheel and the wheel is
                // closed, and never while a card is zoom-locked. The list is emptied in every
                // case.
                foreach (Card card in knownCards)
                {
                    // Destroy only if *neither* the CardWheel nor the card-zoom hasn't locked it.
                    //
                    // NOTE: It appears that MonoBehaviour objects can be queued up for destruction
                    // multiple times, so we have to have some defense against duplicate destroys.
                    // Unity appears to resolve the dups at the end of the frame.
                    if (!card.ZoomLocked)
                    {
                        // Set the card to PendingDestruction to potentially work around the
                        // Unity bug where we get a unique ID collision for two adjacent cards
                        // created in the same frame as the previous batch of cards is being
                        // destroyed.
                        card.SetState(CardState.PendingDestruction);
                        GameController.Instance.ScheduleForDestruction(card.gameObject);
                    }
                }
            }
            knownCards.Clear();
        }


        // Instantitate a card at the top of the library for animating into the hand.
        public Card InstantiateCardAtTop(IID iid, GUID cardGuid, BurnState burnState, uint revealed, uint revealedStealth, CardFlags flags, CardTracker.TrackedZone zone, bool addToGame = true, bool decrementCount = false)
        {
            CardData cardData = CardDatabase.Instance.GetCardData(cardGuid);
            if (!XDebug.Verify(cardData != null))
            {
                return null;
            }

            // CardCreate is not managed by gamescene.cs, so there must be no side-effects.
            Card cardObj = BrisaTec.Ccg.Card.Instantiate(cardData);
            if (!XDebug.Verify(cardObj != null))
            {
                return null;
            }

            // Move to bottom target
            cardObj.transform.position = DrawTarget;
            cardObj.transform.rotation = DrawTopCardTarget.rotation;

            cardObj.Init(iid, cardData, burnState, Player.Index, flags, revealed, revealedStealth, true, addToGame);
            // Only the logical container is set here.
            cardObj.SetLogicalContainer(this);

            // DrawCard passes true. The card is then tracked with NoChange instead of a zone.
            if (decrementCount)
            {
                SetCount(Count - 1);
                GameController.TrackCard(Player.Index, Player.Index, cardObj.Iid,
                    cardObj.CardGuid, cardObj.BurnState, cardObj.CardFlags, cardObj.RevealedAndRevealedStealthFlags, CardTracker.TrackedZone.NoChange);
            }

            return cardObj;
        }


        // Instantiate a card at the top of the library and animate it into the hand.
        public Card DrawCard(IID iid, GUID cardGuid, BurnState burnState, uint revealed, uint revealedStealth, CardFlags flags, bool addToGame = true)
        {
            MSound sound = GlobalSingleton<AudioData>.Instance.GameplayCardDraw;
            sound?.Play(transform.position);

            // Always lowers Count by one.
            return InstantiateCardAtTop(iid, cardGuid, burnState, revealed, revealedStealth, flags, CardTracker.TrackedZone.Hand, addToGame, true);
        }

        //
        //── Global card movement ──────────────────────── 
        //

        // Local copy of a card to the server.  The card
        // is expected to be the topmost card present, i.e. card.transform.Position = DrawTarget
        public static void SendCardToTop(Presentation presentation, SPlayer splayer, SCard scard, float time, float animLength)
        {
            if (presentation.IsActive)
            {
                IID playerIid = splayer.Iid;
                IID cardIid = scard.Iid;
                PresentationNode pnode = null;
                // pnode is set to null first so the lambda can capture it, because C# rejects
                // capturing an unassigned local. By the time the sequence runs the callback, pnode
                // holds the node returned here. The two methods below rely on the same pattern.
                pnode = presentation.Sequence(playerIid, PresentationChannel.Library, time, animLength, false, () =>
                {
                    // The card is looked up by iid when the step runs, not when it is scheduled.
                    // If the card no longer exists, the step only logs.
                    Card card = GameController.Instance.TryGetObject<Card>(cardIid);
                    if (!XDebug.Verify(card != null))
                    {
                        XDebug.Log("Unable to get card iid: {0}", cardIid);
                        return;
                    }
                    card.Owner.Library.AnimateAddCardTop(card, animLength, true, false, pnode);
                });
            }
        }

        // Local copy of a card to the server.  The card
        // is expected to be the bottommost card present, i.e. card.transform.Position = InsertBottomCardTarget
        public static void SendCardToBottom(Presentation presentation, SPlayer splayer, SCard scard, float time, float animLength)
        {
            if (presentation.IsActive)
            {
                IID playerIid = splayer.Iid;
                IID cardIid = scard.Iid;
                PresentationNode pnode = null;
                pnode = presentation.Sequence(playerIid, PresentationChannel.Library, time, animLength, false, () =>
                {
                    Card card = GameController.Instance.TryGetObject<Card>(cardIid);
                    if (!XDebug.Verify(card != null))
                    {
                        XDebug.Log("Unable to get card iid: {0}", cardIid);
                        return;
                    }
                    card.Owner.Library.AnimateAddCardBottom(card, animLength, true, false, pnode);
                });
            }
        }

        // Local copy of a card to the server.  The card
        // is expected to be the topmost card present, i.e. card.transform.Position = DrawTarget.
        // The card will then be shuffled with all other cards in the deck.
        // This function does NOT affect the logical organization of the card with respect to the library.
        public static void SendCardToDeckShuffled(Presentation presentation, SPlayer splayer, SCard scard, float time, float animLength)
        {
            if (presentation.IsActive)
            {
                IID playerIid = splayer.Iid;
                IID cardIid = scard.Iid;
                PresentationNode pnode = null;
                pnode = presentation.Sequence(playerIid, PresentationChannel.Library, time, animLength, false, () =>
                {
                    Card card = GameController.Instance.TryGetObject<Card>(cardIid);
                    if (!XDebug.Verify(card != null))
                    {
                        XDebug.Log("Unable to get card iid: {0}", cardIid);
                        return;
                    }
                    card.Owner.Library.AnimateAddCardShuffled(card, animLength, true, false, pnode);
                });
            }
        }

        // Present the cards on top of the library that were revealed as a 'Look At'.
        public static void PresentKnownList(Presentation presentation, SPlayer splayer, float time)
        {
            if (presentation.IsActive)
            {
                IID playerIid = splayer.Iid;
                int ownerIdx = splayer.Index;
                // The list is taken when the step is scheduled, from the front player's view, and
                // applied when the step runs.
                List<SLibCard> list = splayer.library.GetKnownList(SceneSingleton<GameController>.Instance.FrontPlayerIdx);
                presentation.Sequence(playerIid, PresentationChannel.Library, time, 0.0f, () =>
                {
                    Player playerObj = GameController.GetPlayer(ownerIdx);
                    if (XDebug.Verify(playerObj != null && playerObj.Library != null))
                    {
                        playerObj.Library.SetKnownList(list);
                    }
                });
            }
        }
        //
        //── Card movement (Entering) ────────────────────────────
        //

        // Adds a 'Card' at the top of the library
        // Since 'Cards' can be pushed onto the top of deck we
        // make the assumption that since it being asked to arrive in the deck,
        // that it must have come from a place in which we do not account for (have a graphical representaion for)
        // We visual-ly create a new 'card' which is a copy of the one sent to us.
        // Therefore we destroy the source card.
        // Note: card is the topmost card present, i.e. card.transform.Position = DrawTarget
        public void AnimateAddCardTop(Card card, float animLength, bool incrementCount = true, bool banish = false, PresentationNode pnode = null, bool blockInput = false)
        {
            SelectionController.AllPlayersUnselect(card);
            // blockInput: no pointer input reaches the UI until the card is in the library.
            EventSystem blockedInput = blockInput ? EventSystem.current : null;
            // EventSystem.current is captured so that the same instance is re-enabled in finish,
            // even if another one has become current in the meantime. Every path below ends in
            // finish.
            if (blockedInput != null)
            {
                blockedInput.enabled = false;
            }
            Action finish = () =>
            {
                finishAdd(card, incrementCount, banish, pnode);
                if (blockedInput != null)
                {
                    blockedInput.enabled = true;
                }
            };

            // Tracking, entity removal and ClearIid must run in this order, since the last two
            // drop the iid the tracker is given. A card that already has no iid is neither tracked
            // nor removed.
            if (card.Iid != IID.Invalid)
            {
                // We're not tracking the card at the time the animation ends, so track the move as soon as we're told.
                GameController.TrackCard(card.OwnerIndex, PlayerIdx,
                    card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags,
                    banish ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Library);

                GameController.RemoveEntity(card.Iid);
                card.ClearIid();
            }

            // A zoom-locked card is not moved, only finished where it is.
            if (card.ZoomLocked)
            {
                // Don't animate for locked cards that are being moved.
                finish();
            }

            else
            {
                card.SetVisualContainer(this);

                if (animLength > 0.0f)
                {
                    card.BeginAnimating();
                    AnimPath.Animate(card.gameObject,
                        DrawTarget, transform.rotation,
                        animLength,
                        () =>
                        {
                            finish();
                        },
                        AnimPath.PathFlags.Default);
                }

                else
                {
                    card.SetPosition(DrawTarget);
                    card.transform.rotation = transform.rotation;
                    finish();
                }
            }
        }

        // Same as above, but animates from outside safe zone the inside of the deck
        // Note: card is the topmost card present, i.e. card.transform.Position = DrawTarget
        public void AnimateAddCardShuffled(Card card, float animLength, bool incrementCount = true, bool banish = false, PresentationNode pnode = null)
        {
            SelectionController.AllPlayersUnselect(card);

            if (card.Iid != IID.Invalid)
            {
                // We're not tracking the card at the time the animation ends, so track the move as soon as we're told.
                GameController.TrackCard(card.OwnerIndex, PlayerIdx,
                    card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags,
                    banish ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Library);

                GameController.RemoveEntity(card.Iid);
                card.ClearIid();
            }

            if (card.ZoomLocked)
            {
                // Don't animate for locked cards that are being moved.
                finishAdd(card, incrementCount, banish, pnode);
            }
            else
            {
                // Ephemeral cards keep their current visual container, whereas AnimateAddCardTop
                // sets it unconditionally.
                if (!card.IsEphemeral)
                {
                    card.SetVisualContainer(this);
                }

                if (animLength > 0.0f)
                {
                    card.BeginAnimating();
                    //we finish the animation inside the deck
                    AnimPath.Animate(card.gameObject,
                        DrawTarget, transform.rotation,
                        animLength,
                        delegate
                        {
                            finishAdd(card, incrementCount, banish, pnode);
                        },
                        AnimPath.PathFlags.Default);
                }

                else
                {
                    card.SetPosition(DrawTarget);
                    card.transform.rotation = transform.rotation;
                    finishAdd(card, incrementCount, banish, pnode);
                }
            }
        }

        // Adds a 'Card' to the bottom of the deck.
        // Note: card is the bottommost card present, i.e. card.transform.Position = InsertBottomCardTarget
        public void AnimateAddCardBottom(Card card, float animLength, bool incrementCount = true, bool banish = false, PresentationNode pnode = null)
        {
            SelectionController.AllPlayersUnselect(card);

            if (card.Iid != IID.Invalid)
            {
                // We're not tracking the card at the time the animation ends, so track the move as soon as we're told.
                GameController.TrackCard(card.OwnerIndex, PlayerIdx,
                    card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags,
                    banish ? CardTracker.TrackedZone.Banished : CardTracker.TrackedZone.Library);

                GameController.RemoveEntity(card.Iid);
                card.ClearIid();
            }

            if (card.ZoomLocked)
            {
                // Don't animate for locked cards that are being moved.
                finishAdd(card, incrementCount, banish, pnode);
            }
            else
            {

                if (!card.IsEphemeral)
                {
                    card.SetVisualContainer(this);
                }

                if (animLength > 0.0f)
                {
                    card.BeginAnimating();
                    // Two nodes move the card to the side of the bottom target, then into it. With
                    // animLength 0.4 the side node gets 0.2 and the bottom node 0.4.
                    AnimPath.Animate(card.gameObject,
                        new[]
                        {
                            // Make the card move to the side before going into the deck.
                            new AnimPath.Node(BottomTargetSide, transform.rotation, animLength * 0.5f),

                            new AnimPath.Node(BottomTarget, transform.rotation, animLength)
                        },
                        delegate
                        {
                            finishAdd(card, incrementCount, banish, pnode);
                        },
                        AnimPath.PathFlags.Default);
                }

                else
                {
                    card.SetPosition(BottomTarget);
                    card.transform.rotation = transform.rotation;
                    finishAdd(card, incrementCount, banish, pnode);
                }
            }
        }

        // Increment the card count (at the end of an animation).
        void finishAdd(Card card, bool incrementCount, bool banish, PresentationNode pnode)
        {
            // When the game controller is not active nothing happens: Count is unchanged and pnode
            // is not released.
            if (!GameController.IsActive)
            {
                return;
            }

            // Put the card back into the appropriate visual location.

            CardWheel cardWheel = CardWheel;

            // The branches are exclusive and checked in priority order. An active wheel of this
            // library takes the card first, then banishment applies, then a known card returns to
            // hiding, and any other card is a visual copy and is destroyed. The wheel and banish
            // branches never raise Count. If the wheel refuses the card, the card is neither
            // destroyed nor hidden, and Count still rises when incrementCount is set.
            if (cardWheel != null && cardWheel.IsActive)
            {
                if (cardWheel.AddCard(card))
                {
                    XDebug.Log("CardWheel active, setting incrementCount to false!");
                    incrementCount = false;
                }
            }

            else if (banish)
            {
                card.BanishFromGame();
                incrementCount = false;
            }

            else if (knownCards.Contains(card))
            {
                returnKnownCardToLibrary(card);
            }

            else
            {
                XDebug.Log("ScheduleForDestruction: {0}", card);
                card.SetState(CardState.PendingDestruction);
                GameController.Instance.ScheduleForDestruction(card.gameObject);
            }

            if (incrementCount)
            {
                SetCount(Count + 1);
            }

            if (pnode != null)
            {
                // The node is released only here, after the card has landed or been placed.
                pnode.released = true;
            }
        }

        /// <summary>
        /// state must become Idle before the pending list is replayed, because SetKnownList defers
        /// again whenever the library is not Idle.
        /// </summary>
        void SetIdle()
        {
            state = State.Idle;
            if (pendingKnownList != null)
            {
                SetKnownList(pendingKnownList);
                pendingKnownList = null;
            }
        }

        void returnKnownCardToLibrary(Card card)
        {
            // Back to library
            card.SetState(CardState.IdleInLibrary);
            if (card.Iid != IID.Invalid && card.CardGuid != GUID.Invalid)
            {
                GameController.TrackCard(card.OwnerIndex, PlayerIdx,
                    card.Iid, card.CardGuid, card.BurnState, card.CardFlags, card.RevealedAndRevealedStealthFlags,
                    CardTracker.TrackedZone.Library);
            }
            card.gameObject.SetActive(false);
            // The caller checked knownCards.Contains(card), so the list is not empty here. Only
            // the top known card refreshes the tooltip.
            if (card == knownCards[0])
            {
                setTooltipCard(card);
            }
            bool hasZoomed = false;
            foreach (Card c in knownCards)
            {
                if (c.VisualContainer != this)
                {
                    hasZoomed = true;
                    break;
                }
            }
            // Idle is reached only once every known card is back in this container. Until then a
            // zoom is still unwinding.
            if (!hasZoomed)
            {
                SetIdle();
            }
        }

        public void AnimateShuffle(PresentationNode pnode = null)
        {
            if (pnode != null)
            {
                pnode.released = true;
            }
        }

        private void setTooltipCard(Card card)
        {
            if (card == null)
            {
                ShowCardTooltip(false);
                return;
            }

            CardTooltipController.UpdateCard(this, CardTooltipTarget, card);
        }

        void ShowCardTooltip(bool show, bool lerp = true)
        {
            if (show)
            {
                // Count above zero with no known cards shows nothing. Only a known top card or, at
                // zero, the depletion card gets a tooltip.
                if (Count > 0)
                {
                    BaseCard tooltipCard = null;
                    if (knownCards.Count > 0)
                    {
                        Card card = knownCards[0];
                        tooltipCard = card;

                        // The condition delegate is passed along rather than evaluated now, so it
                        // reflects pointer, zoom and count at the time the controller calls it.
                        if (card != null)
                        {
                            // we already have the top card visible in the library, show it immediately.
                            CardTooltipController.ShowDelayed(this, CardTooltipTarget, tooltipCard, true, delegate { return pointerInside && !Zoomed && Count > 0; });
                            return;
                        }
                    }
                }
                else if (CardDatabase.Instance.DepletionCardData != null)
                {
                    CardTooltipController.ShowDelayed(this, CardTooltipTarget, createDepletionCard(), delegate { return pointerInside && Count == 0; });
                    return;
                }
            }
            else
            {
                CardTooltipController.Hide(this, lerp);
            }
        }

        //
        //── Zoomable ──────────────────────────────────── 
        //

        // Implement IZoomableObject
        public bool IsZoomed
        {
            get
            {
                return Zoomed;
            }
        }


        // Implement IZoomableObject
        public bool CanBeZoomed()
        {
            // This is the same condition Zoom checks, so a library with no known cards can't be
            // zoomed.
            return state == State.Idle && KnownCount > 0;
        }


        // Implement IZoomableObject
        public bool CanBeUnzoomed()
        {
            return state == State.Zooming || state == State.Zoomed;
        }
        #region ISelectableObject
        // Implement ISelectableObject
        public bool IsSelectable(SelectionController controller)
        {
            return true;
        }

        // Implement ISelectableObject
        public void OnSelected(SelectionController controller)
        {
        }

        // Implement ISelectableObject
        public void OnUnselected(SelectionController controller)
        {
        }

        #endregion

        // Overload for IZoomableObject
        public void Zoom()
        {
            ShowCardTooltip(false);

            CardWheel cardWheel = SceneSingleton<GameController>.Instance.CardWheel;
            // Zoom also needs a card wheel that is not already open. Otherwise state stays Idle
            // and only the tooltip is hidden.
            if (state == State.Idle && KnownCount > 0)
            {
                if (cardWheel != null && !cardWheel.IsActive)
                {
                    // Begin zooming the cards, with end call to OnZoomed
                    state = State.Zooming;

                    cardWheel.ClearValues();
                    cardWheel.TitleTextLocalized = Localization.Get("Deck");
                    cardWheel.TargetingMode = TargetingMode.None;
                    // OnZoomed moves state to Zoomed once the wheel has animated in, and
                    // UnzoomCardWheel handles its close.
                    cardWheel.OnAnimatedIn += OnZoomed;
                    cardWheel.OnClose += UnzoomCardWheel;

                    cardWheel.SetLeftRightLabels(null, Localization.Get("LibraryTop"));
                    // Reverse<Card>() picks the LINQ extension, which yields a reversed sequence
                    // and leaves knownCards unchanged. List.Reverse() would reorder the list in
                    // place and return nothing. knownCards[0] comes last in the wheel.
                    cardWheel.Show(CardWheelType.LibraryZoom, this, knownCards.Reverse<Card>());
                }
            }
        }


        // Called after either the LibraryPointerZoomCenter or the CardWheel has zoomed.
        public void OnZoomed(object cardWheel, System.EventArgs args)
        {
            if (XDebug.Verify(Zoomed || Zooming))
            {
                state = State.Zoomed;
            }
        }

        // Callback passed to CardWheel.OnClose from Zoom()
        void UnzoomCardWheel(object cardWheelObj, CardWheel.SelectionEventArgs args)
        {
            CardWheel cardWheel = CardWheel;
            if (XDebug.Verify(cardWheel != null))
            {
                // An empty wheel has nothing to send back, so the library goes Idle at once.
                // Otherwise Idle comes from returnKnownCardToLibrary when the last card lands.
                if (cardWheel.CardCount <= 0)
                {
                    // done, end zooming mode
                    SetIdle();
                }
                else
                {
                    // Iterate this way since we'll end up removing from cardWheel.Cards as we go through (this fixes a bug).
                    foreach (Card card in cardWheel.Cards)
                    {
                        // Don't move cards that are already back in various stages of passing back to the library.
                        if (card.VisualContainer == (ICardContainer)cardWheel &&
                            card.gameObject.activeSelf)
                        {
                            // incrementCount is false because known cards come from SetKnownList,
                            // which never changes Count, so returning them must not add to it.
                            cardWheel.ControllingPlayer.SelectionController.Unselect(card);
                            AnimateAddCardTop(card, cardWheel.AnimateInTime, false);
                        }
                    }
                }
            }
        }

        // Overload for IZoomableObject
        public void Unzoom()
        {
            if (XDebug.Verify(Zoomed || Zooming))
            {
                state = State.Unzooming;
                if (IsCardWheelActive)
                {
                    CardWheel.Cancel();
                }
            }
        }

        // Unzoom a card in the deck
        public void Unzoom(BaseCard baseCard)
        {
            Card card = baseCard as Card;
            if (XDebug.Verify(card != null))
            {
                // A card still in the active wheel is returned by the wheel. Any other card is
                // unzoomed directly and refreshes the stack when done.
                if (IsCardWheelActive && card.IsInCardWheel())
                {
                    CardWheel.Unzoom(card);
                }
                else
                {
                    SelectionController.AllPlayersUnselect(card);
                    card.Unzoom(CardState.IdleInLibrary, Layers.Default, false, UpdateStack);
                }
            }
        }


        //
        //── Pointer Events ────────────────────────────── 
        //
        public void OnPointerEnter(PointerEventData eventData)
        {
            if (SceneSingleton<GameController>.IsInstantiated && SelectionController.FrontPlayer != null)
            {
                SelectionController.FrontPlayer.TrySelect(this);
            }

            if (SceneSingleton<TargetingController>.IsInstantiated && SceneSingleton<TargetingController>.Instance.IsTargeting == false)
            {
                // Show card when pointer enters library
                pointerInside = true;
                ShowCardTooltip(true);

                // Any earlier delayed request is stopped first, so only one coroutine waits at a
                // time.
                cancelRequestLibraryCountTextDelayed();
                requestLibraryCountTextDelayedCoroutine = StartCoroutine(requestLibraryCountTextDelayed());
            }
        }

        // Handle pointer exit messages
        public void OnPointerExit(PointerEventData eventData)
        {
            if (!GameController.IsGameValid)
            {
                return;
            }

            // While zoomed, the library stays selected when the pointer leaves.
            if (!Zoomed)
            {
                SelectionController.FrontPlayer.Unselect(this);
            }

            pointerInside = false;

            ShowCardTooltip(false);

            cancelRequestLibraryCountTextDelayed();
            // While the low-count warning shows the count, leaving the library must not hide it.
            if (!showCountLow)
            {
                hideRequestedLibraryCountText();
            }
		}



        // Handle pointer click and double-click messages
        //
        public void OnPointerDown(PointerEventData eventData)
        {
            // event captured in OnPointerDown to allow events that
            // stop propagation in OnPointerClick
            pointerDownTime = Time.time;
        }

        // not supported
        public void OnPointerUp(PointerEventData eventData)
        {
        }

        // Handle pointer click (and double-click) messages
        //
        public void OnPointerClick(PointerEventData eventData)
        {
            if (!SceneSingleton<GameController>.IsInstantiated)
                return;

            // Need to get targeting state before selection as first click targets
            bool wasTargeting = SceneSingleton<TargetingController>.Instance.IsTargeting;
            // wasTargeting is read before TrySelect because the first click may be used to pick a
            // target. That click must not also zoom.
            SelectionController.FrontPlayer.TrySelect(this);

            // Single clicks do nothing if we're still in targeting mode (selecting a target for, e.g. Black Waltz).
            if (!wasTargeting)
            {
                // This measures how long the pointer was held, from OnPointerDown to this click,
                // not the gap between two clicks. With a 0.3 s threshold, a press at 10.0 released
                // at 10.2 zooms, while a 0.5 s press does nothing.
                if (Time.time - pointerDownTime < GlobalSingleton<GameDatabase>.Instance.uiData.DoubleTapTimeSensitivity)
                {
                    Zoom();
                }

                // Single clicks do nothing... but are slow... so we don't do them.
            }
        }


        //
        //── Private Utility Functions ─────────────────── 
        //
        private void updateShowCountLow(bool showCountLow)
        {
            // This acts only on a change, so repeated UpdateStack calls don't restart the fade.
            // Both directions use the LibraryTextFadeLow duration.
            if (this.showCountLow != showCountLow)
            {
                this.showCountLow = showCountLow;
                if (showCountLow)
                {
                    CountTextLerpToggle.TransitionSec = GlobalSingleton<GameDatabase>.Instance.uiData.LibraryTextFadeLow;
                    CountTextLerpToggle.gameObject.SetActive(true);
                    CountTextLerpToggle.IsOn = true;
                }
                else
                {
                    CountTextLerpToggle.TransitionSec = GlobalSingleton<GameDatabase>.Instance.uiData.LibraryTextFadeLow;
                    setCountTextLerpToggleOff();
                }
            }
        }

        void setCountTextLerpToggleOff()
        {
            // A toggle that is on but whose proportion is still 0 is hidden at once instead of
            // waiting for OnLerpComplete.
            if (CountTextLerpToggle.IsOn && Mathf.Approximately(CountTextLerpToggle.ConversionProportion, 0f))
            {
                onCountTextLerpComplete(false);
            }
            else
            {
                CountTextLerpToggle.OnLerpComplete += onCountTextLerpComplete;
                CountTextLerpToggle.IsOn = false;
            }
        }

        void onCountTextLerpComplete(object sender, LerpCompleteArgs args)
        {
            onCountTextLerpComplete(args.IsOn);
        }

        void onCountTextLerpComplete(bool isOn)
        {
            // The handler is removed only after an off transition completes. Completions of on
            // transitions leave it subscribed.
            if (!isOn)
            {
                CountTextLerpToggle.OnLerpComplete -= onCountTextLerpComplete;
                CountTextLerpToggle.gameObject.SetActive(false);
            }
        }

        void requestLibraryCountText()
        {
            CountTextLerpToggle.TransitionSec = GlobalSingleton<GameDatabase>.Instance.uiData.LibraryTextFadeRequested;
            CountTextLerpToggle.gameObject.SetActive(true);
            CountTextLerpToggle.IsOn = true;
        }

        void hideRequestedLibraryCountText()
        {
            CountTextLerpToggle.TransitionSec = GlobalSingleton<GameDatabase>.Instance.uiData.LibraryTextFadeRequested;
            setCountTextLerpToggleOff();
        }

        private IEnumerator requestLibraryCountTextDelayed()
        {
            yield return new WaitForSeconds(GlobalSingleton<GameDatabase>.Instance.uiData.LibraryTextHoverDelay);
            // The pointer may have left during the wait.
            if (pointerInside)
            {
                requestLibraryCountText();
            }
        }

        private void cancelRequestLibraryCountTextDelayed()
        {
            MonoBehaviourUtil.SafeStopCoroutine(this, ref requestLibraryCountTextDelayedCoroutine);
        }

        public void RefreshCardText()
        {
            foreach (Card card in knownCards)
            {
                card.RefreshCardText();
                CardTooltipController.RefreshCardText(this, card.Iid, card.CardData);
            }
        }
        private void OnDestroy()
        {
            // Hides any tooltip this library still shows.
            CardTooltipController.Hide(this, true);
        }

        // Targeting Logic: Overriden by TargetableObject
        private void setTargetState(TargetableObject.TargetStateT targetState)
        {
            if (!XDebug.Verify(TargetableHighlight != null && TargetedHighlight != null))
            {
                return;
            }

            switch (targetState)
            {
                case TargetableObject.TargetStateT.None:
                    // Targeted implies targetable, so both highlights are on.
                    TargetableHighlight.IsOn = false;
                    TargetedHighlight.IsOn = false;
                    break;
                case TargetableObject.TargetStateT.Targetable:
                    TargetableHighlight.IsOn = true;
                    TargetedHighlight.IsOn = false;
                    break;
                case TargetableObject.TargetStateT.Targeted:
                    TargetableHighlight.IsOn = true;
                    TargetedHighlight.IsOn = true;
                    break;
                default:
                    XDebug.LogWarning("Unhandled target state");
                    break;
            }
        }

        /// <summary>
        /// Only the count is compared, not the known cards.
        /// </summary>
        public bool Validate(SLibrary slibrary)
        {
            if (!XDebug.Verify(Count == slibrary.Count, "Player {0} Library mismatch (Presentation:{1}  SGame:{2})", Player.Desc, Count, slibrary.Count))
            {
                return false;
            }

            return true;
        }

    }

}

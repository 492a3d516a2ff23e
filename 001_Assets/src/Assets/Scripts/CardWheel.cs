/*
 * Runs a modal overlay that fans a set of cards out on a horizontal scroll strip so the player can
 * inspect, pick or toggle targets and then close with Ok, Cancel or a custom button. A caller
 * configures it while it is Inactive (ClearValues, the setters, SetInstructions), then calls Show.
 * Show runs init, animates the cards in, and Update waits in checkReady until no card is still
 * animating, then switches to Active and shows the buttons. Clicks and hover drive the internal
 * selection and SelectionChanged events. Closing copies the cards and selection into result lists,
 * raises OnClose, then clears everything and returns to Inactive.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
public class CardWheel : MonoBehaviour, ICardContainer, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, IInitializePotentialDragHandler, IBeginDragHandler, IEndDragHandler, IDragHandler
{
	#region Core
	/// <summary>
	/// Lifecycle of one showing. AnimatingOut lasts only while CloseNoClearModal runs, which ends
	/// by setting Inactive in the same call.
	/// </summary>
	private enum State
	{
		Inactive,
		AnimatingIn,
		Active,
		AnimatingOut,
	}

	public CardWheelScroll CardScroll;
	public RectTransform Background;
	public RectTransform TitleBackground;
	public RectTransform ButtonBackground;
	public TypogenicText TitleTextTypogenic;
	public Text LeftLabel;
	public Text RightLabel;

	public float Interval = 235f;
	public float AnimateInTime = 0.3f;
	public Vector3 CardScale = new Vector3(192f, 192f, 100f);
	public float AnimateBetweenCardDelay = 0f;
	public float RearrangeTime = 0.1f;

	public float Side = 1f;
	public float RMult = 0.5f;
	public float XSplay = 2f;
	public float ZSplay = 0.5f;

	public float VelocityThreshold = 0.01f;

	public ProxyButton OkayButton;
	public ProxyButton CancelButton;
	public ProxyButton Custom0Button;
	public ProxyButton Custom1Button;
	public ProxyButton Custom2Button;

	/// <summary>
	/// Live selection while the wheel is open. Callers see it only through the result lists copied
	/// at close, or through InternalSelectedCardCount.
	/// </summary>
	private readonly List<Card> selectedCards = new List<Card>();
	private bool overlayEnabled = true;
	private bool overlayClickCancels = true;

	/// <summary>
	/// Returns null when the card may be targeted; any other value is shown as an error message and
	/// the click is rejected.
	/// </summary>
	public Func<Card, string> CanTarget;

	public TypogenicText ErrorText;
	public float ErrorTextFadeSec;
	public float ErrorTextFadeDelaySec;
	public Color ErrorTextColor;

	/// <summary>
	/// Null validators count as valid; see the On*ValidatorChanged methods.
	/// </summary>
	public Func<bool> IsOkayValid;
	public Func<bool> IsCustom0Valid;
	public Func<bool> IsCustom1Valid;
	public Func<bool> IsCustom2Valid;

	private bool isDragging;
	private TargetingMode targetingMode;
	private CardWheelControlFlags controlFlags;

	/// <summary>
	/// Invoked once per card just before its animate-in reposition starts.
	/// </summary>
	public Action<Card> OnBeginAnimateCard = null;

	public Player ControllingPlayer;

	public event System.EventHandler<CardWheelSelectionChangedArgs> SelectionChanged;

	public IEnumerable<ProxyButton> Buttons
	{
		get
		{
			yield return OkayButton;
			yield return CancelButton;
			yield return Custom0Button;
			yield return Custom1Button;
			yield return Custom2Button;
			yield return Custom2Button;
		}
	}

	public TargetingMode TargetingMode
	{
		get { return targetingMode; }
		set
		{
			// Verify is used as a guard here: the value is only stored while the wheel is
			// Inactive, so configuration must happen before Show.
			if (XDebug.Verify(Inactive, "Must be setup before adding cards"))
			{
				targetingMode = value;
			}
		}
	}

	public CardWheelControlFlags ControlFlags
	{
		get { return controlFlags; }
		set
		{
			if (XDebug.Verify(Inactive, "Must be setup before adding cards"))
			{
				controlFlags = value;
			}
		}
	}

	public IEnumerable<Card> SelectedCards
	{
		// resultSelectedCards is non-null only while OnClose handlers run: it is filled just
		// before raiseOnClose and set back to null right after. Outside that window this returns
		// null.
		get { return resultSelectedCards; }
	}

	public Card SelectedCardFirst
	{
		// Same window as SelectedCards; returns null outside OnClose or when nothing was selected.
		get { return resultSelectedCards != null && resultSelectedCards.Count > 0 ? resultSelectedCards[0] : null; }
	}

	public int SelectedCardCount
	{
		get { return resultSelectedCards != null ? resultSelectedCards.Count : 0; }
	}

	/// <summary>
	/// Reads the live selection, which is valid while the wheel is open, unlike the result-based
	/// members above.
	/// </summary>
	public int InternalSelectedCardCount
	{
		get { return selectedCards.Count; }
	}

	public bool IsSelected(Card card)
	{
		return resultSelectedCards != null && resultSelectedCards.Contains(card);
	}

	public IEnumerable<Card> Cards
	{
		// Like SelectedCards, resultCards is populated only during OnClose.
		get { return resultCards; }
	}

	public int CardCount
	{
		get { return resultCards.Count; }
	}

	public bool IsInCardWheel(Card card)
	{
		// Returns false whenever the wheel is not Active or AnimatingIn, even if the card is still
		// in the list.
		return IsActive && cards.IndexOf(card) >= 0;
	}

	public bool IsDragging
	{
		get { return isDragging; }
	}

	public bool OverlayEnabled
	{
		get { return overlayEnabled; }
	}

	public string TitleTextLocalized
	{
		get { return TitleTextTypogenic.Text; }
		set
		{
			TitleTextTypogenic.Text = value;

			if (XDebug.Verify(TitleBackground != null))
			{
				// The title background is hidden for null or empty text, so clearing the title
				// also removes its panel.
				TitleBackground.gameObject.SetActive(!string.IsNullOrEmpty(value));
			}
		}
	}

	public event System.EventHandler<SelectionEventArgs> OnClose;
	public event System.EventHandler OnAnimatedIn;

	public bool OverlayClickCancels
	{
		get { return overlayClickCancels; }
		set
		{
			// Also changes which modal state is used (see ModalState), so it must be fixed before
			// init registers it.
			if (XDebug.Verify(Inactive, "Must be setup before adding cards"))
			{
				overlayClickCancels = value;
			}
		}
	}

	#region Component Management
	private SelectionController SelectionController
	{
		get { return ControllingPlayer.SelectionController; }
	}

	public CardWheelType CardWheelType { get; private set; }

	private State state;

	public bool IsActive
	{
		// AnimatingIn counts as active, so cards can already be checked against the wheel while
		// they fly in.
		get { return state == State.Active || state == State.AnimatingIn; }
	}

	private bool AnimatingIn
	{
		get { return state == State.AnimatingIn; }
	}

	public bool Active
	{
		get { return state == State.Active; }
	}

	private bool AnimatingOut
	{
		get { return state == State.AnimatingOut; }
	}

	public bool Inactive
	{
		get { return state == State.Inactive; }
	}

	private ModalState ModalState
	{
		// With click-to-cancel the wheel registers as CardWheel; otherwise it registers as
		// CardWheelModal.
		get
		{
			if (OverlayClickCancels)
			{
				return ModalState.CardWheel;
			}
			else
			{
				return ModalState.CardWheelModal;
			}
		}
	}

	public ICardContainer Source { get; private set; }

	internal List<Card> cards;

	private List<Card> resultSelectedCards;
	private List<Card> resultCards;
	/// <summary>
	/// Cached so hover is only recomputed when the pointer actually moves.
	/// </summary>
	private Vector3 lastPointerPosition;
	/// <summary>
	/// Optional predicate checked by AddCard; it is not applied to the cards given to Show.
	/// </summary>
	private Func<Card, bool> sourceFilter;
	private Canvas backgroundCanvas;
	/// <summary>
	/// Set by CloseNoClearModal and passed to OnClose handlers as SelectionControlFlags.
	/// </summary>
	private CardWheelControlFlags CloseReason;
	#endregion

	private void Awake()
	{
		if (XDebug.Verify(CardScroll != null))
		{
			// CardScroll gets a back-reference before any Show call can use it.
			CardScroll.Init(this);
		}
	}

	private void Start()
	{
		// No Show has run yet, so the wheel starts hidden.
		if (cards == null)
		{
			gameObject.SetActive(false);
		}

		if (XDebug.Verify(Background != null))
		{
			backgroundCanvas = Background.GetComponent<Canvas>();
		}
	}

	/// <summary>
	/// Set by rearrange and cleared by checkReady once every card has settled. While it is set,
	/// hover updates are paused.
	/// </summary>
	private bool rearranging;
	private float initTime;
	private void Update()
	{
		if (!isDragging && CardScroll != null)
		{
			// While not dragging, small residual scroll velocity is zeroed to stop drift; the
			// threshold is compared against squared magnitude.
			if (CardScroll.velocity.sqrMagnitude < VelocityThreshold)
			{
				CardScroll.velocity = Vector2.zero;
			}
		}

		// ScaleWidth returns true only when the aspect ratio changed, so cards are laid out again
		// only then.
		if (ScaleWidth())
		{
			if (XDebug.Verify(CardScroll != null) && cards != null)
			{
				CardScroll.Rearrange();
			}
		}

		if (rearranging || AnimatingIn)
		{
			// Pointer and scroll input are skipped until every non-zoom-locked card has finished
			// animating.
			if (!checkReady())
			{
				return;
			}
		}

		if (!Application.isFocused)
		{
			return;
		}

		if (!ModalStates.Instance.IsActive(ModalState.CardZoom))
		{
			Vector3 newPointerPosition = Input.mousePosition;
			if (lastPointerPosition != newPointerPosition)
			{
				lastPointerPosition = newPointerPosition;
				OnPointerMove(newPointerPosition);
			}

			// Scrolling the wheel down counts as a cancel attempt, subject to TryCancel's checks.
			if (Input.GetAxis("Mouse ScrollWheel") < 0f)
			{
				TryCancel();
			}
		}
	}

	private bool checkReady()
	{
		// Zoom-locked cards are ignored, so a zoomed card cannot hold the wheel in AnimatingIn.
		foreach (Card card in cards)
		{
			if (!card.ZoomLocked && card.Animating)
			{
				return false;
			}
		}

		rearranging = false;
		if (AnimatingIn)
		{
			// The first ready frame after Show finishes the intro. It hovers whatever card is
			// under the pointer, reveals the buttons and fires OnAnimatedIn once.
			state = State.Active;
			UpdateFromMousePosition(lastPointerPosition);
			ShowButtons();
			raiseOnAnimatedIn();
		}

		return true;
	}

	/// <summary>
	/// Resets all per-show configuration and callbacks to defaults. It only runs while Inactive,
	/// because the guarded setters it calls would reject the values otherwise.
	/// </summary>
	public void ClearValues()
	{
		if (XDebug.Verify(state == State.Inactive, "Invalid state: {0}. Expected Inactive", state))
		{
			TargetingMode = TargetingMode.None;
			ControlFlags = CardWheelControlFlags.None;
			OverlayClickCancels = true;
			TitleTextLocalized = string.Empty;

			OkayButton.Text = Localization.Get("OK");
			CancelButton.Text = Localization.Get("Cancel");

			ErrorText.Text = "";

			IsOkayValid = null;
			IsCustom0Valid = null;
			IsCustom1Valid = null;
			IsCustom2Valid = null;

			CanTarget = null;
			selectedCards.Clear();

			// Defaults the wheel to the front player; a caller can reassign it after ClearValues.
			ControllingPlayer = GameController.Instance.FrontPlayer;

			OnClose = null;
			SelectionChanged = null;
			OnAnimatedIn = null;
			OnBeginAnimateCard = null;
			sourceFilter = null;

			if (XDebug.Verify(LeftLabel != null && RightLabel != null))
			{
				LeftLabel.gameObject.SetActive(false);
				RightLabel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Prepares one showing: registers the modal state, moves every card into the scroll content on
	/// the AboveOverlay layer and sizes the strip. It returns false and changes nothing unless the
	/// wheel is Inactive and CardScroll is set.
	/// </summary>
	private bool init(CardWheelType wheelType, ICardContainer source, Func<Card, bool> sourceFilter, IEnumerable<Card> cards)
	{
		bool result = false;
		if (XDebug.Verify(state == State.Inactive && CardScroll != null))
		{
			Source = source;
			gameObject.SetActive(true);
			initTime = Time.time;

			GameController.Instance.SoftReset(GameController.SoftResetStyle.CardWheel);

			// OnOverlayEnd is the modal system's callback when this modal state ends; it closes
			// the wheel without clearing the modal again.
			ModalStates.Instance.Set(ModalState, this, OnOverlayEnd);
			ModalStates.Instance.SetClickAction(ModalState.CardWheel, () =>
			{
				// The click action returns true only within the double-click window after opening.
				// Its result is then used by ModalStates, whose handling is not part of this
				// class.
				return Time.time - initTime < GameDatabase.UiData.DoubleClickTimeSensitivity;
			});

			this.CardWheelType = wheelType;

			state = State.AnimatingIn;

			this.sourceFilter = sourceFilter;
			// Copies the caller's sequence, so later changes to it do not affect the wheel.
			this.cards = new List<Card>(cards);
			selectedCards.Clear();
			resultCards = null;
			// Results from a previous showing are dropped here, so SelectedCards stays null until
			// the next close.
			resultSelectedCards = null;

			CardScroll.horizontalNormalizedPosition = 0f;

			HideButtons();

			ScaleWidth();
			ModalStates.Instance.Changed += OnModalStatesChanged;
			int cardLayer = Layers.AboveOverlay;
			// While this is true AddCard ignores all calls, so callbacks during the setup loop
			// below cannot add cards a second time.
			initializing = true;

			for (int i = 0; i < this.cards.Count; ++i)
			{
				Card card = this.cards[i];

				card.BeginAnimating();
				// Each card's visual index is its position in the list, and GetCardPosition and
				// VisualIndex rely on that.
				card.SetVisualContainer(this, i);
				card.transform.SetParent(CardScroll.content);
				card.SetLayer(cardLayer);
				card.SetCastsShadows(true);
				card.UpdateCastableHighlight();
			}

			CardScroll.SetSize();
			initializing = false;
			if (ControllingPlayer != null)
			{
				ControllingPlayer.Hand.UpdateCastableHighlights();
			}
			result = true;
		}

		return result;
	}

	protected int screenWidth;
	protected int screenHeight;

	public int ReferenceWidth = 1600;
	public int ReferenceHeight = 1000;
	public int IdealWidth = 1600;

	/// <summary>
	/// Sets the background width from the screen aspect ratio and returns true only when that ratio
	/// changed by at least 0.001. On the first call the old ratio is treated as the reference ratio
	/// (1600/1000 = 1.6). At 1920x1080 the new ratio is 1.778 and the width becomes 1600 / 1.6 *
	/// 1.778 ≈ 1778. The screen size is stored before the comparison, so later frames at the same
	/// size return early.
	/// </summary>
	private bool ScaleWidth()
	{
		if (!XDebug.Verify(Background != null) ||
			(screenWidth == Screen.width && screenHeight == Screen.height))
		{
			return false;
		}

		float referenceAspectRatio = (float) ReferenceWidth / (float) ReferenceHeight;
		float oldAspectRatio = screenWidth == 0 || screenHeight == 0 ? referenceAspectRatio : (float) screenWidth / (float) screenHeight;

		screenWidth = Screen.width;
		screenHeight = Screen.height;

		float newAspectRatio = screenWidth == 0 || screenHeight == 0 ? referenceAspectRatio : (float) screenWidth / (float) screenHeight;

		if (Mathf.Abs(newAspectRatio - oldAspectRatio) < 0.001f)
		{
			return false;
		}

		float fixedWidth = IdealWidth / referenceAspectRatio * newAspectRatio;
		Background.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, fixedWidth);

		return true;
	}

	public void SetLeftRightLabels(string leftLabel, string rightLabel)
	{
		if (XDebug.Verify(LeftLabel != null))
		{
			if (!string.IsNullOrEmpty(leftLabel))
			{
				LeftLabel.gameObject.SetActive(true);
				LeftLabel.text = leftLabel;
			}
			else
			{
				LeftLabel.gameObject.SetActive(false);
			}
		}

		if (XDebug.Verify(RightLabel != null))
		{
			if (!string.IsNullOrEmpty(rightLabel))
			{
				RightLabel.gameObject.SetActive(true);
				RightLabel.text = rightLabel;
			}
			else
			{
				RightLabel.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Picks a localization key from rootKey and the target range, then formats it with the counts.
	/// For min 1 and max 3 the key is rootKey+"Range" with arguments (1, 3). For 2 and 2 it is
	/// "Multi" with (2), for 1 and 1 it is "Single" with (1), and for 0 and 4 it is "Max" with (4).
	/// A card name prefix is added when a valid card GUID is given.
	/// </summary>
	public void SetInstructions(string rootKey, GUID cardguid, int targetsMin, int targetsMax)
	{
		if (!XDebug.Verify(!string.IsNullOrEmpty(rootKey)))
		{
			return;
		}

		string key = rootKey;

		List<object> argList = new List<object>();

		string cardNamePrefix = "";
		string localizedText;
		if (cardguid != GUID.Invalid)
		{
			var cardData = MTSingleton<CardDatabase>.Instance.GetCardData(cardguid);
			if (XDebug.Verify(cardData != null))
			{
				cardNamePrefix = Localization.Get(cardData.name) + ": ";
			}
		}

		if (targetsMax == 0)
		{
			key = rootKey + "None";
			// This title is replaced below if the "None" key exists; otherwise the rootKey
			// fallback replaces it.
			TitleTextLocalized = Localization.Get(rootKey + "None");
		}
		else if (targetsMin == targetsMax)
		{
			if (targetsMax == 1)
			{
				key = rootKey + "Single";
				argList.Add(targetsMin);
			}
			else
			{
				key = rootKey + "Multi";
				argList.Add(targetsMin);
			}
		}
		else if (targetsMin > 0)
		{
			key = rootKey + "Range";
			argList.Add(targetsMin);
			argList.Add(targetsMax);
		}
		else
		{
			key = rootKey + "Max";
			argList.Add(targetsMax);
		}

		if (Localization.TryGet(key, out localizedText))
		{
			TitleTextLocalized = cardNamePrefix + Localization.GetFormatted(key, argList.ToArray());
			return;
		}

		// If the specific key is missing, rootKey itself is formatted with both min and max.
		TitleTextLocalized = cardNamePrefix + Localization.GetFormatted(rootKey, targetsMin, targetsMax);
	}

	public void Show(CardWheelType wheelType, ICardContainer source
		, IEnumerable<Card> cards, Func<Card, bool> sourceFilter = null, bool delay = false)
	{
		// A failed init (wrong state or no CardScroll) leaves the wheel untouched and plays no
		// sound.
		if (!init(wheelType, source, sourceFilter, cards))
		{
			return;
		}

		Utility.PlayAudioClip(AudioData.Instance.GameplayCardWheelOpen);

		if (delay)
		{
			StartCoroutine(animateInOverFixedTimeDelay());
		}
		else
		{
			animateInOverFixedTime();
		}
	}

	/// <summary>
	/// Removing the last card cancels the whole wheel instead of leaving an empty strip.
	/// </summary>
	public void RemoveCard(Card card)
	{
		restoreCard(card);
		selectedCards.Remove(card);
		cards.Remove(card);

		if (cards.Count > 0)
		{
			rearrange();
		}
		else
		{
			Cancel();
		}

	}

	// Return true if card is or was added to wheel
	public bool AddCard(Card card)
	{
		// Because IsInCardWheel needs an active wheel, this is false whenever the wheel is not
		// Active or AnimatingIn.
		bool oldValist = IsInCardWheel(card);
		// A card is taken if it is new or has been reparented away from the strip, and it passes
		// sourceFilter. An existing card keeps its index; a new one is appended.
		if (!initializing && (!oldValist || card.transform.parent != CardScroll.content) &&
			(sourceFilter == null || sourceFilter(card)))
		{
			int index = oldValist ? cards.IndexOf(card) : cards.Count;
			if (!oldValist)
			{
				cards.Add(card);
			}

			// A zoom-locked card is listed but not reparented or laid out; Unzoom later returns it
			// to the wheel.
			if (!card.ZoomLocked)
			{
				AnimPath.Cancel(card.gameObject);

				card.SetVisualContainer(this, index);
				card.transform.SetParent(CardScroll.content);
				card.SetLayer(Layers.AboveOverlay);
				card.SetCastsShadows(true);
				card.UpdateCastableHighlight();
				rearrange();
			}

			return true;
		}

		return oldValist;
	}

	/// <summary>
	/// Setting rearranging makes Update wait in checkReady and pauses hover until the new layout
	/// finishes animating.
	/// </summary>
	private void rearrange()
	{
		rearranging = true;
		if (XDebug.Verify(CardScroll != null) && cards != null)
		{
			CardScroll.SetSize();
			CardScroll.Rearrange();
		}
	}

	private void animateInOverFixedTime()
	{
		for (int i = 0; i < cards.Count; ++i)
		{
			// Must duplicate to prevent i from closing
			Card card = cards[i];
			if (OnBeginAnimateCard != null)
			{
				OnBeginAnimateCard(card);
			}
			// Each card gets its list index as its slot, and completing the animation puts it in
			// the CardWheel card state.
			CardScroll.RepositionCard(cards[i], i, AnimateInTime, true, () => onAnimateInCardComplete(card));
		}
	}

	private IEnumerator animateInOverFixedTimeDelay()
	{
		for (int i = 0; i < cards.Count; ++i)
		{
			// Must duplicate to prevent i from closing
			Card card = cards[i];
			if (OnBeginAnimateCard != null)
			{
				OnBeginAnimateCard(card);
			}
			CardScroll.RepositionCard(cards[i], i, AnimateInTime, true, () => onAnimateInCardComplete(card));
			// Same as animateInOverFixedTime, but waits AnimateBetweenCardDelay seconds before
			// starting each next card.
			yield return new WaitForSeconds(AnimateBetweenCardDelay);
		}
	}

	private void onAnimateInCardComplete(Card card)
	{
		card.SetState(CardState.CardWheel);
	}

	private bool initializing;

	/// <summary>
	/// Cancels only when clicks are allowed to cancel and every card reports CardWheel. A card
	/// still animating in or zoomed blocks the cancel.
	/// </summary>
	public void TryCancel()
	{
		if (OverlayClickCancels)
		{
			bool cancelOk = true;
			if (cards != null)
			{
				foreach (Card card in cards)
				{
					if (!card.CardWheel)
					{
						cancelOk = false;
						break;
					}
				}
			}

			if (cancelOk)
			{
				Cancel();
			}
		}
	}

	public void Cancel()
	{
		// Cancel, HardClose and Close all ignore repeat calls once closing has started or the
		// wheel is Inactive.
		if ((state != State.AnimatingOut) && (state != State.Inactive))
		{
			Close(CardWheelControlFlags.Cancel);
		}
	}

	public void HardClose()
	{
		if ((state != State.AnimatingOut) && (state != State.Inactive))
		{
			Close(CardWheelControlFlags.Cancel | CardWheelControlFlags.HardClose);
		}
	}

	private void Close(CardWheelControlFlags closeReason)
	{
		if ((state != State.AnimatingOut) && (state != State.Inactive))
		{
			CloseNoClearModal(closeReason);
			// The modal is cleared after the wheel is already Inactive. If that triggers
			// OnOverlayEnd, its switch falls into the Inactive case and only refreshes hand
			// highlights.
			ModalStates.Instance.Clear(ModalState);
		}
	}

	/// <summary>
	/// Stops any running path animation and re-enables the card face.
	/// </summary>
	private void restoreCard(BaseCard card)
	{
		if (card != null)
		{
			AnimPath.Cancel(card.gameObject);
			card.IsFaceDisabled = false;
			card.UpdateFaceActive();
		}
	}

	private void CloseNoClearModal(CardWheelControlFlags closeReason)
	{
		if ((state == State.AnimatingOut) || (state == State.Inactive))
		{
			return;
		}
		Utility.PlayAudioClip(AudioData.Instance.GameplayCardWheelClose);

		// Setting AnimatingOut first makes nested close calls made from OnClose handlers return
		// early.
		state = State.AnimatingOut;
		CloseReason = closeReason;
		foreach (Card card  in cards)
		{
			restoreCard(card);
			if (card.VisualContainer == this)
			{
				card.HighlightSelector.EnableFlags(HighlightStyleFlags.Targetable, false);
			}
		}
		// Snapshots are taken before raiseOnClose so handlers can read Cards and SelectedCards;
		// both are nulled again right after.
		resultCards = new List<Card>(cards);
		resultSelectedCards = new List<Card>(selectedCards);
		// Canvases changed for a card zoom or the settings menu are restored here in case the
		// wheel closes while that modal is still up.
		RestoreOverriddenCanvasSortingLayers();

		ModalStates.Instance.Changed -= OnModalStatesChanged;
		raiseOnClose();
		cards.Clear();
		resultCards = null;
		selectedCards.Clear();
		resultSelectedCards = null;

		sourceFilter = null;
		gameObject.SetActive(false);
		state = State.Inactive;
	}

	/// <summary>
	/// Callback from ModalStates when this wheel's modal state ends. It closes without clearing the
	/// modal, which is already ending.
	/// </summary>
	private void OnOverlayEnd()
	{
		switch (state)
		{
			case State.AnimatingIn:
			case State.Active:
				CloseNoClearModal(CardWheelControlFlags.Cancel);
				break;
			case State.Inactive:
				break;
			case State.AnimatingOut:
				break;
		}

		if (XDebug.Verify(ControllingPlayer != null))
		{
			ControllingPlayer.Hand.UpdateCastableHighlights();
		}
	}
	#endregion

	#region ICardContainer Implementation
	/// <summary>
	/// The wheel only holds cards visually; logical membership stays with another container.
	/// </summary>
	void ICardContainer.AddLogical(BaseCard card)
	{
		XDebug.LogError("CardWheel is not a logical contianer");
	}

	void ICardContainer.RemoveLogical(BaseCard card)
	{
		XDebug.LogError("CardWheel is not a logical contianer");
	}

	public Transform PlaceholderParent { get { return CardScroll.content; } }

	void ICardContainer.AddVisual(BaseCard card, int index)
	{
		if (XDebug.Verify(card.VisualContainer == this))
		{
			// The world position is kept, then rearrange animates the card to its slot.
			card.gameObject.transform.SetParent(CardScroll.content, true);
			rearrange();
		}
	}

	void ICardContainer.RemoveVisual(BaseCard card)
	{
		if (XDebug.Verify(card != null))
		{
			restoreCard(card);
			// The card is detached to the scene root while keeping its world position; the next
			// container is expected to reparent it.
			card.gameObject.transform.SetParent(null, true);
		}
	}

	/// <summary>
	/// Hover selection here only plays a sound; hover itself is driven by UpdateFromMousePosition.
	/// </summary>
	void ICardContainer.Select(BaseCard card, SelectionController selector)
	{
		Utility.PlayAudioClip(AudioData.Instance.GameplayCardHoverOn);
	}

	/// <summary>
	/// Returning false means the wheel offers no stepping to a next card.
	/// </summary>
	bool ICardContainer.SelectNext(int dir)
	{
		return false;
	}

	void ICardContainer.Unselect(BaseCard card, SelectionController selector)
	{
		Utility.PlayAudioClip(AudioData.Instance.GameplayCardHoverOff);
	}

	public void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca)
	{
		// Layout is looked up by the card's index in the list; a card not in the wheel passes -1
		// to CardScroll.
		CardScroll.GetCardPosition(cards.IndexOf(card as Card), out pos, out rot, out sca);
	}

	public void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca)
	{
		XDebug.Verify(placeholder.card != null);
		GetCardPosition(placeholder.card, out pos, out rot, out sca);
	}

	public int LogicalIndex(BaseCard card)
	{
		// Always -1, since the wheel never holds cards logically.
		return -1;
	}

	public int VisualIndex(BaseCard card)
	{
		return cards != null ? cards.IndexOf(card as Card) : -1;
	}

	public void Unzoom(BaseCard baseCard)
	{
		Card card = baseCard as Card;
		if (XDebug.Verify(card != null))
		{
			// When the card is unzoomed back onto the AboveOverlay layer, it is returned to the
			// CardWheel state, its shadows are restored and its placeholder is removed.
			card.Unzoom(Layers.AboveOverlay, false, () =>
			{
				card.SetState(CardState.CardWheel);
				card.SetCastsShadows(true);
				card.DestroyPlaceholder();
			});
		}
	}

	Transform ICardContainer.transform
	{
		get { return base.transform; }
	}
	#endregion

	/// <summary>
	/// Hands every card still visually owned by the wheel back to its logical container at its
	/// logical index (0 if it has none), or to no container when returnRest is false. It iterates
	/// over a copy so changes to cards during those calls do not disturb the loop. It does not
	/// change the wheel's state.
	/// </summary>
	public void RemoveAll(CardState returnState, bool returnSelected = true, bool returnRest = true)
	{
		if (cards != null)
		{
			var tempCards = new List<Card>(cards);
			foreach (Card card in tempCards)
			{
				if (card.VisualContainer == this)
				{
					card.SetState(returnState);
					if (returnRest)
					{
						var index = card.LogicalContainer != null ? card.LogicalContainer.LogicalIndex(card) : 0;
						card.SetVisualContainer(card.LogicalContainer, index);
					}
					else
					{
						card.SetVisualContainer(null, 0);
					}
				}
			}
			cards.Clear();
		}

		selectedCards.Clear();
	}

	#region Events
	public class SelectionEventArgs : System.EventArgs
	{
		public readonly CardWheelControlFlags SelectionControlFlags;

		public SelectionEventArgs(CardWheelControlFlags selectionControlFlags)
		{
			SelectionControlFlags = selectionControlFlags;
		}
	}

	private void raiseOnClose()
	{
		OnClose?.Invoke(this, new SelectionEventArgs(CloseReason));
		// Handlers are dropped after one call, so each Show needs fresh subscriptions.
		OnClose = null;
	}

	private void raiseOnAnimatedIn()
	{
		// OnAnimatedIn always reports the Cancel flag; receivers should not read meaning from it.
		OnAnimatedIn?.Invoke(this, new SelectionEventArgs(CardWheelControlFlags.Cancel));
		OnAnimatedIn = null;
	}
	#endregion

	#region Input
	/// <summary>
	/// Records a canvas's layer, sorting layer and camera before OnModalStatesChanged overrides
	/// them, so RestoreOverriddenCanvasSortingLayers can put them back.
	/// </summary>
	private struct OverriddenCanvasSortingLayer
	{
		#region Public Data
		public readonly Canvas   Canvas;
		public readonly int      OriginalSortingLayer;
		public readonly int      OriginalLayer;
		public readonly Camera   OriginalCamera;
		#endregion
		#region Constructor
		public OverriddenCanvasSortingLayer(Canvas canvas)
		{
			this.Canvas = canvas;

			OriginalLayer = canvas.gameObject.layer;
			OriginalSortingLayer = canvas.sortingLayerID;
			OriginalCamera       = canvas.worldCamera;
		}
		#endregion
	}
	private readonly List<OverriddenCanvasSortingLayer> OverriddenCanvasSortingLayers = new List<OverriddenCanvasSortingLayer>();

	private void OnPointerMove(Vector3 position)
	{
		if (state == State.Active && !rearranging)
		{
			UpdateFromMousePosition(position);
		}
	}

	private void UpdateFromMousePosition(Vector3 position)
	{
		// Hover moves the player's SelectionController to the card under the pointer; anything
		// else, including a card not in the wheel, clears it.
		Card newSelectedCard = getCardFromScreenPosition(position);
		if (newSelectedCard != null && cards.Contains(newSelectedCard))
		{
			SelectionController.TrySelect(newSelectedCard);
		}
		else
		{
			SelectionController.Clear();
		}
	}

	/// <summary>
	/// Casts a ray from the main camera through the current mouse position and keeps the nearest
	/// card hit. A nearer card outside the wheel sets the result to null, so it hides a wheel card
	/// behind it. With hits at 5 (foreign card) and 8 (wheel card), the result is null. Hits on
	/// non-card objects are skipped.
	/// </summary>
	private Card getCardFromScreenPosition(Vector3 position)
	{
		var hits = Physics.RaycastAll(Camera.main.ScreenPointToRay(Input.mousePosition), float.MaxValue);
		if (hits != null)
		{
			float minDistance = float.MaxValue;
			Card found = null;
			foreach (RaycastHit hit in hits)
			{
				Card card = hit.transform.GetComponentInParent<Card>();
				if (card != null)
				{
					// Mask out cards that aren't in the visual container
					if (VisualIndex(card) < 0)
					{
						card = null;
					}

					if (hit.distance < minDistance)
					{
						found    = card;
						minDistance = hit.distance;
					}
				}
			}
			return found;
		}

		return null;
	}

	private void Select(Card card)
	{
		if (!XDebug.Verify(VisualIndex(card) >= 0))
		{
			XDebug.Log("CardWheel.Select() card not in wheel: {0}", card);
			return;
		}

		// No duplicate check here; the Toggle path checks Contains before calling, and the Single
		// path clears first.
		selectedCards.Add(card);
		card.HighlightSelector.EnableFlags(HighlightStyleFlags.Targetable, true);
		Utility.PlayAudioClip(AudioData.Instance.GameplayCardSelectOn);

	}

	private void SelectAndRaise(Card card)
	{
		if (!XDebug.Verify(VisualIndex(card) >= 0))
		{
			XDebug.Log("CardWheel.SelectAndRaise() card not in wheel: {0}", card);
			return;
		}

		Select(card);
		RaiseSelectionAdded(card);
	}

	private void Unselect(Card card)
	{
		selectedCards.Remove(card);
		card.HighlightSelector.EnableFlags(HighlightStyleFlags.Targetable, false);
		Utility.PlayAudioClip(AudioData.Instance.GameplayCardSelectOff);
	}

	private void UnselectAndRaise(Card card)
	{
		Unselect(card);
		RaiseSelectionRemoved(card);
	}

	/// <summary>
	/// Unhighlights and empties the selection without raising any SelectionChanged event.
	/// </summary>
	private void Clear()
	{
		foreach (Card card in selectedCards)
		{
			card.HighlightSelector.EnableFlags(HighlightStyleFlags.Targetable, false);
		}
		selectedCards.Clear();
	}

	private void showError(string error)
	{
		ErrorText.Text = error;
		ErrorText.SetColor(ErrorTextColor);
		Color nextColor = ErrorTextColor;
		nextColor.a = 0f;
		// Holds full color for ErrorTextFadeDelaySec, then fades alpha to zero over
		// ErrorTextFadeSec, keeping the scale.
		AnimPath.Animate(ErrorText.gameObject, new AnimPath.Node(ErrorTextColor,
			ErrorText.transform.localScale, ErrorTextFadeDelaySec), new AnimPath.Node(nextColor,
			ErrorText.transform.localScale, ErrorTextFadeSec));
	}

	public void OnPointerClick(PointerEventData eventData)
	{
		if (cards == null)
		{
			return;
		}

		Card newSelectedCard = null;
		// A release that ends a drag of the strip is not treated as a click.
		if (!eventData.dragging)
		{
			newSelectedCard = getCardFromScreenPosition(eventData.position);
			if (newSelectedCard != null)
			{
				if (VisualIndex(newSelectedCard) < 0)
				{
					XDebug.Log("Clicked a card that isn't in the wheel.");
					return;
				}

				switch (TargetingMode)
				{
					case TargetingMode.None:
						TryDoubleClickZoom(eventData);
						break;

					case TargetingMode.Single:
						if (!TryDoubleClickZoom(eventData))
						{
							if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
							{
								// The previous selection is recorded before Clear. With more than
								// one card previously selected, listeners get a single Reset.
								// Otherwise they get Removed for the old card (if any) and then
								// Added for the new one. Clicking the already selected card
								// produces Removed then Added for that same card.
								bool cancelOld = selectedCards.Count > 1;
								var lastSelected = selectedCards.Count > 0 ? selectedCards[0] : null;
								string errorString;
								if (CanTarget == null || (errorString = CanTarget(newSelectedCard)) == null)
								{
									// this will clear out the rest
									Clear();

									Select(newSelectedCard);
									if (cancelOld)
									{
										// just raise selection if we had multiple in the selection
										RaiseSelectionReset();
									}
									else
									{
										if (lastSelected != null)
										{
											RaiseSelectionRemoved(lastSelected);
										}
										RaiseSelectionAdded(newSelectedCard);
									}
								}
								else if (errorString != null)
								{
									showError(errorString);
								}
							}
						}
						break;

					case TargetingMode.Toggle:
						// While a card zoom is open, toggling is skipped and the click is only
						// checked for a double-click.
						if (!ModalStates.Instance.IsActive(ModalState.CardZoom))
						{
							if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
							{
								if (selectedCards.Contains(newSelectedCard))
								{
									UnselectAndRaise(newSelectedCard);
								}
								else
								{
									string errorString;
									if (CanTarget == null || (errorString = CanTarget(newSelectedCard)) == null)
									{
										SelectAndRaise(newSelectedCard);
									}
									else
									{
										showError(errorString);
									}
								}
							}
							else
							{
								// With the UI disabled, the click is dropped, including the
								// double-click zoom check.
								break;
							}
						}

						TryDoubleClickZoom(eventData);
						break;
				}
			}
		}
	}
	/// <summary>
	/// Returns true when this click is the second of a double-click on a wheel card, zooming or
	/// unzooming it. A null card gives VisualIndex -1 and returns false.
	/// </summary>
	private bool TryDoubleClickZoom(PointerEventData eventData)
	{
		Card pressCard = getCardFromScreenPosition(eventData.position);
		if (VisualIndex(pressCard) >= 0)
		{
			float doubleClickTime = InputNormalizer.DoublePressTimeSensitivity;
			if (SelectionController.FrontPlayer.CheckDoubleClick(pressCard, doubleClickTime) == 2)
			{
				if (pressCard.CanBeZoomed())
				{
					pressCard.Zoom();
				}
				else if (pressCard.CanBeUnzoomed())
				{
					pressCard.Unzoom();
				}
				return true;
			}
		}
		return false;
	}

	public void OnPointerDown(PointerEventData eventData)
	{

	}

	public void OnPointerUp(PointerEventData eventData)
	{

	}

	/// <summary>
	/// The empty drag handlers let Unity's EventSystem treat this object as the drag target, so
	/// OnBeginDrag and OnEndDrag reach it.
	/// </summary>
	public void OnInitializePotentialDrag(PointerEventData eventData)
	{

	}

	public void OnBeginDrag(PointerEventData eventData)
	{
		// Update leaves the scroll velocity alone between these two calls.
		isDragging = true;
	}

	public void OnEndDrag(PointerEventData eventData)
	{
		isDragging = false;
	}

	public void OnDrag(PointerEventData eventData)
	{

	}

	private void RestoreOverriddenCanvasSortingLayers()
	{
		foreach (OverriddenCanvasSortingLayer pair in OverriddenCanvasSortingLayers)
		{
			Canvas canvas = pair.Canvas;
			canvas.sortingLayerID = pair.OriginalSortingLayer;
			canvas.gameObject.layer = pair.OriginalLayer;
			canvas.worldCamera = pair.OriginalCamera;
		}
		OverriddenCanvasSortingLayers.Clear();
	}

	/// <summary>
	/// Custom and LibraryZoom wheels stay open through a soft reset; every other type closes.
	/// </summary>
	public bool CloseOnSoftReset()
	{
		return CardWheelType != CardWheelType.Custom && CardWheelType != CardWheelType.LibraryZoom;
	}
	#endregion

	#region Variables
	/// <summary>
	/// While a card zoom or the settings menu is open, the wheel's canvases and hierarchy move to
	/// the Default layer and the main camera; they go back to AboveOverlay when it closes. After a
	/// CardZoom change, the hovered card is put back on AboveOverlay.
	/// </summary>
	private void OnModalStatesChanged(object sender, ModalStateChangedArgs args)
	{
		ModalState modalState = args.State;
		if (modalState == ModalState.CardZoom || modalState == ModalState.SettingsMenu)
		{
			if (args.Set)
			{
				// Change all canvases to the Default layer so cards become visible
				// and capable of receiving pointer events.
				var canvases = new HashSet<Canvas>();
				foreach (Canvas canvas in GetComponentsInChildren<Canvas>(true))
				{
					// Only canvases that sort on their own, root canvases and the background are
					// collected; the set keeps one entry per canvas.
					if (canvas.overrideSorting || canvas.isRootCanvas || canvas == backgroundCanvas)
						canvases.Add(canvas);
				}

				foreach (Canvas canvas in canvases)
				{
					OverriddenCanvasSortingLayers.Add(new OverriddenCanvasSortingLayer(canvas));

					// Save off original values and reset for after we're done zooming.
					canvas.gameObject.layer = Layers.Default;
					canvas.sortingLayerName = "Default";

					// Restore camera back to MainCamera
					canvas.worldCamera = Camera.main;
				}
				CcgUtil.SetLayerRecursively(gameObject, Layers.Default);
			}
			else
			{
				// This runs on any clear of these two modes, even if no override was recorded;
				// restoring an empty list is then a no-op.
				CcgUtil.SetLayerRecursively(gameObject, Layers.AboveOverlay);
				RestoreOverriddenCanvasSortingLayers();
			}
		}

		// Fix card layering after showing card zoom to be on top of other cards.
		if (args.State == ModalState.CardZoom)
		{
			// The card the SelectionController has selected is put back on the AboveOverlay layer.
			Card card = SelectionController.SelectedObject as Card;
			if (card != null)
			{
				card.SetLayer(Layers.AboveOverlay);
			}
		}
	}

	private void HideButtons()
	{
		if (XDebug.Verify(ButtonBackground != null))
		{
	 		ButtonBackground.gameObject.SetActive(false);
		}

		foreach (ProxyButton button in Buttons)
		{
			button.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Shows one button per flag in ControlFlags and refreshes each validated button's interactable
	/// state. The button background appears only if at least one flag is set. It runs once, when
	/// the intro finishes in checkReady.
	/// </summary>
	private void ShowButtons()
	{
		HideButtons();

		bool anyShown = false;
		var list = new List<ProxyButton>();
		if ((ControlFlags & CardWheelControlFlags.Ok) != 0)
		{
			list.Add(OkayButton);
			OnOkayValidatorChanged();
			anyShown = true;
		}
		if ((ControlFlags & CardWheelControlFlags.Custom0) != 0)
		{
			list.Add(Custom0Button);
			OnCustom0ValidatorChanged();
			anyShown = true;
		}
		if ((ControlFlags & CardWheelControlFlags.Custom1) != 0)
		{
			list.Add(Custom1Button);
			OnCustom1ValidatorChanged();
			anyShown = true;
		}
		if ((ControlFlags & CardWheelControlFlags.Custom2) != 0)
		{
			list.Add(Custom2Button);
			OnCustom2ValidatorChanged();
			anyShown = true;
		}
		if ((ControlFlags & CardWheelControlFlags.Cancel) != 0)
		{
			list.Add(CancelButton);
			anyShown = true;
		}

		if (anyShown)
		{
			if (XDebug.Verify(ButtonBackground != null))
			{
		 		ButtonBackground.gameObject.SetActive(true);
			}
		}

		for (int i = 0; i < list.Count; ++i)
		{
			list[i].gameObject.SetActive(true);
		}
	}

	public void OnOkayClicked()
	{
		if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
		{
			// The flag becomes CloseReason, which OnClose handlers use to tell which button closed
			// the wheel.
			Close(CardWheelControlFlags.Ok);
		}
	}

	public void OnCancelClicked()
	{
		if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
		{
			Cancel();
		}
	}

	public void OnCustom0Clicked()
	{
		if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
		{
			Close(CardWheelControlFlags.Custom0);
		}
	}

	public void OnCustom1Clicked()
	{
		if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
		{
			Close(CardWheelControlFlags.Custom1);
		}
	}

	public void OnCustom2Clicked()
	{
		if (ControllingPlayer != null && ControllingPlayer.IsUiEnabled)
		{
			Close(CardWheelControlFlags.Custom2);
		}
	}

	public void OnOkayValidatorChanged()
	{
		// The button is interactable only with an enabled UI and a validator that is null or
		// returns true. Callers must invoke this again whenever the validity changes.
		OkayButton.Instance.interactable =  ControllingPlayer != null && ControllingPlayer.IsUiEnabled &&  (IsOkayValid == null || IsOkayValid());
	}

	public void OnCustom0ValidatorChanged()
	{
		Custom0Button.Instance.interactable = ControllingPlayer != null && ControllingPlayer.IsUiEnabled && (IsCustom0Valid == null || IsCustom0Valid());
	}

	public void OnCustom1ValidatorChanged()
	{
		Custom1Button.Instance.interactable = ControllingPlayer != null && ControllingPlayer.IsUiEnabled && (IsCustom1Valid == null || IsCustom1Valid());
	}

	public void OnCustom2ValidatorChanged()
	{
		Custom2Button.Instance.interactable = ControllingPlayer != null && ControllingPlayer.IsUiEnabled && (IsCustom2Valid == null || IsCustom2Valid());
	}

	private void RaiseSelectionReset()
	{
		RaiseSelectionChanged(CardWheelSelectionChangedArgs.Reset());
	}

	private void RaiseSelectionRemoved(Card card)
	{
		// Selection events are suppressed entirely while the controlling player's UI is disabled.
		if (ControllingPlayer == null || !ControllingPlayer.IsUiEnabled)
		{
			return;
		}

		int cardIndex = VisualIndex(card);
		if (!XDebug.Verify(cardIndex >= 0))
		{
			XDebug.LogWarning("RaiseSelectionRemoved() invalid card index: {0}", cardIndex);
		}

		RaiseSelectionChanged(CardWheelSelectionChangedArgs.Remove(card, cardIndex));
	}

	private void RaiseSelectionAdded(Card card)
	{
		if (ControllingPlayer == null || !ControllingPlayer.IsUiEnabled)
		{
			return;
		}

		// A card not in the wheel is logged and no Added event is raised; the Removed path above
		// still raises with the index it found.
		int cardIndex = VisualIndex(card);
		if (!XDebug.Verify(cardIndex >= 0))
		{
			XDebug.LogWarning("RaiseSelectionAdded() invalid card index: {0}", cardIndex);
			return;
		}

		RaiseSelectionChanged(CardWheelSelectionChangedArgs.Add(card, cardIndex));
	}

	private void RaiseSelectionChanged(CardWheelSelectionChangedArgs args)
	{
		if (ControllingPlayer == null || !ControllingPlayer.IsUiEnabled)
		{
			return;
		}

		SelectionChanged?.Invoke(this, args);
	}
	#endregion
}
}

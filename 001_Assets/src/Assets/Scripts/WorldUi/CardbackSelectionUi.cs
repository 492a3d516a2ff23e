/*
 * Lets the player pick one part of a deck cardback, either its background or its trim, from a
 * scrolling list, and mark that part as a favorite. Show records which part is being edited and
 * rebuilds the list. The list always starts with a "none" entry, then unlocked cardbacks, then
 * locked ones that are not hidden. Each entry is the current cardback with only the edited part
 * replaced. Selecting an unlocked entry updates the preview and the favorite toggle. Flipping the
 * toggle sends a SetOptionMessage to the server, and the reply refreshes the toggle.
 */
using System;
using System.Collections.Generic;
using BrisaTec;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;
using Localization = BrisaTec.Ccg.Localization;

namespace BrisaTec.Ccg
{
	public class CardbackSelectionUi : MonoBehaviour
	{
		public CardbackScrollView ScrollView = null;
		public CardbackSlug CardbackSlugPrefab = null;
		public CardbackSlug PreviewSlug = null;
		public LerpToggleCanvasGroup FavoriteCanvasToggle = null;
		public XToggle FavoriteToggle = null;
		public Text FavoriteText = null;

		private List<CardbackSlug> cardbackSlugs = new List<CardbackSlug>();

		public DeckCardback SelectedCardback => currentCardback;
		private DeckCardback currentCardback;
		private CardbackType currentCardbackType;
		private bool started = false;

		/// <summary>
		/// The started flag makes this run once, because Show also calls it directly. That lets
		/// Show work before Unity has called Start itself.
		/// </summary>
		private void Start()
		{
			if (!started)
			{
				if (XDebug.Verify(ScrollView != null))
				{
					ScrollView.AutoSelectOnScroll = true;
					// cardbackSlugs is handed to the scroll view here and later searched in
					// initSlugs to find the current cardback's index.
					ScrollView.Init(cardbackSlugs);
					ScrollView.OnSelect += onSelect;
				}

				if (XDebug.Verify(FavoriteCanvasToggle != null))
				{
					FavoriteCanvasToggle.SetGameObjectActive(true);
				}

				started = true;
			}
		}

		public void SetSelectedCardback(DeckCardback cardback)
		{
			currentCardback = cardback;
			if (XDebug.Verify(PreviewSlug != null))
			{
				PreviewSlug.SetCardback(currentCardback);
			}
		}

		public void Update()
		{

		}

		/// <summary>
		/// Start must run before initSlugs so the scroll view is set up and onSelect is subscribed
		/// before slugs are added.
		/// </summary>
		public void Show(CardbackType selectionType)
		{
			Start();
			currentCardbackType = selectionType;
			initSlugs();
			gameObject.SetActive(true);
		}

		public void Hide()
		{
			gameObject.SetActive(false);
			// Slugs are cleared on hide, so every Show rebuilds them.
			ScrollView.Clear();
			if (XDebug.Verify(FavoriteCanvasToggle != null))
			{
				FavoriteCanvasToggle.IsOn = false;
			}
		}

		void SelectCardbackType(CardbackType type)
		{
			currentCardbackType = type;
			initSlugs();
		}

		/// <summary>
		/// Only the part named by currentCardbackType is replaced; the other part keeps its value
		/// from currentCardback.
		/// </summary>
		void addCardbackSlugToScrollView(GUID guid, bool unlocked)
		{
			CardbackSlug slug = ScrollView.AddSlug(CardbackSlugPrefab);
			if(XDebug.Verify(slug != null))
			{
				var newCardback = currentCardback;
				switch (currentCardbackType)
				{
					case CardbackType.Background:
						newCardback.CardbackBackground = guid;
						break;
					case CardbackType.Trim:
						newCardback.CardbackTrim = guid;
						break;
				}

				slug.Init(newCardback, unlocked);
			}
		}

		void updateFavoriteButtonState()
		{
			// fav is true when the edited part equals the same part of the player's favorite
			// cardback.
			bool fav = (currentCardbackType == CardbackType.Background && currentCardback.CardbackBackground == ClientController.Instance.FavoriteCardback.CardbackBackground) ||
				(currentCardbackType == CardbackType.Trim && currentCardback.CardbackTrim == ClientController.Instance.FavoriteCardback.CardbackTrim);

			// showFavorite is false only when fav is true and the edited part is GUID.Invalid.
			// Example: favorite background is Invalid and the "none" background is selected, so
			// fav is true, showFavorite is false and the toggle group is switched off.
			bool showFavorite = !fav || (currentCardbackType == CardbackType.Background && currentCardback.CardbackBackground != GUID.Invalid) || (currentCardbackType == CardbackType.Trim && currentCardback.CardbackTrim != GUID.Invalid);

			if (XDebug.Verify(FavoriteCanvasToggle != null))
			{
				FavoriteCanvasToggle.SetGameObjectActive(true);
				FavoriteCanvasToggle.IsOn = showFavorite;
			}

			if (showFavorite)
			{
				if (XDebug.Verify(FavoriteToggle != null))
				{
					// The listener is detached while isOn is set, so that refreshing the display
					// does not reach onCardbackFavoriteToggle and send a message.
					FavoriteToggle.onValueChanged.RemoveListener(onCardbackFavoriteToggle);
					FavoriteToggle.isOn = fav;
					FavoriteToggle.onValueChanged.AddListener(onCardbackFavoriteToggle);
				}
			}

			if (currentCardbackType == CardbackType.Background)
			{
				FavoriteText.VerifySetText(Localization.Get("FavoriteCardbackMaterial"));
			}
			else if (currentCardbackType == CardbackType.Trim)
			{
				FavoriteText.VerifySetText(Localization.Get("FavoriteCardbackTrim"));
			}
		}

		void onCardbackFavoriteToggle(bool value)
		{
			// The toggle stays locked until the server's reply reaches the handler below, which
			// unlocks it and refreshes the favorite state.
			FavoriteToggle.interactable = false;
			ulong tag = ClientController.Instance.RegisterMessageHandler(this, (umsg, tok) =>
			{
				FavoriteToggle.interactable = true;
				var optionsMessage = umsg as SetOptionMessage;
				if (XDebug.Verify(optionsMessage != null))
				{
					if (XDebug.Verify(!string.IsNullOrEmpty(optionsMessage.Option)))
					{
						if (XDebug.Verify(string.Compare(optionsMessage.Option, "favcardbackmaterial") == 0 || string.Compare(optionsMessage.Option, "favcardbacktrim") == 0))
						{
							updateFavoriteButtonState();
						}
					}
				}
			});

			if (!ClientController.Instance.IsStandAlone)
			{
				switch (currentCardbackType)
				{
					case CardbackType.Background:
						// Unchecking sends GUID.Invalid, which clears the favorite for that part.
						var bg = value ? currentCardback.CardbackBackground : GUID.Invalid;
						ClientController.Instance.Send(new SetOptionMessage(tag, "favcardbackmaterial", (long)bg.value));
						break;
					case CardbackType.Trim:
						var trim = value ? currentCardback.CardbackTrim : GUID.Invalid;
						ClientController.Instance.Send(new SetOptionMessage(tag, "favcardbacktrim", (long)trim.value));
						break;
				}
			}
		}

		/// <summary>
		/// Unlocked cardbacks are listed even when marked Hidden.
		/// </summary>
		public static List<GUID> GetVisibleUnlockedCardbacks(CardbackType type)
		{
			var list = new List<GUID>();
			var cardbacks = WorldDatabase.Instance.GetCardbacks();
			foreach (var cardback in cardbacks)
			{
				if(cardback.Type == type && ClientController.Instance.PlayerData.UnlockedCardbacks.Contains(cardback.Guid))
				{
					list.Add(cardback.Guid);
				}
			}

			return list;
		}

		/// <summary>
		/// Locked cardbacks are listed only when they are not Hidden, so hidden ones appear only
		/// after they are unlocked.
		/// </summary>
		public static List<GUID> GetVisibleLockedCardbacks(CardbackType type)
		{
			var list = new List<GUID>();
			var cardbacks = WorldDatabase.Instance.GetCardbacks();
			foreach (var cardback in cardbacks)
			{
				if (cardback.Type == type && !cardback.Hidden && !ClientController.Instance.PlayerData.UnlockedCardbacks.Contains(cardback.Guid))
				{
					list.Add(cardback.Guid);
				}
			}

			return list;
		}

		private void initSlugs(bool scrollToCurrent = true)
		{
			ScrollView.Clear();

			// The first slug sets the edited part to GUID.Invalid and is always unlocked, which
			// gives a "none" choice.
			CardbackSlug slug = ScrollView.AddSlug(CardbackSlugPrefab);
			if (XDebug.Verify(slug != null))
			{
				var newCardback = currentCardback;
				switch (currentCardbackType)
				{
					case CardbackType.Background:
						newCardback.CardbackBackground = GUID.Invalid;
						break;
					case CardbackType.Trim:
						newCardback.CardbackTrim = GUID.Invalid;
						break;
				}

				slug.Init(newCardback, true);
			}


			// The set drops any guid that appears more than once. Unlocked entries are added
			// first, so they come before locked ones.
			var usedGuidIndex = new HashSet<GUID>();
			foreach (var guid in GetVisibleUnlockedCardbacks(currentCardbackType))
			{
				if (!usedGuidIndex.Contains(guid))
				{
					usedGuidIndex.Add(guid);
					addCardbackSlugToScrollView(guid, true);
				}
			}

			foreach (var guid in GetVisibleLockedCardbacks(currentCardbackType))
			{
				if (!usedGuidIndex.Contains(guid))
				{
					usedGuidIndex.Add(guid);
					addCardbackSlugToScrollView(guid, false);
				}
			}

			var currentCardbackSlugIndex = cardbackSlugs.FindIndex((entry) => entry.Cardback.Equals(currentCardback));
			ScrollView.Show(true);
			// If no slug in cardbackSlugs equals currentCardback, FindIndex returns -1 and the
			// view does not snap.
			if (scrollToCurrent && currentCardbackSlugIndex >= 0)
			{
				ScrollView.SnapTo(currentCardbackSlugIndex);
			}
		}

		private void onSelect()
		{
			var currentSlug = ScrollView.CurrentSlug;
			// Landing on a locked slug keeps the previous cardback, so the preview and favorite
			// state stay unchanged.
			if (currentSlug != null && !currentSlug.IsLocked)
			{
				currentCardback = currentSlug.Cardback;
				updateFavoriteButtonState();
				if (XDebug.Verify(PreviewSlug != null))
				{
					PreviewSlug.SetCardback(currentSlug.Cardback);
				}
			}
		}
	}

	/// <summary>
	/// A single cardback entry in the scroll view. It also serves as the preview, where only
	/// SetCardback is used.
	/// </summary>
	public class CardbackSlug : MonoBehaviour, ISlug
	{
		SlugState _State = SlugState.Normal;
		public SlugState State { get => _State; set { _State = value; onUpdateState(); } }

		bool _Selected = false;
		public bool Selected { get => _Selected; set { _Selected = value; onUpdateState(); } }

		bool _Invalid = false;
		public bool Invalid { get => _Invalid; set { _Invalid = value; onUpdateState(); } }

		public GameObject GameObject => gameObject;
		public Transform Transform => transform;

		public DeckCardback Cardback;
		public Renderer Art = null;
		public GameObject Lock = null;
		public bool IsLocked = false;

		void onUpdateState()
		{

		}

		/// <summary>
		/// The lock icon is applied again here for slugs whose IsLocked was set before Start ran. A
		/// missing Lock object is allowed.
		/// </summary>
		public void Start()
		{
			if(Lock != null)
			{
				Lock.SetActive(IsLocked);
			}
		}

		/// <summary>
		/// unlocked is inverted into IsLocked. Art falls back to a Renderer on the same object when
		/// none is assigned.
		/// </summary>
		public void Init(DeckCardback cardback, bool unlocked)
		{
			Cardback = cardback; 
			IsLocked = !unlocked;
			if (Art == null)
			{
				Art = GetComponent<Renderer>();
			}

			CardUtil.SetupCardback(cardback, Art);
			if (XDebug.Verify(Lock != null))
			{
				Lock.SetActive(IsLocked);
			}
		}

		/// <summary>
		/// The lock state is left unchanged here, so the preview slug keeps whatever lock state it
		/// already had.
		/// </summary>
		public void SetCardback(DeckCardback cardback)
		{
			Cardback = cardback;
			CardUtil.SetupCardback(cardback, Art);
		}

		public void OnPointerClick(UnityEngine.EventSystems.PointerEventData eventData)
		{

		}
	}
}

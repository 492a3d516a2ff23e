using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{

public class DeckManager : XBandPanel<DeckManager>
{
	public DeckEditorUi DeckEditor;
	public DeckManagerScrollView DeckManagerScrollView;
	public CanvasGroup CanvasGroup;
	public ProxyButton SelectButton;
	public ProxyButton NewButton;
	public ProxyButton CopyButton;
	public ProxyButton EditButton;
	public ProxyButton DeleteButton;
	public ProxyButton PracticeButton;
	public Text DeckStats;
	public Button DeckStatsButton;
	public Material LegalDeckArtMaterial;
	public Material InvalidDeckArtMaterial;
	public Color LegalDeckNameColor;
	public Color InvalidDeckNameColor;
	public DeckSlug DeckSlugPrefab;
	public DeckSlug FeaturedDeckSlugPrefab;
	public DeckStatsDialog DeckStatsDialogPrefab;
	public MObject SelectSound;
	public XButton SortButton;

	private bool initialized = false;
	List<DeckSlug> deckSlugs = new List<DeckSlug>();
	private const string errorRetrievingDecklist = "Error retrieving decklist.";
	private bool isButtonPanelInteractable = true;
	private bool isRefreshingDecks = false;

	/// <summary>
	/// Refreshes decks while updating all relevant UI.  Any code path ending in a call to
	/// onRefreshDecks() should have regular, automatic, frequent UI updates.
	/// </summary>
	private void refreshDecks()
	{
		isRefreshingDecks = true;
		updateButtonsInteractable();  // This may turn "New" and "Copy" off

		// Refresh decklist yields same results as refreshCollection() at the moment, but we use
		// it anyway for semantic reasons.
		GlobalSingleton<ClientController>.Instance.RetrieveDecklist(delegate(DeckList deckList) { onGetDecks(); } );
	}

	public bool Visible { get { return this.gameObject.activeSelf; } }

	//////////////////////////////////////////////////////////////////////////////////////////////////////
	private void init()
	{
		if (!initialized)
		{
			if (XDebug.Verify(DeckManagerScrollView != null)) {
				DeckManagerScrollView.AutoSelectOnScroll = false;
				DeckManagerScrollView.OnCurrentChanged += onCurrentDeckChanged;
				DeckManagerScrollView.Init(deckSlugs);
			}

			ProxyButton.VerifySetButtonClickHandler(SelectButton, onClickSelectButton);
			ProxyButton.VerifySetButtonClickHandler(EditButton, onClickEditButton);
			ProxyButton.VerifySetButtonClickHandler(DeleteButton, onClickDeleteButton);
			ProxyButton.VerifySetButtonClickHandler(PracticeButton, onClickPracticeButton);
			if (XDebug.Verify(SortButton != null))
			{
				SortButton.SetClickAction(onClickSortButton);
				SortButton.SetText(GetDeckSortModeLabel(GlobalSingleton<ClientController>.Instance.DeckManagerSort));
			}

			if (XDebug.Verify(NewButton != null))
			{
				NewButton.SetButtonClickHandler(onClickNewButton);
				NewButton.Instance.IsTooltipShownWhenNotInteractable = true;
			}
			if (XDebug.Verify(CopyButton != null))
			{
				CopyButton.SetButtonClickHandler(onClickCopyButton);
				CopyButton.Instance.IsTooltipShownWhenNotInteractable = true;
			}

			updateButtonsInteractable();
			initialized = true;
		}
	}

	private string getNewAndCopyButtonInteractableError()
	{
		var decks = GlobalSingleton<ClientController>.Instance.DeckDigests;
		if (isRefreshingDecks || decks == null || !isButtonPanelInteractable)
		{
			// These errors are too transient to display a tooltip, and the tooltip would obscure
			// the fact that the editor is being loaded and the buttons aren't functional.
			return string.Empty;
		}

		if (decks.Count >= 100)
			return "MaxDecksReached";

		return null;  // No error!
	}

	private void updateButtonsInteractable()
	{
		// Update the New and Copy buttons
		string newAndCopyInteractableError = getNewAndCopyButtonInteractableError();
		string buttonTooltip = string.IsNullOrEmpty(newAndCopyInteractableError) ? null : newAndCopyInteractableError;
		if (NewButton != null)
			NewButton.Tooltip = buttonTooltip;
		if (CopyButton != null)
			CopyButton.Tooltip = buttonTooltip;

		bool interactable = isButtonPanelInteractable && !isRefreshingDecks;
		DBID equippedDeck = GlobalSingleton<ClientController>.Instance.EquippedDigest != null ? GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid : DBID.Invalid;
		bool isCurrentDeckEquipped = false;
		bool isCurrentDeckUsable = false;
		bool isFeatured = false;
		DeckSlug slug = DeckManagerScrollView.CurrentSlug;
		string statsDesc = "";
		if (slug != null)
		{
			isCurrentDeckEquipped = slug.Dbid == equippedDeck;
			isCurrentDeckUsable = GlobalSingleton<ClientController>.Instance.IsDeckUsable(slug.Dbid);
			var deck = GlobalSingleton<ClientController>.Instance.DeckList.Get(slug.Dbid);
			if (deck != null) {
				isFeatured = deck.IsFeatured;

				if (isFeatured) {
					statsDesc = Localization.Get("DeckManager_Featured");
				} else {
					statsDesc = deck.StatsDesc;
				}
			}
		}

		if (XDebug.Verify(DeckStats != null))
		{
			DeckStats.text = statsDesc;

			if (XDebug.Verify(DeckStatsButton != null))
			{
				DeckStatsButton.interactable = !string.IsNullOrEmpty(statsDesc);
				DeckStatsButton.onClick.RemoveAllListeners();
				DeckStatsButton.onClick.AddListener(onClickDeckStatsButton);
			}
		}

		ProxyButton.VerifySetButtonText(EditButton, isFeatured ? "DeckManager_View" : "DeckManager_Edit");
		ProxyButton.VerifySetButtonInteractable(NewButton, interactable && newAndCopyInteractableError == null);
		ProxyButton.VerifySetButtonInteractable(CopyButton, interactable && newAndCopyInteractableError == null);
		ProxyButton.VerifySetButtonInteractable(SelectButton, interactable && deckSlugs.Count > 0 && !isCurrentDeckEquipped && isCurrentDeckUsable && !GlobalSingleton<ClientController>.Instance.IsMob);
		ProxyButton.VerifySetButtonInteractable(EditButton, interactable && deckSlugs.Count > 0);
		ProxyButton.VerifySetButtonInteractable(DeleteButton, interactable && deckSlugs.Count > 0 && !GlobalSingleton<ClientController>.Instance.IsMob && !isFeatured);
		ProxyButton.VerifySetButtonInteractable(PracticeButton, interactable && deckSlugs.Count > 0 && equippedDeck != DBID.Invalid && isCurrentDeckUsable);
	}

	private void onGetDecks()
	{
		isRefreshingDecks = false;

		if (deckSlugs.Count > 0)
			updateSlugs();
		else
			initSlugs();

		DeckManagerScrollView.Show(true);

		DBID selectedDeck = DBID.Invalid;
		if (GlobalSingleton<ClientController>.Instance.HasDigest(GlobalSingleton<ClientController>.Instance.LastEditedDeck))
			selectedDeck = GlobalSingleton<ClientController>.Instance.LastEditedDeck;
		else if (GlobalSingleton<ClientController>.Instance.EquippedDigest != null)
			selectedDeck = GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid;

		if (deckSlugs.Count > 0)
		{
			int initialSlugIndex = XMath.Max(0, deckSlugs.FindIndex(ii => ii.Dbid == selectedDeck));
			DeckManagerScrollView.Select(initialSlugIndex, false);
		}

		updateButtonsInteractable();
	}

	/// <summary>
	/// Creates a suitable deck slug for each deck in DeckList.
	/// </summary>
	private void initSlugs()
	{
		if (!XDebug.Verify(DeckManagerScrollView != null)) return;

		DeckManagerScrollView.Clear();

		DeckList deckList = GlobalSingleton<ClientController>.Instance.DeckList;
		if (!XDebug.Verify(deckList != null))
		{
			fatalError(errorRetrievingDecklist);
			return;
		}

		foreach (Deck deck in deckList.Decks)
		{
			if ((deck.Flags & DeckFlags.Featured) == 0 || GlobalSingleton<ClientController>.Instance.DisplayFeaturedDecks)
				addDeck(deck);
		}
		sortDecks(callSnapNow: true);
	}

	/// <summary>
	/// Updates a slug to reflect user's changes to a deck.
	/// </summary>
	private void updateSlug(DeckSlug slug, Deck deck)
	{
		var digest = deck.GetDigest();
		var art = digest.Art != GUID.Invalid ? digest.Art : Globals.NewDeckArt;
		var legal = GlobalSingleton<ClientController>.Instance.IsMob || digest.IsStandardLegal && !digest.IsPhantom;
		var artMaterial = legal ? LegalDeckArtMaterial : InvalidDeckArtMaterial;
		var nameColor = legal ? LegalDeckNameColor : InvalidDeckNameColor;
		slug.Init(this, digest.Dbid, digest.Name, nameColor, art, artMaterial, digest.PathCard, digest.PowerCard, digest.CardColorFlags);
		slug.Invalid = !legal;
		slug.Selected = GlobalSingleton<ClientController>.Instance.EquippedDigest != null && digest.Dbid == GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid;
		slug.LastModified = deck.LastModified;
		slug.LastUsed = deck.LastUsed;
		slug.DeckFlags = deck.Flags;
	}

	/// <summary>
	/// Adds or updates slugs for each deck in DeckList, and deletes slugs with decks that no
	/// longer exist.
	/// </summary>
	private void updateSlugs()
	{
		DeckList deckList = GlobalSingleton<ClientController>.Instance.DeckList;
		if (!XDebug.Verify(deckList != null))
		{
			fatalError(errorRetrievingDecklist);
			return;
		}

		// Update existing digests, and add new digests
		foreach (Deck deck in deckList.Decks)
		{
			DeckSlug slug = deckSlugs.Find(ii => ii.Dbid == deck.Dbid);
			if (slug == null)
				addDeck(deck);
			else
				updateSlug(slug, deck);
		}

		// Delete digests not in DeckList
		for (int ii = deckSlugs.Count - 1; ii >= 0; --ii)
		{
			DeckSlug slug = deckSlugs[ii];
			if (!deckList.HasDeck(slug.Dbid))
				DeckManagerScrollView.RemoveSlug(ii); // will remove it from deckSlugs
		}

		sortDecks(callSnapNow: true);
	}

	public override void Show(bool immediate = false, object param = null)
	{
		init();
		CanvasGroup.interactable = true;
		DeckManagerScrollView.Interactable = true;

		if (PanelHidden)
			DeckManagerScrollView.Clear();

		refreshDecks();
		base.Show(immediate, param);

		TooltipManager<UITooltip>.Clear();
		enableButtonPanel(true, true);
	}

	public override void Hide(bool immediate = false)
	{
		CanvasGroup.interactable = false;
		DeckManagerScrollView.Interactable = false;
		base.Hide(immediate);
	}

	/// <summary>
	/// Sorting options for deck manager UI.  Note the "last" enum value denotes an invalid value.
	/// </summary>
	public enum DeckSortMode
	{
		/// <summary>The default sort or sorting off</summary>
		LastPlayed,
		LastModified,
		Name,
		Last
	}

	private static string GetDeckSortModeLabel(DeckSortMode deckSortMode)
	{
		switch (deckSortMode)
		{
			case DeckSortMode.LastModified: return Localization.Get("DeckManagerSort_LastModified");
			case DeckSortMode.LastPlayed: return Localization.Get("DeckManagerSort_LastPlayed");
			case DeckSortMode.Name: return Localization.Get("DeckManagerSort_Name");
		}
		XDebug.LogWarning($"Unsupported deck manager sort {deckSortMode}.");
		return "??";
	}

	private void onClickSortButton()
	{
		var deckSortMode = GlobalSingleton<ClientController>.Instance.DeckManagerSort;

		// Advance to the next mode
		deckSortMode = (DeckSortMode)((int)(deckSortMode + 1) % (int)DeckSortMode.Last);

		GlobalSingleton<ClientController>.Instance.DeckManagerSort = deckSortMode;
		sortDecks(callSnapNow: false);

		SortButton?.SetText(GetDeckSortModeLabel(deckSortMode));
	}

	/// <summary>
	/// Sorts all of the deck slugs in the deck list, cycling between various sort orders.
	/// </summary>
	private void sortDecks(bool callSnapNow)
	{
		// sortDecks() may be called while we don't have keyboard focus, e.g., coming back from the deck editor scene.
		// Record which slug we've got keyboard focus on now, then after the sort complete select the slug we recorded
		// again at the end.  The user's selection will not change, but the scrollview will now reflect that.
		var currentDeckSlug = DeckManagerScrollView.CurrentSlug;

		switch (GlobalSingleton<ClientController>.Instance.DeckManagerSort)
		{
			case DeckSortMode.LastModified:
				deckSlugs.Sort(delegate(DeckSlug x, DeckSlug y) {
					if (x.IsFeatured != y.IsFeatured)
						return -x.IsFeatured.CompareTo(y.IsFeatured);
					if (x.LastModified != y.LastModified)
						return -x.LastModified.CompareTo(y.LastModified);
					return x.DeckName.CompareTo(y.DeckName);
				});
				break;
			case DeckSortMode.LastPlayed:
				deckSlugs.Sort(delegate(DeckSlug x, DeckSlug y) {
					if (x.IsFeatured != y.IsFeatured)
						return -x.IsFeatured.CompareTo(y.IsFeatured);
					if (x.LastUsed != y.LastUsed)
						return -x.LastUsed.CompareTo(y.LastUsed);
					if (x.LastModified != y.LastModified)
						return -x.LastModified.CompareTo(y.LastModified);
					return x.DeckName.CompareTo(y.DeckName);
				});
				break;
			case DeckSortMode.Name:
				deckSlugs.Sort(delegate(DeckSlug x, DeckSlug y) {
					if (x.IsFeatured != y.IsFeatured)
						return -x.IsFeatured.CompareTo(y.IsFeatured);
					return x.DeckName.CompareTo(y.DeckName);
				});
				break;
		}

		// Move slug game objects to match
		DeckManagerScrollView.RefreshSlugs(callSnapNow);

		if (currentDeckSlug != null)
		{
			// Select the already-selected deck slug again, but from the new location in the collection.
			// This works around a bug where the first deck manager slug becomes selected after coming
			// back from the deck editor even though the last selected slug is the one with keyboard focus.
			int sortedSlugIndex = deckSlugs.FindIndex(ii => ii.Dbid == currentDeckSlug.Dbid);
			if (sortedSlugIndex >= 0)
				DeckManagerScrollView.Select(sortedSlugIndex, callSnapNow);
		}
	}

	private void ShowDeckEditor(Deck deck)
	{
		GlobalSingleton<ClientController>.Instance.LastEditedDeck = deck.Dbid;

		if (DeckEditor != null)
		{
			DeckEditor.Show(deck);
		}
		else
		{
			GlobalSingleton<ClientController>.Instance.PushScene("MainMenu2", "DeckSelect");
			var editorSettings = new EditorSettings();
			editorSettings.ResetToDefault();
			editorSettings.Deck = deck;
			if (deck.IsFeatured)
				editorSettings.Flags |= EditorSettings.EFlags.Readonly;
			GlobalSingleton<ClientController>.Instance.ShowEditor(editorSettings);
		}
	}

	private DeckSlug addDeck(Deck deck)
	{
		DeckSlug prefab = deck.IsFeatured ? FeaturedDeckSlugPrefab : DeckSlugPrefab;
		var slug = DeckManagerScrollView.InsertSlug(prefab, 0);
		updateSlug(slug, deck);
		return slug;
	}

	private void onCurrentDeckChanged()
	{
		updateButtonsInteractable();
	}

	private void onClickSelectButton()
	{
		int index = DeckManagerScrollView.Current;
		if (!XDebug.Verify(index >= 0 && index < deckSlugs.Count))
		{
			errorDialog("Invalid deck index", false);
			return;
		}

		selectDeck(deckSlugs[index], index);
	}

	/// <summary>
	/// Marks a deck as the active deck.
	/// </summary>
	/// <returns>True if the deck is selected, or false on an error.</returns>
	private bool selectDeck(DeckSlug slug, int index)
	{
		if (!CanvasGroup.interactable)
			return false;

		// Verify passed index matches dbid of slug.
		DBID deckDbid = deckSlugs[index].Dbid;
		DeckDigest digest = GlobalSingleton<ClientController>.Instance.DeckDigests.Find(ii => ii.Dbid == deckDbid);
		if (!XDebug.Verify(digest != null))
			return false;

		// Equip deck
		if (!digest.IsEquippable) return false;
		if (GlobalSingleton<ClientController>.Instance.EquippedDigest != null && GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid == deckDbid) return false;
		GlobalSingleton<ClientController>.Instance.SetEquippedDeck(deckDbid);

		// Update badges
		DBID selectedDeck = GlobalSingleton<ClientController>.Instance.EquippedDigest != null ? GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid : DBID.Invalid;
		int selectedIndex = deckSlugs.FindIndex(ii => ii.Dbid == selectedDeck);
		if (selectedIndex >= 0)
			DeckManagerScrollView.Select(selectedIndex, false);

		foreach (DeckSlug ii in deckSlugs)
			ii.Selected = (GlobalSingleton<ClientController>.Instance.EquippedDigest != null && ii.Dbid == GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid);

		SelectSound?.Play2D();

		updateButtonsInteractable();
		return true;
	}

	private void onClickNewButton()
	{
		if (XDebug.Verify(CanvasGroup != null))
		{
			if (!CanvasGroup.interactable) return;

			if (!XDebug.Verify(ArtDatabase.Instance.ContainsFraming(Globals.NewDeckArt),
							   "Missing new deck art in DeckArtDatabase"))
			{
				errorDialog("Unable to find new deck art in DeckArtDatabase.", false);
				return;
			}

			// Determine a name for the new deck
			int index = XMath.Clamp(DeckManagerScrollView.Current + 1, 0, deckSlugs.Count);
			string name = Localization.Get("New Deck");
			var digests = GlobalSingleton<ClientController>.Instance.DeckDigests;
			if (XDebug.Verify(digests != null))
			{
				var names = new HashSet<string>();
				foreach (DeckDigest ii in digests)
					names.Add(ii.Name);

				int number = 1;
				while (names.Contains(name))
				{
					++number;
					name = Localization.GetFormatted("New Deck Number", number);  // e.g., "New Deck 2"
				}
			}

			// Create deck
			Deck deck = GlobalSingleton<ClientController>.Instance.CreateDeck(name);
			if (!XDebug.Verify(deck != null))
			{
				errorDialog("Failed to create deck.", false);
				return;
			}
			deck.Cardback = GlobalSingleton<ClientController>.Instance.FavoriteCardback;

			// Insert deck slug
			DeckSlug prefab = deck.IsFeatured ? FeaturedDeckSlugPrefab : DeckSlugPrefab;
			var slug = DeckManagerScrollView.InsertSlug(prefab, index);
			if (!XDebug.Verify(slug != null))
			{
				errorDialog("Failed to add deck to scroll view.", false);
				return;
			}
			slug.Init(this, deck.Dbid, deck.Name, LegalDeckNameColor, Globals.NewDeckArt, LegalDeckArtMaterial, deck.PathPlayerModifier, deck.PowerPlayerModifier, deck.CardColorFlags);
			DeckManagerScrollView.SnapTo(index);

			// Load data & transition
			enable(false);
			GlobalSingleton<ClientController>.Instance.RetrieveCollection();  // Fetch the collection in non-blocking way
			DeckManagerScrollView.DoNewAnimation(index, () => { showEditor(deck); });
		}
	}

	private void onClickCopyButton()
	{
		if (deckSlugs.Count <= 0) return;

		if (XDebug.Verify(CanvasGroup != null && DeckManagerScrollView.Current < deckSlugs.Count))
		{
			if (!CanvasGroup.interactable) return;

			int originalIndex = DeckManagerScrollView.Current;
			if (!XDebug.Verify(originalIndex >= 0 && originalIndex < deckSlugs.Count))
			{
				errorDialog("Invalid deck index", false);
				return;
			}
			DeckSlug original = deckSlugs[originalIndex];
			if (!XDebug.Verify(original != null && original.Dbid != DBID.Invalid))
			{
				errorDialog("Failed to copy deck", false);
				return;
			}

			string name = copyDeckName(original.DeckName);

			// Clone deck slug
			int index;
			var copy = DeckManagerScrollView.CopySlug(DeckSlugPrefab, originalIndex, out index);
			if (!XDebug.Verify(copy != null && index >= 0))
			{
				errorDialog("Failed to copy deck", false);
				return;
			}
			copy.Init(this, DBID.Invalid, name, original.NameColor, original.DeckArt, original.ArtMaterial, original.PathCard, original.PowerCard, original.CardColorFlags);

			// Load data & transition
			enable(false);
			GlobalSingleton<ClientController>.Instance.RetrieveCollection();  // Fetch the collection in non-blocking way
			GlobalSingleton<ClientController>.Instance.RetrieveDeck(original.Dbid);  // Fetch the original deck in non-blocking way
			copy.transform.localPosition = original.transform.localPosition + new Vector3(0, 0, -10.0f);
			copy.transform.localScale = original.transform.localScale;
			DeckManagerScrollView.DoCopyAnimation(originalIndex, () => { copyDeck(original.Dbid, name); });
		}
	}

	/// <summary>
	/// Copies the deck, opening a card editor with the cards and slots ready for editing.
	/// </summary>
	private void copyDeck(DBID deckId, string name)
	{
		if (!XDebug.Verify(deckId != DBID.Invalid))
		{
			errorDialog("Error copying deck.", false);
			return;
		}

		StartCoroutine(waitForLoad(deckId, delegate {
			Hide();

			Deck deck = GlobalSingleton<ClientController>.Instance.GetDeck(deckId);
			if (!XDebug.Verify(deck != null))
			{
				errorDialog("Error retrieving deck or collection", false);
				Show();
				return;
			}
			Deck copy = deck.Clone(DBID.Invalid);
			copy.Name = name;
			copy.Flags &= ~DeckFlags.Featured;
			ShowDeckEditor(copy);
		}, delegate { Show(); } ));
	}

	private void editDeck(DeckSlug slug, int index)
	{
		if (!CanvasGroup.interactable) return;

		// Load data & transition
		enable(false);
		GlobalSingleton<ClientController>.Instance.RetrieveCollection();  // Fetch the collection in non-blocking way
		GlobalSingleton<ClientController>.Instance.RetrieveDeck(slug.Dbid);  // Fetch the deck in non-blocking way
		DeckManagerScrollView.DoEditAnimation(index, () => { showEditor(slug.Dbid); });
	}

	/// <summary>
	/// Selects or edits the deck slug that was clicked.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData, DeckSlug slug)
	{
		if (slug != null && slug.Dbid != DBID.Invalid)
		{
			int index = deckSlugs.FindIndex(ii => ii == slug); // Note the index in deckSlugs is the same as in the scroll view
			if (index >= 0)
			{
				int currentIndex = DeckManagerScrollView.Current;
				if (index == currentIndex)
				{
					if (eventData.clickCount > 1) {
						editDeck(slug, index);
					} else {
						selectDeck(slug, index);
					}
				}
				else
				{
					DeckManagerScrollView.Select(index, false);
				}
			}
		}
	}

	private void onClickEditButton()
	{
		if (deckSlugs.Count <= 0) return;

		if (!CanvasGroup.interactable) return;

		int index = DeckManagerScrollView.Current;
		if (!XDebug.Verify(index >= 0 && index < deckSlugs.Count))
		{
			errorDialog("Invalid deck index", false);
			return;
		}
		DeckSlug slug = deckSlugs[index];
		if (!XDebug.Verify(slug != null && slug.Dbid != DBID.Invalid))
		{
			errorDialog("Null deck", false);
			return;
		}

		editDeck(slug, index);
	}

	private void onClickDeleteButton()
	{
		if (deckSlugs.Count <= 0) return;

		int index = DeckManagerScrollView.Current;
		if (!XDebug.Verify(index >= 0 && index < deckSlugs.Count))
		{
			errorDialog("Invalid deck index", false);
			return;
		}
		DeckSlug slug = deckSlugs[index];
		if (!XDebug.Verify(slug != null && slug.Dbid != DBID.Invalid))
		{
			errorDialog("Null deck", false);
			return;
		}

		if (GlobalSingleton<ClientController>.Instance.MatchSelectedDeckId.IsValid && slug.Dbid == GlobalSingleton<ClientController>.Instance.MatchSelectedDeckId)
		{
			errorDialog("Match_DeckInUse");
			return;
		}

		enable(false);
		GameDialog.Show(Localization.Get("Editor_ConfirmDeckDeletion"), Localization.Get("OK"),
			delegate(int tok) { deleteDeckOk(tok, index, slug.Dbid); },
			Localization.Get("Cancel"),
			delegate(int tok) { GameDialog.Hide(tok); enable(true); }
		);
	}

	private void deleteDeckOk(int token, int index, DBID deckId)
	{
		GameDialog.Hide(token);

		// Quick animation and then delete and reset scroll pos to after last deck, or last deck if we're deleting the last one
		DeckManagerScrollView.DoDeleteAnimation(index, () => { deleteDeck(index, deckId); });
	}

	/// <summary>
	/// Deletes an editable deck. Under normal circumstances, this always succeeds.
	/// </summary>
	private bool deleteDeck(int index, DBID deckId)
	{
		if (!XDebug.Verify(index >= 0 && index < deckSlugs.Count))
		{
			fatalError("Failed to delete deck.");
			return false;
		}

		DeckSlug slug = deckSlugs[index];
		if (!XDebug.Verify(slug.Dbid == deckId))
		{
			fatalError("Failed to delete deck.");
			return false;
		}

		if (!GlobalSingleton<ClientController>.Instance.DeleteDeck(deckId))
		{
			fatalError("Failed to delete deck.");
			return false;
		}
		deckSlugs.RemoveAt(index);
		updateButtonsInteractable();

		// Destroy deck scroll slot automatically - has an animation
		Destroy(slug.gameObject);

		// Reset Current
		// The editor seems to do this based on whether the last deck was edited; this might be independent now.
		// In any case that's about rotating through to the next deck if you edit the last one; here we just
		// want the existing deck, whether the first deck or wherever the user left it prior to deleting.
		// The problem with doing it the editor way is that it resets the deck in the smaller decklist UI
		// to the first one in the list anyway.
		if (deckSlugs.Count > 0) {
			index = XMath.Clamp(index - 1, 0, deckSlugs.Count - 1);
		} else {
			index = 0; // There's no actual card selected, but this ensures the "current" card isn't something ridiculous like -1.
		}

		// Wait for animation and then announce the current slug
		DeckManagerScrollView.FinishDeleteAnimation(index, () => { enable(true); } );

		return true;
	}

	private void enable(bool interactable)
	{
		bool visible = gameObject.activeSelf;
		if (interactable && !visible)
		{
			// Enable this object if needed - used by deck editor coming back from scene change so same
			// logic should apply in the DeckSelect scene and we don't have to check for a specific scene.
			Show();  // Fire and forget, preserving visible.
			visible = true;
		}

		CanvasGroup.interactable = interactable;
		enableButtonPanel(visible, interactable);
	}

	private void enableButtonPanel(bool visible, bool interactable)
	{
		interactable = visible && interactable;
		isButtonPanelInteractable = interactable;
		DeckManagerScrollView.Interactable = interactable;
		updateButtonsInteractable();
	}

	/// <summary>
	/// Publically (to Lobby) callable way to update the deck state after match formats have changed.
	/// </summary>
	public void UpdateDeckStats()
	{
		updateButtonsInteractable();
	}

	private void showEditor(Deck deck)
	{
		if (!XDebug.Verify(deck != null))
		{
			errorDialog("Null deck", false);
			return;
		}

		StartCoroutine(waitForLoad(DBID.Invalid, delegate {
			Hide();

			if (!XDebug.Verify(deck != null))
			{
				errorDialog("Failed to retrieve deck", false);
				Show();
				return;
			}

			// Clone prevents issues caused by user's card changes to existing decks being saved the next time the
			// editor saves, e.g., when changing cardbacks without navigating back to this scene (bug 5135).
			ShowDeckEditor(deck.Clone(deck.Dbid));
		}, delegate { Show(); } ));
	}

	/// <summary>
	/// Shows the deck that corresponds to a deck ID, which may refer to an inactive deck belonging to the player.
	/// </summary>
	private void showEditor(DBID deckId)
	{
		if (!XDebug.Verify(deckId != DBID.Invalid))
		{
			errorDialog("Invalid deck id", false);
			return;
		}

		StartCoroutine(waitForLoad(deckId, delegate {
			Hide();

			Deck deck = GlobalSingleton<ClientController>.Instance.GetDeck(deckId);
			if (!XDebug.Verify(deck != null))
			{
				errorDialog("Failed to retrieve deck", false);
				Show();
				return;
			}

			// Clone prevents issues caused by user's card changes to existing decks being saved the next time the
			// editor saves, e.g., when changing cardbacks without navigating back to this scene (bug 5135).
			ShowDeckEditor(deck.Clone(deck.Dbid));
		}, delegate { Show(); } ));
	}

	/// <summary>
	/// Waits for specified collection and deck to be loaded, and then calls actionOnLoad().
	/// Times out after about twelve seconds and calls actionOnFail() if specified.
	/// The deck ID may be invalid, in which case it isn't part of the test.
	/// </summary>
	private IEnumerator waitForLoad(DBID deckId, Action actionOnLoad, Action actionOnFail)
	{
		bool success = false;
		// Check for loaded collection/deck ever 0.1 seconds for up to 120 iterations, or 12 seconds,
		// which is more than enough time for a collection retrieval to time out in any hypothetical
		// poor network scenario.
		for (int ii = 0; ii < 120; ++ii)
		{
			if (GlobalSingleton<ClientController>.Instance.HasCollection &&
				(deckId == DBID.Invalid || GlobalSingleton<ClientController>.Instance.HasDeck(deckId)))
			{
				if (XDebug.Verify(actionOnLoad != null))
				{
					actionOnLoad();
					success = true;
					break;
				}
			}
			yield return new WaitForSeconds(0.1f);
		}

		if (!success && actionOnFail != null)
			actionOnFail();
	}

	/// <summary>
	/// Returns a version of the name that doesn't include the " (Copy of)" prefix or " (##)" suffix.
	/// </summary>
	private string getNameRoot(string name, string copyOfString)
	{
		if (name[name.Length-1] == ')')
		{
			int j = name.LastIndexOf('(');
			if (j >= 1 && name[j-1] == ' ')
				name = name.Substring(0, j-1);
		}
		if (name.Length > copyOfString.Length && string.Compare(name, 0, copyOfString, 0, copyOfString.Length, true) == 0)
			name = name.Substring(copyOfString.Length+1);
		return name;
	}

	private string copyDeckName(string original)
	{
		string copyOf = Localization.Get("Copy of");
		string root = getNameRoot(original, copyOf);
		int instance = 0;

		foreach (DeckSlug ii in deckSlugs)
		{
			if (string.Compare(ii.DeckName, root, false) == 0)
				instance = XMath.Max(instance, 1);

			if (ii.DeckName.Length > copyOf.Length && string.Compare(ii.DeckName, 0, copyOf, 0, copyOf.Length, true) == 0)
			{
				// Deck starts with "Copy of"
				string deckRoot = ii.DeckName.Substring(copyOf.Length+1);
				if (string.Compare(root, deckRoot, true) == 0)
					instance = XMath.Max(instance, 2);  // also get a number
			}

			if (string.Compare(ii.DeckName, 0, root, 0, root.Length, true) == 0 &&
				ii.DeckName[ii.DeckName.Length-1] == ')')
			{
				int j = ii.DeckName.LastIndexOf('(');
				int n;
				if (j >= 0 && Int32.TryParse(ii.DeckName.Substring(j+1, ii.DeckName.Length-j-2), out n))
					instance = XMath.Max(instance, n);
			}
		}

		if (instance <= 1)
		{
			string regularName = copyOf + " " + root;
			if (regularName.Length <= 40)
				return regularName;
		}

		instance++;
		string append = " (" + instance + ")";
		string instanceName = root.Substring(0, XMath.Clamp(40 - append.Length, 0, root.Length)) + append;
		if (instanceName.Length <= 40)
			return instanceName;

		return "Deck";
	}

	/// <summary>
	/// Starts a practice game with the current deck.
	/// </summary>
	private void onClickPracticeButton()
	{
		if (deckSlugs.Count <= 0) return;

		if (!CanvasGroup.interactable) return;

		DBID equippedDeck = GlobalSingleton<ClientController>.Instance.EquippedDigest != null ? GlobalSingleton<ClientController>.Instance.EquippedDigest.Dbid : DBID.Invalid;
		if (equippedDeck == DBID.Invalid)
			return;

		int index = DeckManagerScrollView.Current;
		if (!XDebug.Verify(index >= 0 && index < deckSlugs.Count))
		{
			errorDialog("Invalid deck index", false);
			return;
		}
		DeckSlug slug = deckSlugs[index];
		if (!XDebug.Verify(slug != null && slug.Dbid != DBID.Invalid))
		{
			errorDialog("Null deck", false);
			return;
		}

		var parent = SceneSingleton<MainMenu2>.Instance?.LoadInPanelParent;
		ShowCoinLimitWarningIfNeeded(parent, continueAnyway => { if (continueAnyway) { enable(false); DeckManagerScrollView.DoEditAnimation(index, () => { GlobalSingleton<ClientController>.Instance.BeginSinglePlayerPractice(slug.Dbid); }); }});
	}

	/// <summary>
	/// Launches the coin limit warning panel if standard daily coin limits are nonzero and standard
	/// gameplay in the current app environment uses coin rewards that would otherwise be blocked.
	/// Use this to gate practice games, which use the standard reward settings but do not offer the
	/// zero-coin limiting behavior that player versus player (PVP) matches do.
	/// </summary>
	/// <param name="parent">Where to load the dialog.  Can be null, and must not be null if the
	/// current scene does not match the targeted scene in IsInstance().</param>
	/// <param name="callback">called back when complete or when the confirm/cancel callback is
	/// called (only if confirmation is needed).</param>
	public static void ShowCoinLimitWarningIfNeeded(Transform parent, Action<bool> callback)
	{
		//Calculate how many coins you would earn if you won and keep winning, then pass that in
		int reward, retireReward, playCost, streakToAchieve;
		bool loseReward;
		BaseGameMode.GetRewardsPreview(MTSingleton<StandaloneSettingsHandle>.Instance.ServerSettings, MatchType.Practice, GlobalSingleton<ClientController>.Instance.PlayerData, false, out reward, out loseReward, out retireReward, out playCost, out streakToAchieve);

		// If the user isn't coin limited anyway, move directly to the next dialog
		CoinLimitWarning.ShowIfNeeded(reward, parent, callback);
	}

	/// <summary>
	/// Shows the deck editor dialog with the deck's stats list expanded.
	/// </summary>
	private void onClickDeckStatsButton()
	{
		if (XDebug.Verify(DeckStatsDialogPrefab != null))
		{
			DeckSlug slug = DeckManagerScrollView.CurrentSlug;
			if (slug != null)
			{
				Deck deck = GlobalSingleton<ClientController>.Instance.DeckList.Get(slug.Dbid);
				if (deck != null)
				{
					DeckStatsDialog.InstantiateAndShow(DeckStatsDialogPrefab, false, deck);
				}
			}
		}
	}

	/// <summary>
	/// Shows an error dialog.  Must be parented under LoadIn panel.
	/// </summary>
	private void errorDialog(string message, bool localize = true)
	{
		// Ensure the caller didn't already localize the message, which would result in double processing problems if a key is accidentally localized
		if (localize)
			message = Localization.Get(message);
		GameDialog.Show(message, Localization.Get("OK"), null);
	}

	/// <summary>
	/// Shows a fatal error dialog - doesn't close until the dialog is cleared, which returns the player to the main menu.
	/// Must be parented under LoadIn panel.
	/// </summary>
	private void fatalError(string message)
	{
		GameDialog.Show(Localization.Get(message), Localization.Get("OK"),
			delegate(int tok) { GlobalSingleton<ClientController>.Instance.LoadMainMenu(); }
		);
	}
}

} // namespace BrisaTec.Ccg

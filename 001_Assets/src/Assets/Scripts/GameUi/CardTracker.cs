/*
 * Keeps a record of card instances revealed to the local player and shows them as a scrollable
 * list of card slugs for one selected player at a time. InitLibrary and TrackCard write into the
 * data dictionary, keyed by IID, and set slugsDirty only when a change involves the displayed
 * player. Update rebuilds the list only while the panel is shown and dirty. A rebuild either
 * groups cards by zone under section headers or shows one row per GUID with deck, burned and total
 * counts, and it reuses existing slug objects whose card GUID matches. Sort style and zoning are
 * stored in PlayerPrefs, the name buttons cycle the displayed player, and the scroll buttons push
 * velocity into the ScrollRect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class CardTracker : XPanel
	{
		#region Types
		/// <summary>
		/// A mutable record for one card instance; as a class it is changed in place through the
		/// dictionary reference in TrackCard.
		/// </summary>
		private class CardStatus
		{
			public IID Iid;
			public GUID CardGuid;
			public int Owner;
			public int Controller;
			public BurnState BurnState;
			public CardFlags Flags;
			public TrackedZone Zone;

			public CardStatus(IID iid, GUID cardguid, int owner, int controller, BurnState burnState, CardFlags flags, TrackedZone zone)
			{
				Iid = iid;
				CardGuid = cardguid;
				Owner = owner;
				Controller = controller;
				BurnState = burnState;
				Flags = flags;
				Zone = zone;
			}
		}

		private struct CardInZone
		{
			public uint burnedCount;
			public uint totalCount;

			public CardInZone(uint burnedCount, uint totalCount)
			{
				this.burnedCount = burnedCount;
				this.totalCount = totalCount;
			}
		}

		/// <summary>
		/// deckCount counts copies the displayed player both owns and controls in the library,
		/// burnedCount counts only burned copies among those, and totalCount counts every owned,
		/// non-generated copy.
		/// </summary>
		private struct CardUnzoned
		{
			public uint deckCount;
			public uint burnedCount;
			public uint totalCount;

			public CardUnzoned(uint deckCount, uint burnedCount, uint totalCount)
			{
				this.deckCount = deckCount;
				this.burnedCount = burnedCount;
				this.totalCount = totalCount;
			}
		}

		/// <summary>
		/// Last is a wrap sentinel for onClickSort, not a selectable style.
		/// </summary>
		private enum SortingStyle
		{
			Default = 0,
			Cost = 1,
			Alpha = 2,
			Last
		}

		/// <summary>
		/// updateSlugsZoned depends on this order: it loops from Library up to NoChange and indexes
		/// headers and zonedSlugs by (int)zone. NoChange means "keep the stored zone" and never has
		/// a section.
		/// </summary>
		public enum TrackedZone
		{
			Library,
			Hand,
			InPlay,
			Graveyard,
			Stolen,
			Banished,
			NoChange
		}
		#endregion

		#region Fields
		public RectTransform SubPanel;
		public ScrollRect ScrollRect;
		public LerpToggleBase ScrollUpButtonLerpToggle;
		public LerpToggleBase ScrollDownButtonLerpToggle;
		public Text Name;
		public XUIEventHandler LeftButton;
		public XUIEventHandler RightButton;
		public Text Sort;
		public XUIEventHandler SortButton;
		public Text DeckCount;
		public XButton SideButton;
		public CardTrackerCardSlug CardTrackerCardSlugPrefab;
		public CardTrackerSectionHeader SectionHeaderPrefab;
		public Transform CardTooltipTarget;
		/// <summary>
		/// Distance, in content units, from either end of the content at which the matching scroll
		/// button switches off.
		/// </summary>
		public float ScrollButtonFadeThreshold = 30;
		/// <summary>
		/// pageScrollVelocity scales this by viewport height / 500, so 2000 with a 250-high
		/// viewport gives 1000.
		/// </summary>
		public float PageScrollVelocity = 2000;
		public float MaxPageScrollVelocity = 10000;
		public float SlugScale = 1f;

		private List<CardTrackerCardSlug> slugs = new List<CardTrackerCardSlug>();
		private List<CardTrackerSectionHeader> headers = new List<CardTrackerSectionHeader>();
		/// <summary>
		/// Dirty changes pile up while the panel is hidden and trigger one rebuild on the first
		/// shown frame.
		/// </summary>
		bool slugsDirty = false;
		/// <summary>
		/// Stays -1 until Start reads FrontPlayerIdx. No owner or controller matches -1, so
		/// tracking calls made before then never set slugsDirty.
		/// </summary>
		private int currentPlayerIndex = -1;
		private Dictionary<IID, CardStatus> data = new Dictionary<IID, CardStatus>();
		private SortingStyle sort = SortingStyle.Default;
		bool zones = false;
		private bool panelShown = false;
		#endregion

		#region Properties
		public RectTransform Content { get { return ScrollRect.content; } }
		#endregion

		#region API
		/// <summary>
		/// Adds library cards with owner and controller both set to playerIndex. The only reveal
		/// bit passed to shouldTrackCard is the player's own library bit. An IID that is already
		/// tracked is left unchanged and reported through Verify.
		/// </summary>
		public void InitLibrary(int playerIndex, List<SLibCard> library, CardList deck)
		{
			foreach (SLibCard card in library)
			{
				if (!shouldTrackCard(playerIndex, card.iid, card.Guid, 0, TrackedZone.Library))
					continue;

				CardStatus status;
				if (XDebug.Verify(!data.TryGetValue(card.iid, out status)))
				{
					status = new CardStatus(card.iid, card.Guid, playerIndex, playerIndex, card.BurnState, card.Flags, TrackedZone.Library);
					data.Add(card.iid, status);
				}
			}
			// A rebuild is needed only when the initialized library belongs to the displayed
			// player.
			slugsDirty |= currentPlayerIndex == playerIndex;
		}

		/// <summary>
		/// Inserts or updates one instance. A new IID with NoChange is ignored because it has no
		/// zone to be shown in. For a known IID, each field is compared and overwritten when it
		/// differs.
		/// </summary>
		public void TrackCard(int ownerIndex, int controllerIndex, IID iid, GUID cardGuid, BurnState burnState, CardFlags flags, uint revealed, TrackedZone zone = TrackedZone.NoChange)
		{
			if (!shouldTrackCard(controllerIndex, iid, cardGuid, revealed, zone))
				return;

			CardStatus status;
			if (!data.TryGetValue(iid, out status))
			{
				if (TrackedZone.NoChange == zone)
					return;

				if (TrackedZone.Banished == zone && 0 != (flags & CardFlags.Generated))  // removing something that we never tracked, so we don't need to track it now
					return;
				
				status = new CardStatus(iid, cardGuid, ownerIndex, controllerIndex, burnState, flags, zone);
				data.Add(iid, status);
				// A new entry matters if the displayed player is its owner or its controller.
				slugsDirty |= currentPlayerIndex == ownerIndex || currentPlayerIndex == controllerIndex;
				return;
			}

			// A generated card sent to Banished is removed from the data rather than moved.
			if ( TrackedZone.Banished == zone && 0 != (flags & CardFlags.Generated) )
			{
				slugsDirty |= currentPlayerIndex == status.Owner || currentPlayerIndex == status.Controller;
				data.Remove(iid);
				return;
			}

			bool dirty = false;
			if (status.CardGuid != cardGuid)
			{
				status.CardGuid = cardGuid;
				dirty = true;
			}

			// The player who owned the card before loses it, so this checks the old owner. The new
			// owner is checked at the end, where dirty is already true.
			if (status.Owner != ownerIndex)
			{
				slugsDirty |= currentPlayerIndex == status.Owner;
				status.Owner = ownerIndex;
				dirty = true;
			}

			if (status.Controller != controllerIndex)
			{
				slugsDirty |= currentPlayerIndex == status.Controller;
				status.Controller = controllerIndex;
				dirty = true;
			}

			if (status.BurnState != burnState)
			{
				status.BurnState = burnState;
				dirty = true;
			}

			if (status.Flags != flags)
			{
				status.Flags = flags;
				dirty = true;
			}

			// NoChange keeps the stored zone.
			if (TrackedZone.NoChange != zone && status.Zone != zone)
			{
				status.Zone = zone;
				dirty = true;
			}

			// Covers the new side of a transfer. For example, while player 1 is viewed and control
			// passes from 0 to 1, the check at the controller branch sees old controller 0 and
			// fails, and this line sets slugsDirty.
			slugsDirty |= dirty && (currentPlayerIndex == ownerIndex || currentPlayerIndex == controllerIndex);
		}

		/// <summary>
		/// Rejects invalid ids, cards missing from the database, cards whose type is Token or comes
		/// after it in CardType, and cards not revealed to the local player.
		/// </summary>
		private static bool shouldTrackCard(int controllerIndex, IID iid, GUID cardGuid, uint revealed, TrackedZone zone)
		{
			if (IID.Invalid == iid || GUID.Invalid == cardGuid)
				return false;

			CardData cardData = MTSingleton<CardDatabase>.Instance.GetCardData(cardGuid);
			if (null == cardData || cardData.type >= CardType.Token)
				return false;

			if (TrackedZone.Library == zone) // Everything in library tracks as revealed to the controller. 
				revealed |= (uint)(1 << controllerIndex);

			if (!Player.IsRevealedToLocalPlayer(revealed))
				return false;

			// ok, we're tracking this card
			return true;
		}

		/// <summary>
		/// Slides between x = -width and the origin over 0.3 seconds. On show, the sub panel is
		/// activated before the move so the slide is visible. On hide, deactivation waits for
		/// OnMoveEnd.
		/// </summary>
		public void ToggleShow()
		{
			Vector2 smallPos = new Vector2(-RectTransform.rect.width, 0);
			Vector2 bigPos = Vector2.zero;
			panelShown = !panelShown;
			if (panelShown)
			{
				if (XDebug.Verify(SubPanel != null))
					SubPanel.gameObject.SetActive(true);

				MoveTo(smallPos, bigPos, 0.3f);
				// Forces a rebuild even with no tracked change, which also refreshes the header's
				// library count.
				slugsDirty = true;
			}
			else
				MoveTo(bigPos, smallPos, 0.3f);

			// Mirrors the side button image horizontally, positive x when shown and negative when
			// hidden, and keeps its magnitude.
			if (XDebug.Verify(SideButton != null))
				SideButton.image.transform.localScale = new Vector3(Mathf.Abs(SideButton.image.transform.localScale.x) * (panelShown ? 1 : -1), SideButton.image.transform.localScale.y, SideButton.image.transform.localScale.z);
		}

		public override void OnMoveBegin()
		{
			base.OnMoveBegin();

			var sound = GlobalSingleton<AudioData>.Instance.UiPanelTransitionMinor;
			sound?.Play2D(0, -1, 1, 0);
		}

		public override void OnMoveEnd()
		{
			base.OnMoveEnd();
			// Hide this entirely when it is not needed.
			if (!panelShown)
			{
				if (XDebug.Verify(SubPanel != null))
					SubPanel.gameObject.SetActive(false);
			}
		}
		#endregion

		/// <summary>
		/// The player index and saved sort settings are loaded before the first rebuild, which the
		/// final slugsDirty assignment schedules. RemoveAllListeners leaves the page handlers as
		/// the only scroll button listeners.
		/// </summary>
		protected override void Start()
		{
			base.Start();

			if (GameController.IsGameValid)
				currentPlayerIndex = SceneSingleton<GameController>.Instance.FrontPlayerIdx;

			if (XDebug.Verify(LeftButton != null))
				LeftButton.OnClick = onClickNameLeft;

			if (XDebug.Verify(RightButton != null))
				RightButton.OnClick = onClickNameRight;

			sort = PlayerPrefsSortOrder;
			zones = PlayerPrefsSortZones;
			if (XDebug.Verify(SortButton != null))
				SortButton.OnClick = onClickSort;

			if (XDebug.Verify(ScrollUpButtonLerpToggle != null && ScrollDownButtonLerpToggle != null))
			{
				Button upButton = ScrollUpButtonLerpToggle.GetComponentInChildren<Button>();
				Button downButton = ScrollDownButtonLerpToggle.GetComponentInChildren<Button>();
				if (XDebug.Verify(upButton != null && downButton != null))
				{
					upButton.onClick.RemoveAllListeners();
					upButton.onClick.AddListener(() =>
					{
						pageUp();
					});
					downButton.onClick.RemoveAllListeners();
					downButton.onClick.AddListener(() =>
					{
						pageDown();
					});
				}
			}

			if (XDebug.Verify(SubPanel != null))
				SubPanel.gameObject.SetActive(panelShown);

			slugsDirty = true;
		}

		private void onClickNameRight()
		{
			if (!SceneSingleton<GameController>.IsInstantiated || SceneSingleton<GameController>.Instance.Players.Count <= 0)
				return;

			// Wraps forward; with 3 players, index 2 becomes 0.
			currentPlayerIndex = (currentPlayerIndex + 1) % SceneSingleton<GameController>.Instance.Players.Count;
			// Existing slugs are destroyed so the new player's list is built fresh instead of
			// drawing from the previous player's pool.
			clearSlugs();
			slugsDirty = true;
		}

		private void onClickNameLeft()
		{
			if (!SceneSingleton<GameController>.IsInstantiated || SceneSingleton<GameController>.Instance.Players.Count <= 0)
				return;

			// Count is added before subtracting so the operand stays non-negative; index 0 with 3
			// players gives (0 + 3 - 1) % 3 = 2.
			currentPlayerIndex = (currentPlayerIndex + SceneSingleton<GameController>.Instance.Players.Count - 1) % SceneSingleton<GameController>.Instance.Players.Count;
			clearSlugs();
			slugsDirty = true;
		}

		/// <summary>
		/// Cycles Default, Cost, Alpha; wrapping back to Default also flips zones, so six
		/// combinations are reached in turn.
		/// </summary>
		private void onClickSort()
		{
			if ((int)sort + 1 >= (int)SortingStyle.Last)
			{
				sort = SortingStyle.Default;
				zones = !zones;
			}
			else
				sort++;

			PlayerPrefsSortOrder = sort;
			PlayerPrefsSortZones = zones;
			slugsDirty = true;
		}

		private SortingStyle PlayerPrefsSortOrder
		{
			// The stored int is clamped to Default..Alpha, so a bad saved value can never yield
			// Last.
			get { return (SortingStyle)Mathf.Clamp(PlayerPrefs.GetInt("DeckTrackerSort", (int)SortingStyle.Default), (int)SortingStyle.Default, (int)SortingStyle.Alpha); }
			set { PlayerPrefs.SetInt("DeckTrackerSort", (int)value); }
		}

		private bool PlayerPrefsSortZones
		{
			get { return 0 != PlayerPrefs.GetInt("DeckTrackerZoned", 0); }
			set { PlayerPrefs.SetInt("DeckTrackerZoned", value ? 1 : 0); }
		}

		/// <summary>
		/// Rebuilds at most once per frame and only while shown; F2 toggles the panel.
		/// </summary>
		public void Update()
		{
			if (panelShown && slugsDirty)
			{
				slugsDirty = false;
				updateSlugs();
			}

			if (Input.GetKeyDown(KeyCode.F2))
				ToggleShow();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			CardTooltipController.Hide(this, true);
		}

		/// <summary>
		/// Any current tooltip from this owner is hidden first; then the delayed or the immediate
		/// variant is shown if requested.
		/// </summary>
		private void ShowCardTooltip(CardTrackerCardSlug slug, bool show, bool delay = true, bool lerp = true)
		{
			CardTooltipController.Hide(this, lerp); // stop any other tooltip
			if(show && slug != null)
			{
				if (delay)
					CardTooltipController.ShowDelayed(this, CardTooltipTarget, slug.CardData, currentPlayerIndex, checkModalStateSelectionDisabled: false);
				else
					CardTooltipController.Show(this, CardTooltipTarget, slug.CardData, currentPlayerIndex);
			}
		}

		/// <summary>
		/// With no slug, no card data, or no selected player the tooltip is hidden; otherwise its
		/// card is swapped in place.
		/// </summary>
		private void setTooltipCard(CardTrackerCardSlug slug)
		{
			if (slug == null || slug.CardData is null || currentPlayerIndex < 0)
			{
				ShowCardTooltip(null, false, lerp: true);
				return;
            }

			CardTooltipController.UpdateCard(this, CardTooltipTarget, slug.CardData, currentPlayerIndex);
		}

		/// <summary>
		/// The card is updated before ShowCardTooltip, which then hides and re-shows it.
		/// </summary>
		private void showCardTooltip(CardTrackerCardSlug slug, bool delay)
		{
			if (XDebug.Verify(slug != null))
				setTooltipCard(slug);

			ShowCardTooltip(slug, true, delay, lerp: true);
		}

		private void hideCardTooltip(CardTrackerCardSlug slug)
		{
			ShowCardTooltip(null, false, lerp: true);
		}

		public void OnPointerEnter(CardTrackerCardSlug slug)
		{
			showCardTooltip(slug, delay: true);
		}

		public void OnPointerExit(CardTrackerCardSlug slug)
		{
			// leaving the zoomed moves into the modal. don't close the tooltip in that case.
			if (!ModalStates.Instance.IsActive(ModalState.CardTrackerZoom))
				hideCardTooltip(slug);
		}

		public void OnPointerClick(CardTrackerCardSlug slug)
		{ }

		/// <summary>
		/// A local copy is needed because a foreach iteration variable cannot be passed by ref.
		/// </summary>
		private void clearSlugs()
		{
			foreach (CardTrackerCardSlug slug in slugs)
			{
				CardTrackerCardSlug unitySlugs = slug;
				GameObjectUtil.SafeDestroy(ref unitySlugs);
			}
			slugs.Clear();
		}

		/// <summary>
		/// Shows the displayed player's name and library size, and a sort label whose key depends
		/// on both sort and zones.
		/// </summary>
		private void updateHeader()
		{
			Player player = GameController.GetPlayer(currentPlayerIndex);
			if (XDebug.Verify(player != null))
			{
				if (XDebug.Verify(Name != null))
					Name.text = player.Name;

				if (XDebug.Verify(DeckCount != null && player.Library != null))
					DeckCount.text = player.Library.Count.ToString();
			}

			if (XDebug.Verify(Sort != null))
			{
				switch (sort)
				{
					case SortingStyle.Default:
						Sort.text = Localization.Get(zones ? "DeckTrackerSort_Zf" : "DeckTrackerSort_F1");
						break;
					case SortingStyle.Cost:
						Sort.text = Localization.Get(zones ? "DeckTrackerSort_Z1" : "DeckTrackerSort_1");
						break;
					case SortingStyle.Alpha:
						Sort.text = Localization.Get(zones ? "DeckTrackerSort_Za" : "DeckTrackerSort_A");
						break;
				}
			}
		}

		private void updateSlugs()
		{
			updateHeader();

			if (zones)
				updateSlugsZoned();
			else
				updateSlugsUnzoned();
        }

		/// <summary>
		/// Headers are created once, in TrackedZone order, which is what headers[(int)zone] relies
		/// on.
		/// </summary>
		private void initHeaders()
        {
            if (headers.Count == 0)
			{
				initHeader(TrackedZone.Library, "DeckTrackerZone_Library");
				initHeader(TrackedZone.Hand, "DeckTrackerZone_Hand");
				initHeader(TrackedZone.InPlay, "DeckTrackerZone_InPlay");
				initHeader(TrackedZone.Graveyard, "DeckTrackerZone_Graveyard");
				initHeader(TrackedZone.Stolen, "DeckTrackerZone_Stolen");
				initHeader(TrackedZone.Banished, "DeckTrackerZone_Banished");
			}
		}

		private void initHeader(TrackedZone zone, string key)
		{
			CardTrackerSectionHeader header = Instantiate(SectionHeaderPrefab, Content);
			header.Init(zone, key);
			headers.Add(header);
		}

		/// <summary>
		/// Tallies matching cards by GUID. Stolen means owned by the displayed player but
		/// controlled by another player who is not an ally, in any zone. Other zones require that
		/// zone and the displayed player as controller, except InPlay, which also admits
		/// ally-controlled cards. A stolen card therefore appears only under Stolen. For example,
		/// two burned and one unburned copy in the graveyard give burned 2 and total 3.
		/// </summary>
		private Dictionary<GUID, CardInZone> getCardsInZone(TrackedZone zone)
        {
            Dictionary<GUID, CardInZone> ret = new Dictionary<GUID, CardInZone>();
			var game = SceneSingleton<GameController>.Instance.SGame;
			foreach (var trackedCard in data.Values)
			{
				if (zone == TrackedZone.Stolen)
				{
					if (trackedCard.Owner != currentPlayerIndex || trackedCard.Controller == currentPlayerIndex || game.GetRelation(trackedCard.Controller, currentPlayerIndex) == Relation.Ally)
						continue; // not stolen
				}
				else
				{
					if (trackedCard.Zone != zone || (trackedCard.Controller != currentPlayerIndex && !(zone == TrackedZone.InPlay && game.GetRelation(trackedCard.Controller, currentPlayerIndex) == Relation.Ally)))
						continue; // not the right card
				}

				// append to the dictionary
				if (ret.TryGetValue(trackedCard.CardGuid, out var instancesOfGuidInZone))
				{
					ret[trackedCard.CardGuid] =
						new CardInZone(instancesOfGuidInZone.burnedCount + ((trackedCard.BurnState == BurnState.Burned) ? 1u : 0u),
										instancesOfGuidInZone.totalCount + 1u);
				}
				else
					ret.Add(trackedCard.CardGuid, new CardInZone((trackedCard.BurnState == BurnState.Burned) ? 1u : 0u, 1));
			}
			return ret;
        }

		/// <summary>
		/// The current slugs become a reuse pool. Each zone claims pool slugs by GUID or creates
		/// new ones, and whatever is left in the pool is destroyed. A GUID present in two zones
		/// gets a separate slug in each, because a claimed slug leaves the pool.
		/// </summary>
		private void updateSlugsZoned()
		{
			initHeaders();
			var oldSlugs = slugs;
			slugs = new List<CardTrackerCardSlug>();
			var zonedSlugs = new List<CardTrackerCardSlug>[(int)TrackedZone.NoChange];

			for (TrackedZone zone = TrackedZone.Library; zone < TrackedZone.NoChange; zone++)
            {
				var slugsInZone = new List<CardTrackerCardSlug>();
				foreach (var kvPair in getCardsInZone(zone))
				{
					if (!XDebug.Verify(kvPair.Value.totalCount != 0))
						continue;
					var cardData = MTSingleton<CardDatabase>.Instance.GetCardData(kvPair.Key);
					if (!XDebug.Verify(cardData != null))
						continue;

					// get or make a slug for it
					CardTrackerCardSlug slug = getOrCreateSlug(oldSlugs, slugs, kvPair.Key);
					// In zoned mode the slug is always flagged on, and its count equals the zone
					// total.
					slug.UpdateData(cardData, true, kvPair.Value.totalCount, kvPair.Value.burnedCount, kvPair.Value.totalCount);
					slugsInZone.Add(slug);
				}
				zonedSlugs[(int)zone] = slugsInZone;
				sortSlugs(slugsInZone);
            }
			destroyStore(oldSlugs);

			// enable and sort a header for everything that has cards, in order.
			int index = 0;
			for (TrackedZone zone = TrackedZone.Library; zone < TrackedZone.NoChange; zone++)
            {
				var header = headers[(int)zone];
				var slugsInZone = zonedSlugs[(int)zone];
				if (slugsInZone.Count == 0)
					MonoBehaviourUtil.SetGameObjectActive(header, false);
				else
				{
					MonoBehaviourUtil.SetGameObjectActive(header, true);
					header.transform.SetSiblingIndex(index++); // always move the header down
					index = setSiblingIndeces(slugsInZone, index);
				}
			}
		}

		/// <summary>
		/// Counts only cards owned by the displayed player that are not generated; totalCount
		/// includes copies held elsewhere or controlled by others. For example, 2 library copies
		/// (one burned) plus 1 in hand give deck 2, burned 1, total 3.
		/// </summary>
		private Dictionary<GUID, CardUnzoned> getCardsUnzoned()
		{
			Dictionary<GUID, CardUnzoned> ret = new Dictionary<GUID, CardUnzoned>();
			var game = SceneSingleton<GameController>.Instance.SGame;
			foreach (var trackedCard in data.Values)
			{
				if (trackedCard.Owner != currentPlayerIndex || (trackedCard.Flags & CardFlags.Generated) != 0)
					continue;
				
				uint deckCount = (uint)(trackedCard.Controller == currentPlayerIndex && trackedCard.Zone == TrackedZone.Library ? 1 : 0);
				uint burnedCount = (uint)(deckCount != 0 && trackedCard.BurnState == BurnState.Burned ? 1 : 0);

				// append to the dictionary
				if (ret.TryGetValue(trackedCard.CardGuid, out var instances))
				{
					ret[trackedCard.CardGuid] =
						new CardUnzoned(instances.deckCount + deckCount, instances.burnedCount + burnedCount, instances.totalCount + 1);
				}
				else
					ret.Add(trackedCard.CardGuid, new CardUnzoned(deckCount, burnedCount, 1));
			}
			return ret;
		}

		/// <summary>
		/// Hides every header and builds a single flat list, using the same pool reuse as the zoned
		/// path.
		/// </summary>
		private void updateSlugsUnzoned()
        {
			foreach (CardTrackerSectionHeader ii in headers)
				MonoBehaviourUtil.SetGameObjectActive(ii, false);

			var oldSlugs = slugs;
			slugs = new List<CardTrackerCardSlug>();
			foreach (var kvPair in getCardsUnzoned())
			{
				if (!XDebug.Verify(kvPair.Value.totalCount != 0))
					continue;
				var cardData = MTSingleton<CardDatabase>.Instance.GetCardData(kvPair.Key);
				if (!XDebug.Verify(cardData != null))
					continue;

				// get or make a slug for it
				CardTrackerCardSlug slug = getOrCreateSlug(oldSlugs, slugs, kvPair.Key);
				// The flag is false once no copies remain in the library.
				slug.UpdateData(cardData, kvPair.Value.deckCount != 0, kvPair.Value.deckCount, kvPair.Value.burnedCount, kvPair.Value.totalCount);
			}
			destroyStore(oldSlugs);

			// sort the slugs
			sortSlugs(slugs);
			// Slugs take indices from 0, so the inactive headers end up after them.
			setSiblingIndeces(slugs, 0);
		}

		/// <summary>
		/// Default defers to CardData.Sort. Cost orders by ClearCost ascending and breaks ties by
		/// displayed name. Alpha orders by displayed name. Names are compared ordinally, so upper
		/// and lower case are not folded.
		/// </summary>
		private void sortSlugs(List<CardTrackerCardSlug> sluglist)
        {
			switch (sort)
			{
				case SortingStyle.Default:
					sluglist.Sort(delegate (CardTrackerCardSlug a, CardTrackerCardSlug b)
					{
						return CardData.Sort(a.CardData, b.CardData);
					});
					break;
				case SortingStyle.Cost:
					sluglist.Sort(delegate (CardTrackerCardSlug a, CardTrackerCardSlug b)
					{
						int singles_a = a.CardData.ClearCost;
						int singles_b = b.CardData.ClearCost;
						return singles_a != singles_b ? (singles_a < singles_b ? -1 : 1) : String.CompareOrdinal(a.Name.text, b.Name.text);
					});
					break;
				case SortingStyle.Alpha:
					sluglist.Sort(delegate (CardTrackerCardSlug a, CardTrackerCardSlug b)
					{
						return String.CompareOrdinal(a.Name.text, b.Name.text);
					});
					break;
			}
		}

		/// <summary>
		/// Places the list at consecutive sibling indices from index and returns the next free
		/// index. If the range would pass childCount, Verify fails, nothing moves and index comes
		/// back unchanged.
		/// </summary>
		private int setSiblingIndeces(List<CardTrackerCardSlug> sluglist, int index)
        {
			if (XDebug.Verify(index + sluglist.Count <= Content.childCount))
			{
				for (int ii = 0; ii < sluglist.Count; ++ii)
				{
					sluglist[ii].transform.SetSiblingIndex(index);
					++index;
				}
			}
			return index;
		}

		/// <summary>
		/// Matches the pool by card GUID and moves a hit from the pool into the live list, so it is
		/// neither reused twice nor destroyed. A new slug is created under Content, initialized
		/// with this tracker and scaled by SlugScale once at creation.
		/// </summary>
		private CardTrackerCardSlug getOrCreateSlug(List<CardTrackerCardSlug> store, List<CardTrackerCardSlug> slugs, GUID cardguid)
        {
			int findSlug = store.FindIndex(delegate (CardTrackerCardSlug ii) { return ii.CardData.guid == cardguid; });
			if (findSlug == -1)
			{
				CardTrackerCardSlug ret = Instantiate(CardTrackerCardSlugPrefab, Content);
				ret.Init(this);
				ret.transform.localScale *= SlugScale;
				slugs.Add(ret);
				return ret;
			}

			var swag = store[findSlug];
			store.RemoveAt(findSlug);
			slugs.Add(swag);
			return swag;
		}

		/// <summary>
		/// Destroys the game objects of slugs no rebuild claimed.
		/// </summary>
		private void destroyStore(List<CardTrackerCardSlug> store)
		{
			foreach (CardTrackerCardSlug ii in store)
				Destroy(ii.gameObject);
			store.Clear();
		}

		public void OnScroll(Vector2 delta)
		{
			updateScrollButtonVisibility();
		}

		/// <summary>
		/// Up shows once content has scrolled more than the threshold from the top; down shows
		/// while more than the threshold remains below. Nothing changes while the CardZoom modal is
		/// active.
		/// </summary>
		private void updateScrollButtonVisibility()
		{
			if (!ModalStates.Instance.IsActive(ModalState.CardZoom) && XDebug.Verify(ScrollUpButtonLerpToggle != null && ScrollDownButtonLerpToggle != null))
			{
				ScrollUpButtonLerpToggle.IsOn = Content.localPosition.y > ScrollButtonFadeThreshold;
				ScrollDownButtonLerpToggle.IsOn = Content.localPosition.y < Content.rect.height - ScrollRect.viewport.rect.height - ScrollButtonFadeThreshold;
			}
		}

		/// <summary>
		/// Pulls the normalized position just inside 0..1 before applying the vertical velocity.
		/// </summary>
		private void setScrollRectVelocity(float velocity)
		{
			if (XDebug.Verify(ScrollRect != null))
			{
				ScrollRect.verticalNormalizedPosition = Mathf.Clamp(ScrollRect.verticalNormalizedPosition, 0.001f, 0.999f);
				ScrollRect.velocity = new Vector2(0, velocity);
			}
		}

		private float pageScrollVelocity
		{
			get { return PageScrollVelocity * ScrollRect.viewport.rect.height / 500; }
		}

		/// <summary>
		/// Keeps existing upward (negative) momentum, adds one page and clamps to -Max..0; downward
		/// momentum is dropped. With a page of 1000, -500 becomes -1500 and +800 becomes -1000.
		/// </summary>
		private void pageUp()
		{
			float vel = XMath.Clamp(XMath.Min(0, ScrollRect.velocity.y) - pageScrollVelocity, -MaxPageScrollVelocity, 0);
			setScrollRectVelocity(vel);
		}

		/// <summary>
		/// Mirror of pageUp: keeps downward momentum, adds one page and clamps to 0..Max.
		/// </summary>
		private void pageDown()
		{
			float vel = XMath.Clamp(XMath.Max(0, ScrollRect.velocity.y) + pageScrollVelocity, 0, MaxPageScrollVelocity);
			setScrollRectVelocity(vel);
		}
	}
}

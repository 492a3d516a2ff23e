/*
 * Runs the main-menu profile bar. It shows the player's name, portrait, level, experience
 * progress, relic and artifact slot counts, rank and equipped deck, and wires the menu's proxy
 * buttons to MainMenu2 actions. Start sets the click handlers, then a coroutine waits before
 * subscribing to ClientController messages and property changes and calling Refresh. OnDestroy
 * removes those subscriptions only while ClientController still exists. Refresh reads
 * ClientController and WorldDatabase and hands off to updateRanking and refreshEquippedDeck, which
 * the event handlers also call directly. Hide and Show slide the panel between OutTarget and
 * InTarget, and the hiding flag decides in OnMoveEnd whether the object is deactivated or plays an
 * attention animation.
 */
using System.Collections;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class PlayerProfilePanel : XPanel
	{
		public UnityEngine.RectTransform Background;
		public UnityEngine.RectTransform SafeArea;
		public XButton Portrait;
		public Text Name;
		public Text Level;
		public Text Experience;
		public XPanel ExperienceFrame;
		public XPanel ExperienceBar;
		public Text RelicSlots;
		public Text ArtifactSlots;
		public XPanel RankPanel;
		public Text Rank;
		public XPanel RankPointsPanel;
		public Text RankPoints;
		public XPanel RankPointsBar;
		public XButton Deck;
		public Text DeckName;
		/// <summary>
		/// Assigned once in Awake from DeckButton's anchor child named "TagIcon". It stays null if
		/// DeckButton is missing, and refreshEquippedDeck then leaves the icon alone.
		/// </summary>
		public Image DeckTagIcon { get; private set; }
		public UnityEngine.RectTransform OutTarget;
		public UnityEngine.RectTransform InTarget;
		public UnityEngine.Material LegalDeckArtMaterial;
		public UnityEngine.Material InvalidDeckArtMaterial;
		public UnityEngine.Color LegalDeckNameColor;
		public UnityEngine.Color InvalidDeckNameColor;
		/// <summary>
		/// Duration handed to MoveTo for every non-immediate slide, in both directions.
		/// </summary>
		public float MoveTime = 0.4f;
		public UnityEngine.Animator MainMenuAnimator;
		public RawImage PortraitArt;
		public RawImage DeckArt;
		public MainMenuProxyButton PortraitButton;
		public MainMenuProxyButton DeckButton;
		public MainMenuProxyButton CollectionButton;
		public ProxyButton PlayButton;
		public MainMenuProxyButton StoreButton;
		public MainMenuProxyButton MissionsButton;
		public MainMenuProxyButton SocialButton;
		/// <summary>
		/// Aspect ratio used both for PortraitArt and for the portrait proxy button's art.
		/// </summary>
		public float PortraitAspectRatio = 1f;
		public float DefaultHeight = 38f;

		/// <summary>
		/// Hash computed once for PlayButton's "Active" animator bool. RefreshMenuButtons writes
		/// it, and onPageLeft and onPageRight read it as Play's selected state in place of
		/// IsForceSelected.
		/// </summary>
		private static readonly int AnimatorBoolActive = Animator.StringToHash("Active");

		/// <summary>
		/// Starts false, so Show does nothing until Hide has run once. Both methods ignore repeat
		/// calls in the same direction, and OnMoveEnd reads this flag to choose between
		/// deactivating and booping.
		/// </summary>
		private bool hiding = false;
		/// <summary>
		/// Set by SetOverride. When it is non-null, Refresh shows this name instead of the
		/// player's.
		/// </summary>
		private string overrideName = null;
		/// <summary>
		/// Set by SetOverride. Any value other than GUID.Invalid replaces the player's own portrait
		/// in Refresh.
		/// </summary>
		private GUID overridePortrait = GUID.Invalid;
		/// <summary>
		/// Per-panel copy of the legal or invalid deck art material. Offset and scale are applied
		/// to this copy rather than to the shared assets. It is replaced on every deck refresh and
		/// destroyed in OnDestroy.
		/// </summary>
		private Material deckArtMaterialInstance = null;

		protected override void Awake()
		{
			base.Awake();

			// Looking up the icon here means DeckTagIcon is set before the Start coroutine first
			// calls Refresh.
			if (XDebug.Verify(DeckButton != null))
			{
				DeckTagIcon = DeckButton.FindAnchorChild<Image>("TagIcon");
			}
		}

		protected override void OnDestroy()
		{
			// Handlers are removed before the base teardown, and the owned material copy is
			// released.
			cleanupHandlers();

			GameObjectUtil.SafeDestroyMaterial(ref deckArtMaterialInstance);

			base.OnDestroy();
		}

		protected override void Start()
		{
			base.Start();

			if (XDebug.Verify(Portrait != null))
			{
				Portrait.SetClickAction(onClickPortrait);
			}

			if (XDebug.Verify(Deck != null))
			{
				Deck.SetClickAction(onClickDeck);
			}

			// If MainMenu2 does not exist at Start, none of the proxy buttons get a click handler.
			// The Portrait and Deck XButtons instead re-check MainMenu2 at click time through
			// onClickPortrait and onClickDeck.
			if (XDebug.Verify(MainMenu2.IsInstantiated))
			{
				ProxyButton.VerifySetButtonClickHandler(PortraitButton, () => MainMenu2.Instance.ProfileClick());
				ProxyButton.VerifySetButtonClickHandler(DeckButton, () => MainMenu2.Instance.DeckClick());
				ProxyButton.VerifySetButtonClickHandler(CollectionButton, () => MainMenu2.Instance.CollectionMenuClick());
				ProxyButton.VerifySetButtonClickHandler(PlayButton, () => MainMenu2.Instance.PlayMenuClick());
				ProxyButton.VerifySetButtonClickHandler(StoreButton, () => MainMenu2.Instance.StoreMenuClick());
				ProxyButton.VerifySetButtonClickHandler(MissionsButton, () => MainMenu2.Instance.QuestsMenuClick());
				ProxyButton.VerifySetButtonClickHandler(SocialButton, () => MainMenu2.Instance.CommunityMenuClick());
			}

			// Subscriptions and the first Refresh happen in lateStart, not here.
			StartCoroutine(lateStart());
		}

		/// <summary>
		/// Marks at most one menu button as selected, using the first panel found on the stack in a
		/// fixed priority order. For example, with both PlayerProfileMenu and Store on the stack,
		/// only the portrait is selected. DailyMissions and Achievements both select Missions. If
		/// no listed panel matches, every button is cleared.
		/// </summary>
		public void RefreshMenuButtons()
		{
			bool portraitForceSelect = false;
			bool deckForceSelect = false;
			bool collectionForceSelect = false;
			bool playForceSelect = false;
			bool storeForceSelect = false;
			bool missionsForceSelect = false;
			bool socialForceSelect = false;

			if (ClientController.Instance.PanelStack.Contains(EPanel.PlayerProfileMenu))
			{
				portraitForceSelect = true;
			}
			else if (ClientController.Instance.PanelStack.Contains(EPanel.DeckSelect))
			{
				deckForceSelect = true;
			}
			else if (ClientController.Instance.PanelStack.Contains(EPanel.CollectionMenu))
			{
				collectionForceSelect = true;
			}
			else if (ClientController.Instance.PanelStack.Contains(EPanel.PlayMenu))
			{
				playForceSelect = true;
			}
			else if (ClientController.Instance.PanelStack.Contains(EPanel.Store))
			{
				storeForceSelect = true;
			}
			else if ((ClientController.Instance.PanelStack.Contains(EPanel.DailyMissions))
			         || (ClientController.Instance.PanelStack.Contains(EPanel.Achievements)))
			{
				missionsForceSelect = true;
			}
			else if (ClientController.Instance.PanelStack.Contains(EPanel.Community))
			{
				socialForceSelect = true;
			}

			PortraitButton.SetButtonForceSelected(portraitForceSelect);
			DeckButton.SetButtonForceSelected(deckForceSelect);
			CollectionButton.SetButtonForceSelected(collectionForceSelect);
			// The Play animator is only written while it is active and enabled. Otherwise its
			// Active bool keeps its previous value, and the paging handlers still read that value.
			if (PlayButton.Instance.isActiveAndEnabled)
			{
				PlayButton.Instance.animator.SetBool(AnimatorBoolActive, playForceSelect);
			}
			StoreButton.SetButtonForceSelected(storeForceSelect);
			MissionsButton.SetButtonForceSelected(missionsForceSelect);
			SocialButton.SetButtonForceSelected(socialForceSelect);
		}

		/// <summary>
		/// Removes the same six handlers that lateStart registers. If the panel is destroyed before
		/// lateStart has run, it removes handlers that were never added.
		/// </summary>
		private void cleanupHandlers()
		{
			// Make sure not to trigger an instance if we're being destroyed when going home from a match
			if (ClientController.IsInstantiated)
			{
				ClientController.Instance.UnregisterPropertyChangeHandler(Property.Experience, onExperienceChanged);
				ClientController.Instance.MessageHandler.Unregister(EMessage.SetEquippedDeck, onEquippedDeck);
				ClientController.Instance.MessageHandler.Unregister(EMessage.GuestAccountRegisterPending, onGuestAccountRegisterPending);
				ClientController.Instance.MessageHandler.Unregister(EMessage.JoinRanked, onJoinLeague);
				ClientController.Instance.MessageHandler.Unregister(EMessage.GetPlayerData, onGetPlayerData);
				ClientController.Instance.UnregisterPropertyChangeHandler(Property.RP, onRPChanged);
			}
		}

		private void onClickPortrait()
		{
			if (MainMenu2.IsInstantiated)
			{
				MainMenu2.Instance.ProfileClick();
			}
		}

		private void onClickDeck()
		{
			if (MainMenu2.IsInstantiated)
			{
				MainMenu2.Instance.DeckClick();
			}
		}

		private IEnumerator lateStart()
		{
			// Subscriptions wait on TempObject.WaitForFixedUpdate, so none of the handlers can
			// fire before this point.
			yield return TempObject.WaitForFixedUpdate;

			ClientController.Instance.RegisterPropertyChangeHandler(Property.Experience, onExperienceChanged);
			ClientController.Instance.MessageHandler.Register(EMessage.SetEquippedDeck, onEquippedDeck);
			ClientController.Instance.MessageHandler.Register(EMessage.GuestAccountRegisterPending, onGuestAccountRegisterPending);
			ClientController.Instance.MessageHandler.Register(EMessage.JoinRanked, onJoinLeague);
			ClientController.Instance.MessageHandler.Register(EMessage.GetPlayerData, onGetPlayerData);
			ClientController.Instance.RegisterPropertyChangeHandler(Property.RP, onRPChanged);

			// The first full fill comes after subscribing, so changes that arrive from then on go
			// through the handlers.
			Refresh();
		}

		private void onGetPlayerData(NetMessage untypedMessage)
		{
			// A hidden or disabled panel ignores player-data updates and keeps its last values
			// until something else calls Refresh. Show does not call Refresh itself.
			if (this.ExistsInScene() && isActiveAndEnabled)
			{
				Refresh();
			}
		}

		private void onEquippedDeck(NetMessage untypedMessage)
		{
			// Only the deck widgets are updated here, not the whole panel.
			if (XDebug.Verify(untypedMessage is SetEquippedDeckMessage))
			{
				refreshEquippedDeck();
			}
		}

		private void onGuestAccountRegisterPending(NetMessage untypedMessage)
		{
			if (XDebug.Verify(untypedMessage is GuestAccountRegisterPendingMessage))
			{
				Refresh();
			}
		}

		private void onJoinLeague(NetMessage untypedMessage)
		{
			var msg = untypedMessage as JoinLeague_FeCl;
			// The message is ignored if it has another type or if its league is DBID.Invalid.
			if ((msg != null) && (msg.League != DBID.Invalid))
			{
				updateRanking();
			}
		}

		private void onRPChanged(Property property, int value)
		{
			updateRanking();
		}

		private void onMmrChanged(Property property, int value)
		{
		}

		/// <summary>
		/// Passing null or GUID.Invalid makes Refresh fall back to the player's own name or
		/// portrait. For a mob the portrait is made non-clickable. The panel redraws immediately.
		/// </summary>
		public void SetOverride(string name, GUID portrait)
		{
			overrideName = name;
			overridePortrait = portrait;

			if (XDebug.Verify(Portrait != null))
			{
				Portrait.Interactable = !ClientController.Instance.IsMob;
			}

			Refresh();
		}

		/// <summary>
		/// Updates only the level and experience text. The progress bar and slot counts wait for
		/// the next Refresh. "{0:n0}" adds group separators and no decimals, so 12345 becomes
		/// "12,345" under an English culture.
		/// </summary>
		private void onExperienceChanged(Property property, int value)
		{
			if (XDebug.Verify(Experience != null))
			{
				Experience.text = string.Format("{0:n0}", ClientController.Instance.Experience);
			}

			if (XDebug.Verify(Level != null))
			{
				Level.text = ClientController.Instance.PlayerLevel.ToString();
			}
		}

		public void Refresh()
		{
			// Interactability is set before the early return, so without player data the buttons
			// are still updated and Play stays disabled.
			ProxyButton.VerifySetButtonInteractable(CollectionButton, MainMenu2.Instance.CollectionMenuValidateEnabled());
			ProxyButton.VerifySetButtonInteractable(PlayButton, ClientController.Instance.HasPlayerData);
            ProxyButton.VerifySetButtonInteractable(MissionsButton, MainMenu2.Instance.QuestsMenuValidateEnabled());
			ProxyButton.VerifySetButtonInteractable(StoreButton, MainMenu2.StoreMenuValidateEnabled());

            if (!ClientController.Instance.HasPlayerData)
            {
                return;
            }

			int playerLevel = ClientController.Instance.PlayerLevel;
			int exp = ClientController.Instance.Experience;
			int relicSlots = 0;
			int artifactSlots = 0;
			// If no level row is found, both slot counts stay 0.
			PlayerLevelData curLevelData = WorldDatabase.Instance.GetPlayerLevelData(playerLevel);
			if (curLevelData != null)
			{
				relicSlots = curLevelData.RelicSlots;
				artifactSlots = curLevelData.ArtifactSlots;
			}

			float progress = 0.0f;
			// Progress stays 0 for a mob or at MaxPlayerLevel. Example: the current level starts
			// at 1000 XP, the next at 1500, and the player has 1200. That gives 200 / 500 = 0.4,
			// and the clamp keeps it within 0 to 1.
			if (!ClientController.Instance.IsMob && playerLevel < WorldDatabase.Instance.MaxPlayerLevel)
			{
				PlayerLevelData nextLevelData = WorldDatabase.Instance.GetPlayerLevelData(playerLevel + 1);
				if (XDebug.Verify(nextLevelData != null))
				{
					int experienceIntoLevel = exp - curLevelData.Experience;
					int experienceRequiredForNextLevel = nextLevelData.Experience - curLevelData.Experience;
					progress = (experienceIntoLevel / (float)experienceRequiredForNextLevel).Clamp(0.0f, 1.0f);
				}
			}

			var portraitGuid = overridePortrait != GUID.Invalid ? overridePortrait : ClientController.Instance.Portrait;
			MainMenu2.InitializePortrait(PortraitArt, portraitGuid, PortraitAspectRatio);

			if (XDebug.Verify(PortraitButton != null))
			{
				PortraitButton.SetArtMaterial(null, portraitGuid, PortraitAspectRatio);
			}

			if (XDebug.Verify(Name != null))
			{
				Name.text = (overrideName != null) ? overrideName : ClientController.Instance.PlayerName;
			}

			if (XDebug.Verify(Level != null))
			{
				Level.text = playerLevel.ToString();
			}

			if (XDebug.Verify(Experience != null))
			{
				Experience.text = string.Format("{0:n0}", exp);
			}

			if (XDebug.Verify(ExperienceBar != null && ExperienceFrame != null)) 
			{
				// The bar's x offset is doubled so the same margin is kept on both sides. Example:
				// a frame width of 200 and an offset of 4 leave 192 units, and a progress of 0.4
				// gives a bar about 76.8 wide.
				float progressMargin = (ExperienceBar.AnchoredPosition.x * 2.0f);
				float progressWidth = (ExperienceFrame.Width - progressMargin);
				if (XDebug.Verify(progressWidth > 0.0f))
				{
					ExperienceBar.Width = (progress * progressWidth).Round(1);
				}
			}

			updateRanking();

			if (XDebug.Verify(RelicSlots != null))
			{
				RelicSlots.text = relicSlots.ToString();
			}

			if (XDebug.Verify(ArtifactSlots != null))
			{
				ArtifactSlots.text = artifactSlots.ToString();
			}

			refreshEquippedDeck();
			UpdateCues();

			// Open buffet panels are refreshed as well, but only if they exist and are currently
			// shown.
			if (XBandPanel<PlayBuffetPanel>.IsInstantiated && XBandPanel<PlayBuffetPanel>.Instance.PanelShown)
			{
				XBandPanel<PlayBuffetPanel>.Instance.Refresh();
			}

			if (XBandPanel<CollectionBuffetPanel>.IsInstantiated && XBandPanel<CollectionBuffetPanel>.Instance.PanelShown)
			{
				XBandPanel<CollectionBuffetPanel>.Instance.Refresh();
			}
		}

		/// <summary>
		/// Does nothing if any rank widget is unassigned or there is no Ranking. The rank panels
		/// are shown only when ranked mode is unlocked and a ranking exists for the current season.
		/// The text and colour are still written while the panels are hidden.
		/// </summary>
		private void updateRanking()
		{
			Ranking ranking = ClientController.Instance.Ranking;
			if (XDebug.Verify(RankPanel != null && RankPointsPanel != null && Rank != null && RankPoints != null && RankPointsBar != null) && (ranking != null))
			{
				int season = ClientController.Instance.CurrentSeason; 
				
				bool isVisible = ClientController.Instance.RankedModeUnlocked && ranking.HasRanking(season);
				RankPanel.gameObject.SetActive(isVisible);
				RankPointsPanel.gameObject.SetActive(isVisible);

				Rank.text = ranking.GetRankCode(season);
				RankTier tier = ranking.GetRankTier(season);
				Rank.color = Ranking.GetRankColor(tier);
				RankPoints.text = Ranking.GetRankPointsShort(ranking, season);
			}
		}

		private void refreshEquippedDeck()
		{
			// With no equipped digest, the name is empty, the deck counts as not legal (invalid
			// colour and material), and the art falls back to Globals.NewDeckArt. With a digest, a
			// mob's deck is always legal.
			string name = "";
			bool isLegal = false;
			GUID deckArt = GUID.Invalid;

			var digest = ClientController.Instance.EquippedDigest;
			if (digest != null)
			{
				isLegal = ClientController.Instance.IsMob || ((digest.IsStandardLegal) && !digest.IsPhantom);

				name = digest.Name;
				deckArt = digest.Art;
			}

			// If no art was found, load the new deck art.
			if (deckArt == GUID.Invalid)
			{
				deckArt = Globals.NewDeckArt;
			}

			if (XDebug.Verify(DeckName != null))
			{
				DeckName.text = name ?? "";
				DeckName.color = isLegal ? LegalDeckNameColor : InvalidDeckNameColor;
			}

			if (XDebug.Verify(DeckTagIcon != null))
			{
				// The tag icon is shown only for a featured digest and is hidden when there is
				// none.
				MonoBehaviourUtil.SetGameObjectActive(DeckTagIcon, digest != null && digest.IsFeatured);
			}

			if (XDebug.Verify(DeckArt != null))
			{
				Texture2D cardTexture = CardUtil.LoadTexture(deckArt);
				if (XDebug.Verify(cardTexture != null))
				{
					DeckArt.texture = cardTexture;

					// The previous copy is destroyed before a new one is made, so each refresh
					// leaves exactly one owned material.
					GameObjectUtil.SafeDestroyMaterial(ref deckArtMaterialInstance);
					deckArtMaterialInstance = Instantiate(isLegal ? LegalDeckArtMaterial : InvalidDeckArtMaterial);

					ArtDatabase.Instance.SetMaterialOffsetScale(deckArtMaterialInstance, cardTexture, deckArt, GameDatabase.Instance.uiData.DeckArtAspectRatio);
					DeckArt.material = deckArtMaterialInstance;
					// The colour is reset to white so the material and texture are drawn without a
					// tint.
					DeckArt.color = Color.white;
				}
			}

			if (XDebug.Verify(DeckButton != null))
			{
				DeckButton.SetHighlightArtTexture(deckArt, GameDatabase.Instance.uiData.DeckArtAspectRatio);
				// The button is given the shared material asset, not deckArtMaterialInstance.
				DeckButton.SetArtMaterial(isLegal ? LegalDeckArtMaterial : InvalidDeckArtMaterial, deckArt, GameDatabase.Instance.uiData.DeckArtAspectRatio);
				DeckButton.Text = name;
			}
		}

		/// <summary>
		/// Updates the notification cues on the six menu proxy buttons from MainMenu2. PlayButton
		/// has no cue. Refresh calls this, and other code can call it too.
		/// </summary>
		public void UpdateCues()
		{
			PortraitButton.SetCueEnabled(MainMenu2.Instance.ProfileHasCue());
			DeckButton.SetCueEnabled(MainMenu2.Instance.DecksHasCue());
			CollectionButton.SetCueEnabled(MainMenu2.Instance.CollectionsHasCue());
			StoreButton.SetCueEnabled(MainMenu2.Instance.StoreHasCue());
			MissionsButton.SetCueEnabled(MainMenu2.Instance.QuestsHasCue());
			SocialButton.SetCueEnabled(MainMenu2.Instance.SocialHasChallengeCue());
		}

		/// <summary>
		/// Immediate mode snaps AnchoredPosition straight to target. Otherwise it passes the target
		/// position, the origin position and the time to MoveTo. Missing transforms cancel the
		/// move.
		/// </summary>
		private void slideInOut(bool immediate, RectTransform target, RectTransform origin, float time)
		{
			if (XDebug.Verify(target != null && origin != null))
			{
				if (immediate)
				{
					AnchoredPosition = target.anchoredPosition;
				}
				else
				{
					MoveTo(target.anchoredPosition, origin.anchoredPosition, time);
				}
			}
		}

		public override void Hide(bool immediate = false)
		{
			if (!hiding)
			{
				hiding = true;

				// The panel releases the MainMenu modal state that it holds.
				ModalStates.Instance.Clear(ModalState.MainMenu, this);

				slideInOut(immediate, OutTarget, InTarget, MoveTime);
			}
		}

		public override void Show(bool immediate = false)
		{
			if (hiding)
			{
				// Without player data the call is refused and hiding stays true, so a later Show
				// can try again.
				if (!ClientController.Instance.HasPlayerData)
				{
					return;
				}

				hiding = false;

				// The object is reactivated first because OnMoveEnd deactivated it after the last
				// slide out.
				gameObject.SetActive(true);

				slideInOut(immediate, InTarget, OutTarget, MoveTime);
			}
		}

		/// <summary>
		/// Steps backwards through the order Portrait, Deck, Collection, Play, Store, Missions,
		/// Social, wrapping from Portrait to Social. If nothing is selected, it clicks Play.
		/// </summary>
		private void onPageLeft()
		{
			if (PortraitButton.IsForceSelected)
			{
				SocialButton.Instance.Click();
			}
			else if (DeckButton.IsForceSelected)
			{
				PortraitButton.Instance.Click();
			}
			else if (CollectionButton.IsForceSelected)
			{
				DeckButton.Instance.Click();
			}
			else if (PlayButton.Instance.animator.GetBool(AnimatorBoolActive))
			{
				CollectionButton.Instance.Click();
			}
		    else if (StoreButton.IsForceSelected)
		    {
		        PlayButton.Instance.Click();
		    }
		    else if (MissionsButton.IsForceSelected)
		    {
		        StoreButton.Instance.Click();
		    }
		    else if (SocialButton.IsForceSelected)
		    {
				MissionsButton.Instance.Click();
		    }
			else
			{
				PlayButton.Instance.Click();
			}
		}

		/// <summary>
		/// Steps forwards through the same order as onPageLeft, wrapping from Social to Portrait.
		/// If nothing is selected, it clicks Play.
		/// </summary>
		private void onPageRight()
		{
			if (PortraitButton.IsForceSelected)
			{
				DeckButton.Instance.Click();
			}
			else if (DeckButton.IsForceSelected)
			{
				CollectionButton.Instance.Click();
			}
			else if (CollectionButton.IsForceSelected)
			{
				PlayButton.Instance.Click();
			}
			else if (PlayButton.Instance.animator.GetBool(AnimatorBoolActive))
			{
				StoreButton.Instance.Click();
			}
		    else if (StoreButton.IsForceSelected)
		    {
		        MissionsButton.Instance.Click();
		    }
		    else if (MissionsButton.IsForceSelected)
		    {
		        SocialButton.Instance.Click();
		    }
		    else if (SocialButton.IsForceSelected)
		    {
		        PortraitButton.Instance.Click();
		    }
			else
			{
				PlayButton.Instance.Click();
			}
		}

		/// <summary>
		/// After a slide out, the hiding flag is still true, so the object is deactivated. After a
		/// slide in, the menu animator is triggered instead.
		/// </summary>
		public override void OnMoveEnd()
		{
			base.OnMoveEnd();

			if (hiding)
			{
				gameObject.SetActive(false);
			}
			else
			{
				// Do a boop to draw the user's attention to the menu bar.
				if (XDebug.Verify(MainMenuAnimator != null))
				{
					MainMenuAnimator.SetTrigger("Boop");
				}
			}
		}
	}
}

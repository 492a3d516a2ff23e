using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The main menu scene's root: its panels (the main menu's children, each known by the EPanel of its class's name,
	/// "Story" for StoryPanel, or by the table of the others) open one over the other on the client's panel stack; its menu buttons open them when the
	/// player may use them, with cues for what waits there; back from another scene, it shows again the panel that the
	/// scene was entered from; and it starts sign-in and stand-alone play.
	/// </summary>
	public class MainMenu2 : SceneSingleton<MainMenu2>
	{
		/// <summary>Where panels made at run time (dialogs, warnings) are put.</summary>
		public Transform LoadInPanelParent;
		public MessageBoxPanel MessageBox;
		public XPanel ChangeEmailPanel;
		/// <summary>The community band (friends and the social log), made in LoadInPanelParent the first time it is shown.</summary>
		public CommunityBandPanel CommunityBandPrefab;

		private readonly Dictionary<EPanel, PanelBehavior> behaviors = new Dictionary<EPanel, PanelBehavior>();
		private readonly List<KeyValuePair<EPanel, object>> openPanels = new List<KeyValuePair<EPanel, object>>();

		/// <summary>The panels whose class is not named after their EPanel.</summary>
		private static readonly Dictionary<string, EPanel> panelNames = new Dictionary<string, EPanel>
		{
			{ "PlayBuffetPanel", EPanel.PlayMenu },
			{ "CollectionBuffetPanel", EPanel.CollectionMenu },
			{ "AchievementPanel", EPanel.Achievements },
			{ "PortraitSelectionUi", EPanel.PortraitSelect },
			{ "DeckManager", EPanel.DeckSelect },
			{ "StoreBandPanel", EPanel.Store },
			{ "TermsOfServicePrivacyPolicyDialog", EPanel.TermsOfServicePrivacyPolicy },
		};

		private static ClientController client
		{
			get { return GlobalSingleton<ClientController>.Instance; }
		}

		public override bool Awake()
		{
			if (!base.Awake())
			{
				return false;
			}
			if (LoadInPanelParent == null)
			{
				LoadInPanelParent = transform;
			}
			foreach (var panel in GetComponentsInChildren<XPanel>(true))
			{
				registerPanel(panel);
			}
			registerPlayerProfile(EPanel.PlayerProfileMenu);
			registerPlayerProfile(EPanel.PlayerProfileDetails);
			var community = new PanelBehavior(EPanel.Community);
			community.Show = (pushed, immediate, param) => CommunityBandPanel.InstantiateAndShow(CommunityBandPrefab, LoadInPanelParent, param, pushed, immediate);
			community.Hide = (popped, immediate) =>
			{
				if (CommunityBandPanel.IsInstantiated)
				{
					CommunityBandPanel.Instance.Hide(immediate);
				}
			};
			behaviors[EPanel.Community] = community;
			// the register panel, made from GameDatabase's prefab in LoadInPanelParent the first time it is shown
			var register = new PanelBehavior(EPanel.RegisterInGamePanel);
			register.Show = (pushed, immediate, param) => RegisterInGamePanel.InstantiateAndShow(LoadInPanelParent, pushed, immediate);
			register.Hide = (popped, immediate) =>
			{
				if (RegisterInGamePanel.IsInstantiated)
				{
					RegisterInGamePanel.Instance.HideIfVisible(popped);
				}
			};
			behaviors[EPanel.RegisterInGamePanel] = register;
			return true;
		}

		private void Start()
		{
			ClientController.ApplicationInitialize();
			client.ResetPanelStack();
			XDebug.Log("Main menu: {0} panels, {1}", behaviors.Count, client.IsStandAlone ? "stand-alone" : client.ConnectionState.ToString());
			if (client.IsStandAlone || client.IsLoggedIn)
			{
				ShowPanel(EPanel.PlayMenu, true, null);
				TopBar.Init(null, true, NavButtonType.None, null, null);
				// back from another scene: the panel it was entered from (the scene stack's sub-scene), with its value
				EPanel resumed;
				if (client.CurrentScene != null && Enum.TryParse(client.CurrentScene.SubScene, out resumed) && resumed != EPanel.PlayMenu)
				{
					ShowPanel(resumed, true, client.CurrentScene.Value);
				}
			}
			else
			{
				ShowPanel(EPanel.LoginOrContinueAsGuest, true, null);
			}
		}

		private void registerPanel(XPanel panel)
		{
			string name = panel.GetType().Name;
			EPanel id;
			if (!panelNames.TryGetValue(name, out id) && !Enum.TryParse(name, out id)
				&& !(name.EndsWith("Panel") && Enum.TryParse(name.Substring(0, name.Length - "Panel".Length), out id)))
			{
				return;
			}
			var behavior = new PanelBehavior(id);
			// Band panels take the parameter they are shown with: Show(bool immediate, object param).
			var showWithParam = panel.GetType().GetMethod("Show", new[] { typeof(bool), typeof(object) });
			behavior.Show = (pushed, immediate, param) =>
			{
				panel.gameObject.SetActive(true);
				// while up it is the main menu's load-in panel, as a band panel made from its prefab is
				ClientController.SetModalStateForPanel(id, ModalState.MainMenuLoadInPanel, panel, pushed);
				if (showWithParam != null)
				{
					showWithParam.Invoke(panel, new object[] { immediate, param });
				}
				else
				{
					panel.Show(immediate);
				}
			};
			behavior.Hide = (popped, immediate) =>
			{
				ClientController.ClearOrSuppressModalStateForPanel(ModalState.MainMenuLoadInPanel, panel, popped);
				panel.Hide(immediate);
			};
			behaviors[id] = behavior;
		}

		/// <summary>
		/// The profile details panel (GameDatabase's prefab, made in LoadInPanelParent), shown by the client: the player's own
		/// for the menu's portrait (no parameter), the one the parameter names for the details (another's comes from the server).
		/// </summary>
		private void registerPlayerProfile(EPanel id)
		{
			var behavior = new PanelBehavior(id);
			behavior.Show = (pushed, immediate, param) =>
			{
				var show = param as ShowPlayerProfileParams ?? new ShowPlayerProfileParams(client.AccountId, true, null, 1.0f, null);
				client.ShowPlayerProfile(GameDatabase.Instance.prefabs.PlayerProfileDetailsPanel, this, LoadInPanelParent, show.Id, id,
					ModalState.MainMenuLoadInPanel, show.ClearHistory, pushed, immediate, show.Page, show.ScrollPos, show.Profile);
			};
			behavior.Hide = (popped, immediate) => PlayerProfileDetailsPanel.HideIfVisible(popped);
			behaviors[id] = behavior;
		}

		#region Panels
		/// <summary>Opens the panel over the open ones (the ones it may not stand with are hidden), with its parameter.</summary>
		public void ShowPanel(EPanel panel, bool immediate = false, object param = null)
		{
			int index = openPanels.FindIndex(entry => entry.Key == panel);
			if (index >= 0)
			{
				hideFrom(index + 1, immediate);
				openPanels[index] = new KeyValuePair<EPanel, object>(panel, param);
				client.PanelStack.SetValue(panel, param);
			}
			else
			{
				PanelBehavior behavior;
				if (openPanels.Count > 0 && behaviors.TryGetValue(openPanels[openPanels.Count - 1].Key, out behavior) && !behavior.Cohabitable.Contains(panel))
				{
					behavior.Hide?.Invoke(false, immediate);
				}
				openPanels.Add(new KeyValuePair<EPanel, object>(panel, param));
				client.PanelStack.Push(panel, param);
			}
			showTop(true, immediate);
		}

		/// <summary>Closes the panel (with forceAll, the panels over it too; else only when it is on top) and shows the one under it again.</summary>
		public void PopPanel(EPanel panel, bool forceAll = false, bool immediate = false)
		{
			int index = openPanels.FindLastIndex(entry => entry.Key == panel);
			if (index < 0)
			{
				PanelBehavior behavior;
				if (behaviors.TryGetValue(panel, out behavior))
				{
					behavior.Hide?.Invoke(true, immediate);
				}
				return;
			}
			if (!forceAll && index != openPanels.Count - 1)
			{
				XDebug.LogWarning("PopPanel({0}): not the top panel", panel);
				return;
			}
			hideFrom(index, immediate);
			showTop(false, immediate);
		}

		private void hideFrom(int index, bool immediate)
		{
			for (int i = openPanels.Count - 1; i >= index; --i)
			{
				// out of the list before it hides (the end of its modal state pops it again)
				EPanel hidden = openPanels[i].Key;
				openPanels.RemoveAt(i);
				PanelBehavior behavior;
				if (behaviors.TryGetValue(hidden, out behavior))
				{
					behavior.Hide?.Invoke(true, immediate);
				}
			}
			client.ResetPanelStack();
			foreach (var entry in openPanels)
			{
				client.PanelStack.Push(entry.Key, entry.Value);
			}
		}

		private void showTop(bool pushed, bool immediate)
		{
			if (openPanels.Count == 0)
			{
				return;
			}
			var top = openPanels[openPanels.Count - 1];
			PanelBehavior behavior;
			if (behaviors.TryGetValue(top.Key, out behavior))
			{
				behavior.Show?.Invoke(pushed, immediate, top.Value);
			}
			else
			{
				XDebug.Log("Main menu: panel {0} is not in the scene", top.Key);
			}
		}

		/// <summary>Closes the top band panel (a click beside it); the menu's first panel stays.</summary>
		public void TryPopBandPanel()
		{
			if (openPanels.Count > 1)
			{
				PopPanel(openPanels[openPanels.Count - 1].Key, false, false);
			}
		}

		/// <summary>A modal panel with a cancel button while the client waits (signing in, linking an account).</summary>
		public void ShowCancelModalPanel(string text, bool showSpinner)
		{
			ModalStates.Instance.Set(ModalState.CancelModalPanel, this, () => PopPanel(EPanel.CancelModalPanel, true, false));
			ShowPanel(EPanel.CancelModalPanel, false, text);
		}

		/// <summary>Opens the panel of the match type that the player is queued for.</summary>
		public void ShowMatchQueuePanel()
		{
			switch (client.MatchQueueMatchType)
			{
				case MatchType.Ranked: ShowPanel(EPanel.Ranked); break;
				case MatchType.Arena: ShowPanel(EPanel.Arena); break;
				case MatchType.TwoHG: ShowPanel(EPanel.Casual2v2); break;
				case MatchType.Versus: ShowPanel(EPanel.Casual1v1); break;
			}
		}

		public void ShowPlayerProfileAndMainMenu()
		{
			PopPanel(EPanel.PlayerProfileMenu, true, true);
			ShowPanel(EPanel.PlayerProfileMenu);
		}
		#endregion

		#region Menu
		public static bool StoreMenuValidateEnabled()
		{
			return !Globals.DemoMode && GlobalSingleton<ClientController>.Instance.HasPlayerData;
		}

		public static bool PacksMenuValidateEnabled()
		{
			return StoreMenuValidateEnabled() && GlobalSingleton<ClientController>.Instance.HasInventory;
		}

		public static bool CardsMenuValidateEnabled()
		{
			return GlobalSingleton<ClientController>.Instance.HasPlayerData;
		}

		public bool CollectionMenuValidateEnabled()
		{
			return client.HasPlayerData && client.HasCollection;
		}

		public bool QuestsMenuValidateEnabled()
		{
			return client.HasPlayerData && client.GetPlayerFlag(PlayerDataStatusFlags.DailyMissionsUnlocked);
		}

		/// <summary>Whether the player may open the panel; the tooltips say why not (or what it costs).</summary>
		public bool MenuValidate(EPanel panel, out string tooltip, out string tooltip2, out Color tooltip2Color)
		{
			tooltip = Localization.Get("Menu_" + panel + "_Tooltip");
			tooltip2 = string.Empty;
			tooltip2Color = Color.white;
			if (!client.HasPlayerData)
			{
				return false;
			}
			MatchType matchType = matchTypeOf(panel);
			if (matchType != MatchType.None && client.DisabledMatchTypes != null && client.DisabledMatchTypes.Contains(matchType))
			{
				tooltip2 = Localization.Get("Menu_Disabled");
				tooltip2Color = Color.red;
				return false;
			}
			bool online = matchType == MatchType.Ranked || matchType == MatchType.Arena || matchType == MatchType.Versus || matchType == MatchType.TwoHG;
			if (online && client.IsStandAlone)
			{
				tooltip2 = Localization.Get("Menu_RequiresServer");
				tooltip2Color = Color.red;
				return false;
			}
			if (matchType == MatchType.Ranked && !client.RankedModeUnlocked)
			{
				tooltip2 = Localization.GetFormatted("Menu_RequiresLevel", 5);
				tooltip2Color = Color.red;
				return false;
			}
			return true;
		}

		private static MatchType matchTypeOf(EPanel panel)
		{
			switch (panel)
			{
				case EPanel.Story: return MatchType.Story;
				case EPanel.Puzzle: return MatchType.Puzzle;
				case EPanel.Trials: return MatchType.Trials;
				case EPanel.Brawl: return MatchType.Brawl;
				case EPanel.Gauntlet: return MatchType.Gauntlet;
				case EPanel.Arena: return MatchType.Arena;
				case EPanel.Ranked: return MatchType.Ranked;
				case EPanel.Casual1v1: return MatchType.Versus;
				case EPanel.Casual2v2: return MatchType.TwoHG;
				default: return MatchType.None;
			}
		}

		public void MenuClick(EPanel panel, bool immediate, object param)
		{
			string tooltip, tooltip2;
			Color tooltip2Color;
			if (MenuValidate(panel, out tooltip, out tooltip2, out tooltip2Color))
			{
				ShowPanel(panel, immediate, param);
			}
		}

		public void PlayMenuClick() { MenuClick(EPanel.PlayMenu, false, null); }
		public void CollectionMenuClick() { if (CollectionMenuValidateEnabled()) ShowPanel(EPanel.CollectionMenu); }
		public void DeckClick() { if (CollectionMenuValidateEnabled()) ShowPanel(EPanel.DeckSelect); }
		public void StoreMenuClick() { if (StoreMenuValidateEnabled()) ShowPanel(EPanel.Store); }
		public void QuestsMenuClick() { if (QuestsMenuValidateEnabled()) ShowPanel(EPanel.DailyMissions); }
		public void CommunityMenuClick() { if (client.Social != null) ShowPanel(EPanel.Community); }
		public void ProfileClick() { if (client.HasPlayerData) ShowPanel(EPanel.PlayerProfileMenu); }

		/// <summary>Leaves the game (the escape menu's quit).</summary>
		public void QuitMenuClick()
		{
			Application.Quit();
		}

		/// <summary>Signs out and goes back to the sign-in panel.</summary>
		public void OnClickLogoutButton()
		{
			client.ClearLoginInfo();
			client.Disconnect();
			hideFrom(0, true);
			ShowPanel(EPanel.LoginOrContinueAsGuest, true, null);
		}
		#endregion

		#region Cues
		public bool StoryHasCue() { return client.GetCurrentStoryMission() != null; }
		public bool BrawlHasCue() { return client.BrawlGameInProgress; }
		public bool TrialsHasCue() { return client.Trials != null && client.Trials.HasNextBout; }
		public bool TourneyHasCue() { return client.TournamentsEnabled; }
		public bool PuzzleHasCue() { return client.PuzzleProgress != null && Puzzle.PuzzleHasCue(client.PuzzleProgress, client.PlayerLevel); }
		public bool Casual1v1HasCue() { return client.MatchQueueMatchType == MatchType.Versus; }
		public bool Casual2v2HasCue() { return client.MatchQueueMatchType == MatchType.TwoHG; }
		public bool RankedHasCue() { return client.MatchQueueMatchType == MatchType.Ranked; }
		public bool GauntletHasCue() { return client.GauntletInProgress; }
		public bool ArenaHasCue() { return client.ArenaInProgress; }
		public bool DecksHasCue() { return client.HasNewCards(); }
		public bool CollectionsHasCue() { return client.HasNewCards(); }
		public bool QuestsHasCue() { return client.CueDailyMissions || client.HasLevelUpRewardsToCollect() || client.HasMaatRewardsToCollect(); }
		public bool StoreHasCue() { return client.HasInventory && client.Inventory.Count > 0; }
		public bool ProfileHasCue() { return client.HasLevelUpRewardsToCollect() || client.HasMaatRewardsToCollect(); }
		public bool SocialHasChallengeCue()
		{
			Challenge challenge;
			Challenger challenger;
			return ClientController.GetActiveChallengeState(out challenge, out challenger);
		}
		#endregion

		#region Sign-in and story
		/// <summary>Signs in with the saved account id and token.</summary>
		public void loginWithToken()
		{
			var info = client.LoginInfo;
			if (info == null || !info.AccountId.IsValid || string.IsNullOrEmpty(info.Token))
			{
				ShowPanel(EPanel.LoginOrContinueAsGuest, true, null);
				return;
			}
			client.ConnectAndLogin(ClientController.LoginParameters.LoginWithToken(info.AccountId, info.Token, null, onLoggedIn, onLoginFailed));
		}

		public void CreateAndLoginToGuestAccount()
		{
			client.ConnectAndLogin(ClientController.LoginParameters.CreateGuestAccount(null, onLoggedIn, onLoginFailed));
		}

		/// <summary>Signs in to the website's account of the email with its password.</summary>
		public void LoginWithPassword(string email, byte[] password)
		{
			client.ConnectAndLogin(ClientController.LoginParameters.LoginWithPassword(email, password, null, onLoggedIn, onLoginFailed, null));
		}

		/// <summary>Signs in again to the guest account saved on this machine.</summary>
		public void LoginToGuestAccount(DBID accountId, string password)
		{
			client.ConnectAndLogin(ClientController.LoginParameters.LoginAsGuest(accountId, password, null, onLoggedIn, onLoginFailed));
		}

		// The play menu shows the player's data: it opens when the server has sent it.
		private void onLoggedIn()
		{
			Action<NetMessage> onPlayerData = null;
			onPlayerData = message =>
			{
				client.MessageHandler.Unregister(EMessage.GetPlayerData, onPlayerData);
				hideFrom(0, true);
				ShowPanel(EPanel.PlayMenu, true, null);
				TopBar.Init(null, true, NavButtonType.None, null, null);
			};
			client.MessageHandler.Register(EMessage.GetPlayerData, onPlayerData);
			client.RetrievePlayerData(true);
		}

		private void onLoginFailed(ClientController.LoginParameters loginParameters, string error)
		{
			GameDialog.ShowOk(Localization.TryLocalize(error));
			ShowPanel(EPanel.LoginOrContinueAsGuest, true, null);
		}

		/// <summary>A new player goes straight into the first story mission, once.</summary>
		public bool ShouldStartStory001Immediately
		{
			get
			{
				if (client.HasStartedStory001ImmediatelyOnLogin || !client.HasMissionState)
				{
					return false;
				}
				MissionData mission = client.GetCurrentStoryMission();
				return mission != null && !client.MissionState.IsComplete(mission.Guid) && client.PlayerLevel <= 1;
			}
		}

		public void BeginStory001()
		{
			client.HasStartedStory001ImmediatelyOnLogin = true;
			MissionData mission = client.GetCurrentStoryMission();
			if (XDebug.Verify(mission != null))
			{
				client.BeginStoryMission(mission);
			}
		}
		#endregion

		public static void InitializePortrait(RawImage image, GUID portrait, float aspectRatio)
		{
			if (!XDebug.Verify(image != null) || !portrait.IsValid)
			{
				return;
			}
			Texture2D texture = CardUtil.LoadTexture(portrait, ArtTextureQuality.Default);
			if (texture != null)
			{
				image.texture = texture;
				image.uvRect = ArtDatabase.Instance.GetUVRect(portrait, texture, aspectRatio);
			}
		}
	}
}

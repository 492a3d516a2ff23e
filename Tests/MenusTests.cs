using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;
using static TestHost;

/// <summary>
/// xUnit builds a new instance for each test. The engine loop is reset before each one, and a
/// server that an online test started is disposed after it.
/// </summary>
public class MenusTests : IDisposable
{
	private ServerHost server;

	public MenusTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
	}

	[Fact]
	public void DraftPicksResizerGrowsOverItsTransitionThenReportsEachCompletionOnce()
	{
		var go = new GameObject("Picks", typeof(RectTransform));
		var resizer = go.AddComponent<DraftPicksContainerResizer>();
		// The target is 100 x 40, reached over 0.5 s.
		resizer.RectTransform = go.GetComponent<RectTransform>();
		resizer.sizeDeltaOn = new Vector2(100f, 40f);
		resizer.TransitionSec = 0.5f;
		var completions = new List<bool>();
		resizer.OnLerpComplete += (sender, args) => completions.Add(args.IsOn);

		resizer.IsOn = true;
		// 15 frames at 1/60 s are 0.25 s, half the transition, so the width is about 50. The range
		// allows for easing and frame timing.
		for (int i = 0; i < 15; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.InRange(resizer.RectTransform.sizeDelta.x, 45f, 55f);
		Assert.Empty(completions);
		// 30 more frames bring the total to 0.75 s, past the 0.5 s transition. The size is then
		// exactly the target, and the completion has been reported once.
		for (int i = 0; i < 30; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.Equal(new Vector2(100f, 40f), resizer.RectTransform.sizeDelta);
		Assert.Equal(new[] { true }, completions);

		bool? once = null;
		// The callback passed here runs once. The event still reports this completion too, so the
		// list gains only false.
		resizer.SetIsOnWithComplete(false, (sender, args) => once = args.IsOn);
		// 40 frames are about 0.67 s, longer than the transition.
		for (int i = 0; i < 40; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.Equal(Vector2.zero, resizer.RectTransform.sizeDelta);
		Assert.False(once);
		Assert.Equal(new[] { true, false }, completions);
	}

	[Fact]
	public void SeasonUpgradeDropsLeaguesWhoseIdsNameAnotherSeasonTierOrIndex()
	{
		// Ids are made from season, tier and index. "a" matches season 3, Silver, index 1. "b"
		// names season 2. "c" has index 5 but its id names index 1. Only "a" is kept.
		var good = SeasonInfo.MakeLeagueDbid(3, RankTier.Silver, 1);
		var otherSeason = SeasonInfo.MakeLeagueDbid(2, RankTier.Silver, 2);
		var leagues = new Dictionary<string, object>
		{
			{ "a", new Dictionary<string, object> { { "Index", 1L }, { "Dbid", good.ToString() } } },
			{ "b", new Dictionary<string, object> { { "Index", 2L }, { "Dbid", otherSeason.ToString() } } },
			{ "c", new Dictionary<string, object> { { "Index", 5L }, { "Dbid", good.ToString() } } },
		};
		var season = new Dictionary<string, object>
		{
			{ "Index", 3L },
			{ "Tiers", new Dictionary<string, object> { { "Silver", new Dictionary<string, object> { { "Leagues", leagues } } } } },
		};

		Assert.True(SeasonInfoVersioner.Convert(11, 12, season));
		Assert.Equal(new[] { "a" }, leagues.Keys);
	}

	// The first scene's objects on the test's data folder (the stand-alone client and the graphics settings), on the main menu.
	private static ClientController StartClient(string folder, bool keep = false)
	{
		TestHost.FreshData(folder, keep);
		return TestHost.StartStandAloneClient();
	}

	// The main menu, whose scene holds MainMenu2 and the escape menu that its menu button opens.
	private static EscapeMenu OpenMainMenuEscapeMenu(ClientController client)
	{
		// includeInactive is true because the escape menu is hidden until it is toggled.
		EscapeMenu menu = MainMenu2.Instance.GetComponentInChildren<EscapeMenu>(true);
		menu.ToggleEscapeMenu();
		return menu;
	}

	// A stand-alone story game on the board, whose combat scene holds the escape menu and the match id panel, until its play begins.
	private static GameController StartStoryGameWithEscapeMenu(string folder)
	{
		TestHost.FreshData(folder);
		var board = BoardTests.BeginStoryOnTheBoard();
		// the escape key's handler opens the escape menu over the game
		board.EscapeMenu.ToggleEscapeMenu();
		return board;
	}

	[Fact]
	public void OptionsFromTheMainMenuEscapeMenuApplyAudioGraphicsAndGameSettingsAndKeepThemOverARestart()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("Options");
			EscapeMenu menu = OpenMainMenuEscapeMenu(client);
			menu.Options.Instance.onClick.Invoke();
			// The condition never holds, so the step count alone bounds the wait.
			BoardTests.Step(10, () => false);
			var options = OptionsPanel.Instance;
			// The music slider is found by its channel, not by its place in the list.
			var music = options.GetComponentInChildren<OptionsAudioPanel>().Settings.Single(setting => setting.AudioEnum == SettingsController.EAudio.Music).Slider;
			Assert.Equal("Music", music.GetComponentInChildren<Text>().text);
			music.value = 0.25f;
			var graphics = options.GetComponentInChildren<OptionsGraphicsPanel>();
			Assert.Equal("1920 x 1080", graphics.ResolutionDropdown.options[graphics.ResolutionDropdown.value].text);
			graphics.AntiAliasingToggle.isOn = true;
			options.GetComponentInChildren<OptionsGamePanel>().DifficultyToggle.isOn = true;
			menu.Resume.Instance.onClick.Invoke();
			BoardTests.Step(60, () => false);

			Assert.False(menu.gameObject.activeSelf);
			// The mixed volume is the channel's value times the master's, here 0.25 *
			// DefaultVolume. Five decimals absorb float rounding.
			Assert.Equal(0.25f * SettingsController.DefaultVolume, SettingsController.Instance.GetVolume(SettingsController.EAudio.Music, true), 5);
			// The anti-aliasing toggle turned on gives 4x MSAA. After the restart it reads back as
			// MSAAx4.
			Assert.Equal(4, QualitySettings.antiAliasing);
			Assert.Equal(GameDifficulty.Hard, client.Difficulty);
		}));
		// a restart loads them again: the client its local player, the graphics and audio settings their player prefs
		EngineLoop.Reset();
		var again = StartClient("Options", keep: true);
		BoardTests.Step(1, () => false);
		Assert.Equal(GameDifficulty.Hard, again.Difficulty);
		Assert.Equal(AntiAliasLevelT.MSAAx4, QualitySettingsManager.Instance.AntiAliasLevel);
		// Unmixed, the music volume is the slider's own 0.25.
		Assert.Equal(0.25f, SettingsController.Instance.GetVolume(SettingsController.EAudio.Music, false));
	}

	[Fact]
	public void MainMenuEscapeMenuOpensTheGuideOffersNoLogoutStandAloneAndQuits()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			EscapeMenu menu = OpenMainMenuEscapeMenu(StartClient("MainMenuEscape"));
			// On the main menu there is no game, so Concede is locked.
			Assert.False(menu.Concede.Interactable);
			menu.Guide.Instance.onClick.Invoke();
			var guide = menu.SubmenuParent.GetComponentInChildren<GuidePanel>();
			Assert.True(guide.gameObject.activeSelf);
			guide.CloseButton.Instance.onClick.Invoke();
			Assert.False(guide.gameObject.activeSelf);
			Assert.True(menu.LerpToggleCanvasGroup.IsOn);
			// Stand-alone, the suspend button reads Quit and asks the application to quit.
			Assert.Equal("Quit", Label(menu.Suspend));
			menu.Suspend.Instance.onClick.Invoke();
			Assert.True(Application.quitRequested);
		}));
	}

	[Fact]
	public void InGameEscapeMenuConcedeGivesTheStoryGameToTheAi()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			GameController board = StartStoryGameWithEscapeMenu("Concede");
			Assert.Equal("Concede", Label(board.EscapeMenu.Concede));
			board.EscapeMenu.Concede.Instance.onClick.Invoke();
			// Up to 3000 frames: until the game is over, its presentations have played and the
			// menu has closed.
			BoardTests.Step(3000, () => board.SynchedSGame.IsGameOver && GamePerformer.Instance.PresentationQueueEmpty && !board.EscapeMenu.gameObject.activeSelf);

			// Seat 0 conceded, so only seat 1, the AI, wins.
			Assert.Equal(new[] { 1 }, board.SynchedSGame.Winners.Select(player => player.Index));
			Assert.False(board.EscapeMenu.gameObject.activeSelf);
		}));
	}

	[Fact]
	public void InGameEscapeMenuShowsTheDailyMissionsAndSuspendLeavesTheStoryGameForTheMainMenu()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			GameController board = StartStoryGameWithEscapeMenu("Suspend");
			EscapeMenu menu = board.EscapeMenu;
			Assert.Equal(new[] { "Resume", "Options", "Missions", "Guide", "Suspend" }, new[] { menu.Resume, menu.Options, menu.Missions, menu.Guide, menu.Suspend }.Select(Label));
			board.EscapeMenu.Missions.Instance.onClick.Invoke();
			Assert.True(DailyMissionsPanel.Instance.IsActive() && board.EscapeMenu.SubmenuParentBoxedCanvas.IsOn);
			Assert.Equal("Show achievements", Label(menu.SubmenuButton));
			board.EscapeMenu.Suspend.Instance.onClick.Invoke();
			BoardTests.Step(600, () => SceneManager.GetActiveScene().name != "combat");

			Assert.Equal("MainMenu2", SceneManager.GetActiveScene().name);
			// Suspend leaves the game unfinished.
			Assert.False(board.SynchedSGame.IsGameOver);
		}));
	}

	[Fact]
	public void AudioMuteSilencesItsChannelAndLocksItsSliderAndMasterMuteSilencesAllUntilDefaultsAreRestored()
	{
		// the audio page of the options that the main menu's escape menu opens
		OpenMainMenuEscapeMenu(StartClient("AudioOptions")).Options.Instance.onClick.Invoke();
		BoardTests.Step(10, () => false);
		var audio = OptionsPanel.Instance.GetComponentInChildren<OptionsAudioPanel>();
		var settings = SettingsController.Instance;
		// The panel's list holds master first, then music.
		OptionsAudioPanel.AudioSetting master = audio.Settings[0], music = audio.Settings[1];

		// Muting a channel zeroes its volume and locks its slider.
		music.Toggle.isOn = true;
		Assert.False(music.Slider.interactable);
		Assert.Equal(0f, settings.GetVolume(SettingsController.EAudio.Music, true));
		music.Toggle.isOn = false;
		// The master mute zeroes the music volume but leaves the music slider usable.
		master.Toggle.isOn = true;
		Assert.True(music.Slider.interactable);
		Assert.Equal(0f, settings.GetVolume(SettingsController.EAudio.Music, true));

		Assert.Equal("Restore defaults", Label(audio.RestoreDefaultsButton));
		// Selecting the button restores the defaults.
		audio.RestoreDefaultsButton.Instance.Select();
		Assert.False(master.Toggle.isOn);
		Assert.True(master.Slider.interactable);
		// With master and music both at their default, the mixed volume is DefaultVolume squared.
		Assert.Equal(SettingsController.DefaultVolume * SettingsController.DefaultVolume, settings.GetVolume(SettingsController.EAudio.Music, true), 5);
	}

	[Fact]
	public void TurningShadowsOffTurnsOffAndLocksTheirQualityAndDisablesThemUntilTurnedOnAtLowQuality()
	{
		// the graphics page of the options that the main menu's escape menu opens (the first scene holds the graphics settings)
		OpenMainMenuEscapeMenu(StartClient("GraphicsOptions")).Options.Instance.onClick.Invoke();
		BoardTests.Step(10, () => false);
		var graphics = OptionsPanel.Instance.GetComponentInChildren<OptionsGraphicsPanel>();
		Assert.True(graphics.ShadowsEnabledToggle.isOn && graphics.ShadowQualityToggle.isOn);

		graphics.ShadowsEnabledToggle.isOn = false;
		BoardTests.Step(1, () => false);
		// Shadows off turns the quality toggle off and locks it, and the engine's shadows are
		// disabled.
		Assert.False(graphics.ShadowQualityToggle.isOn || graphics.ShadowQualityToggle.interactable);
		Assert.Equal(ShadowQuality.Disable, QualitySettings.shadows);

		graphics.ShadowsEnabledToggle.isOn = true;
		BoardTests.Step(1, () => false);
		// Shadows back on unlock the quality toggle, which stays off: low quality, which gives
		// hard shadows only.
		Assert.True(graphics.ShadowQualityToggle.interactable);
		Assert.Equal(ShadowQualityT.Low, QualitySettingsManager.Instance.ShadowQuality);
		Assert.Equal(ShadowQuality.HardOnly, QualitySettings.shadows);
	}

	// Crafting, card back and portrait selection.

	[Fact]
	public void PortraitChosenFromTheMainMenuIsTheStandAlonePlayersOverARestartAndLockedOnesCannotBeChosen()
	{
		var portrait = new GUID(51002);
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("Portrait");
			var ui = MainMenu2.Instance.GetComponentInChildren<PortraitSelectionUi>(true);
			// the profile's portrait button; the reward portrait is shown locked until the player wins it
			MainMenu2.Instance.ShowPanel(EPanel.PortraitSelect);
			// Slot 1 of the scroll view holds the reward portrait.
			ui.PortraitScrollView.Select(1);
			Assert.Equal(portrait, ui.PortraitScrollView.CurrentSlug.Art);
			// OK stays locked while the shown portrait is locked.
			Assert.False(ui.OKButton.Instance.Interactable);
			var rewards = new Rewards();
			rewards.AddPortrait(portrait);
			// The panel is shown and the slot selected again after the reward, so the unlocked
			// state is read anew.
			client.ApplyRewards(rewards, BrisaTec.Ccg.MatchType.Story, false);
			MainMenu2.Instance.ShowPanel(EPanel.PortraitSelect);
			ui.PortraitScrollView.Select(1);
			Assert.True(ui.OKButton.Instance.Interactable);
			ui.OKButton.Instance.onClick.Invoke();
			BoardTests.Step(60, () => false);

			Assert.Equal(portrait, client.Portrait);
			Assert.True(ui.PanelHidden);
		}));
		EngineLoop.Reset();
		// Started on the kept data, the client has the chosen portrait.
		Assert.Equal(portrait, StartClient("Portrait", keep: true).Portrait);
	}

	[Fact]
	public void CraftingPanelOffersToMakeACardOnlyWithItsEssenceAndStandAloneTheMakeLeavesEssenceAndCollection()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("Crafting");
			var rare = new GUID(1004);
			// the collection's card, zoomed, shows its info with its crafting panel
			client.ShowCardCollection();
			Run(() => CardCollectionUi.IsInstantiated && CardCollectionUi.Instance.FindCard(rare) != null);
			var card = CardCollectionUi.Instance.FindCard(rare);
			var panel = CardCollectionUi.Instance.CraftingPanel;
			DeckTests.DoubleClick(card);
			// With no essence, Make is locked. Unmake offers +100.
			Assert.False(panel.MakeButton.Instance.Interactable);
			Assert.Matches("^Unmake\n.*>\\+100<", panel.UnmakeButton.Text);

			var rewards = new Rewards();
			// 400 essence is exactly the make price shown as -400.
			rewards.AddEssence(400);
			client.ApplyRewards(rewards, BrisaTec.Ccg.MatchType.Story, false);
			DeckTests.Unzoom(card);
			DeckTests.DoubleClick(card);
			Assert.True(panel.MakeButton.Instance.Interactable);
			Assert.Matches("^Make\n.*>-400<", panel.MakeButton.Text);
			panel.MakeButton.Instance.onClick.Invoke();
			BoardTests.Step(5, () => false);

			// Stand-alone, the make changes neither: the essence is still 400, the count still 3,
			// and the buttons are usable again.
			Assert.Equal(400, client.Essence);
			Assert.Equal(3u, client.Collection.GetCardCount(rare));
			Assert.True(panel.MakeButton.Instance.Interactable && panel.Interactable);
		}));
	}

	[Fact]
	public void CardbackSelectionListsTheCardbacksAndSelectsAnUnlockedOneButNotALockedOne()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			// the deck editor's naming screen shows its deck's card back and, on its card back page, its card materials
			DeckTests.OpenEditorOnNewDeck(StartClient("Cardback"));
			DeckEditorUi editor = DeckEditorUi.Instance;
			Deck deck = editor.Deck;
			Click(editor.EditNameButton);
			editor.ArtSelectorUi.SelectCardBackButton.isOn = true;
			var ui = editor.ArtSelectorUi.CardbackSelection;
			BoardTests.Step(1, () => false);

			// Slot 2 holds a locked card back. Selecting it leaves the deck's card back as the
			// selection.
			ui.ScrollView.Select(2);
			Assert.Equal(new GUID(61003), ui.ScrollView.CurrentSlug.Cardback.CardbackBackground);
			Assert.Equal(deck.Cardback, ui.SelectedCardback);
			// Slot 1 holds an unlocked one, which becomes the selection and the preview.
			ui.ScrollView.Select(1);
			Assert.Equal(new GUID(61001), ui.SelectedCardback.CardbackBackground);
			Assert.Equal(ui.SelectedCardback, ui.PreviewSlug.Cardback);
		}));
	}

	[Fact]
	public void AutoUnmakeCountsStandAloneTheCopiesBeyondTheDeckMaximumAndTheEssenceTheyGive()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("AutoUnmake");
			// three more copies of a rare creature the player owns three of, as from opened packs
			client.AddCardToCollection(new GUID(1004), 3);
			// the collection (the main menu's Collection item) and its auto-unmake button, which opens its panel
			client.ShowCardCollection();
			// Up to 600 frames for the collection scene, then 2 more frames so its panels are set
			// up.
			BoardTests.Step(600, () => CardCollectionUi.IsInstantiated);
			BoardTests.Step(2, () => false);
			var panel = CardCollectionUi.Instance.AutoUnmakePanel;
			Assert.True(CardCollectionUi.Instance.AutoUnmakeButton.Instance.Interactable);
			Click(CardCollectionUi.Instance.AutoUnmakeButton);
			BoardTests.Step(2, () => false);

			// Six copies with a deck maximum of four leave 2 extra. At 100 essence each, as Unmake
			// offers, that gives 200.
			Assert.Equal("2", panel.CardCount.text);
			Assert.Equal("200", panel.Essence.text);
			Assert.True(panel.OKButton.Instance.Interactable);
		}));
	}

	[Fact]
	public void MainMenuPortraitOpensThePlayersProfileFromTheLocalSaveAndAChosenPortraitIsSaved()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = StartClient("Profile");
			// Level 2 begins at 100 experience, so 150 is 50 of the 150 toward the next level.
			client.LocalPlayerSave.Experience = 150;
			client.LocalPlayerSave.Level = 2;
			client.LocalPlayerSave.PlayStats.RecordWin(BrisaTec.Ccg.MatchType.Story);
			var reward = new GUID(51002);
			client.LocalPlayerSave.UnlockedPlayerPortraits.Add(reward);
			// Saved locally and restarted, so the profile reads the save, not the live values.
			client.LocalPlayerSave.SaveLocal();
			EngineLoop.Reset();
			client = StartClient("Profile", keep: true);
			BoardTests.Step(10, () => false);
			var bar = MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>();
			Assert.Equal(client.PlayerName, bar.Name.text);
			Assert.Equal("2", bar.Level.text);
			Assert.Equal("150", bar.Experience.text);
			// 50 of 150 fills a third of the frame.
			Assert.Equal(bar.ExperienceFrame.Width / 3f, bar.ExperienceBar.Width, 0);

			bar.PortraitButton.Instance.onClick.Invoke();
			BoardTests.Step(10, () => false);
			var details = PlayerProfileDetailsPanel.Instance;
			Assert.True(details.IsActive() && details.IsMe);
			Assert.Equal(client.PlayerName, details.NameField.text);
			Assert.Equal("2", details.LevelValue.text);
			// The one story win recorded above.
			Assert.Equal("1", details.CareerWinsValue.text);
			Assert.Equal((50, 150), (details.ExperienceBar.CurrentValue, details.ExperienceBar.MaximumValue));
			Assert.Equal("Unranked", details.CurrentRankValue.text);
			Assert.Equal("Fire Bolt", details.FavoriteCardValue.text);
			Assert.NotNull(details._Portrait.portraitImage.texture);

			// the player's portrait opens the portrait selection; the reward portrait chosen there is the player's
			details.PortraitButton.onClick.Invoke();
			var selection = PortraitSelectionUi.Instance;
			Assert.True(selection.PanelShown);
			// The slot is found by the reward's art, so its place in the list does not matter.
			selection.PortraitScrollView.SnapTo(selection.PortraitScrollView.Content.GetComponentsInChildren<PortraitSlug>().ToList().FindIndex(slug => slug.Art == reward));
			selection.OKButton.Instance.onClick.Invoke();
			BoardTests.Step(60, () => false);
			Assert.Equal(reward, client.Portrait);
			// OK takes the selection off the panel stack.
			Assert.False(client.PanelStack.Contains(EPanel.PortraitSelect));
		}));
		// and is kept in the local save
		EngineLoop.Reset();
		Assert.Equal(new GUID(51002), StartClient("Profile", keep: true).Portrait);
	}

	[Fact]
	public void ProfileCollectionCompletionCountsCopiesUpToTheDeckLimitAndNoHiddenCards()
	{
		StartClient("Completion");
		var four = new CardList();
		// Four and nine copies give the same completion, so copies count only up to the deck
		// limit.
		four.SetCardCount(new GUID(1001), 4u, false);
		var more = new CardList();
		more.SetCardCount(new GUID(1001), 9u, false);
		// The copies of 7001 change nothing either.
		more.SetCardCount(new GUID(7001), 3u, false);

		float[] percents = PlayerProfileData.GetCollectionCompletionPercent(CardSet.Core, PlayerProfileData.GetCollectionCompletionCount(four));
		Assert.Equal(percents, PlayerProfileData.GetCollectionCompletionPercent(CardSet.Core, PlayerProfileData.GetCollectionCompletionCount(more)));
		Assert.True(percents[0] > 0f && percents[0] < 1f);
		// All entries after the first stay zero.
		Assert.Equal(new[] { 0f, 0f, 0f }, percents.Skip(1));
	}

	// Signed in, one's own profile (the player's bar's portrait) shows what its code writes: the experience bar's and the
	// collection progress's texts, the link and account buttons' words, the next level's progress, the reward slugs' Claim
	// and a reward's tooltip on hover.
	[Fact]
	public void SignedInOwnProfileShowsItsProgressTextsButtonWordsAndARewardsTooltip()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("ProfileTexts", server);
			var won = new Rewards();
			won.AddExperience(100);
			// 100 experience takes a new guest to level 2, with 0 of 150 toward level 3.
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			Run(() => client.PlayerLevel == 2);
			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().PortraitButton);
			// Waits until both level slugs are built.
			Run(() => PlayerProfileDetailsPanel.Instance != null && PlayerProfileDetailsPanel.Instance.PlayerLevelScroll.content.GetComponentsInChildren<PlayerLevelSlug>().Length == 2);
			var details = PlayerProfileDetailsPanel.Instance;
			Assert.Equal("0 / 150", details.ExperienceBar.Text.text);
			Assert.Equal(new[] { "25%", "62%", "25%", "75%" }, new[] { details.CollectionProgressCommon, details.CollectionProgressUncommon, details.CollectionProgressRare,
				details.CollectionProgressMythic }.Select(progress => progress.PercentText.text));
			Assert.Equal(new[] { "Link to Google", "Link to Facebook", "Link to ObvaBex", "Language", "Log out" }, new[] { details.LinkToGoogleButton,
				details.LinkToFacebookButton, details.LinkToObvaBexButton, details.LanguageButton, details.LogoutButton }.Select(Label));

			// level 2 reached offers its claim, level 3 shows the experience toward it; the Ma'at rewards offer their claim
			PlayerLevelSlug Slug(int level) => details.PlayerLevelScroll.content.GetComponentsInChildren<PlayerLevelSlug>().Single(slug => slug.RewardLevel == level);
			Assert.Equal("Claim", Label(Slug(2).ClaimButton));
			Assert.Equal("0 / 150", Slug(3).ProgressBar.Text.text);
			Assert.Equal("Claim", Label(details.MaatRewardsScroll.content.GetComponentInChildren<MaatRewardSlug>().ClaimButton));
			// Hover is simulated by calling the pointer handler directly.
			Slug(2).Rewards[0].OnPointerEnter(null);
			Run(() => details.TooltipParent.GetComponentInChildren<UITooltip>() != null);
			Assert.Equal("100 gold", details.TooltipParent.GetComponentInChildren<UITooltip>().Text.text);
		}));
	}

	// Friends, finding players, the community band with its social log, challenges and another player's profile,
	// online: the client's player and another player of the stand-in.

	// The other player (an earlier guest's account, signed in again by the test's own connection) and the client's
	// player, a new guest on the main menu with the social data the server sent.
	private OtherPlayer SignInTwoPlayers(string folder, out ClientController client)
	{
		// Kept in the field so Dispose stops the server after the test.
		server = new ServerHost();
		OtherPlayer other = TestHost.SignInOtherPlayer(folder + "Other", server);
		client = TestHost.StartOnlineClient(folder, server);
		TestHost.SignInAsNewGuest(client);
		// An out parameter cannot be captured by a lambda, so a local copy is used in the wait.
		var signedIn = client;
		TestHost.Run(() => signedIn.Social != null);
		return other;
	}

	// The main menu's community button opens the band; the player follows the other (the ladder's and the match history's
	// menus), who is then listed.
	private static CommunityFriendEntry FollowInTheCommunityPanel(OtherPlayer other)
	{
		MainMenu2.Instance.CommunityMenuClick();
		// Performed through the manager, as the ladder's and match history's menus do.
		ClientSocialManager.Instance.PerformSocialAction(SocialAction.Follow, other.Name, other.AccountId, GUID.Invalid, DateTime.UtcNow);
		RunUntilTheLogShows("You follow " + other.Name + ".");
		return CommunityPanel.Instance.Content.GetComponentInChildren<CommunityFriendEntry>();
	}

	private static string[] SocialLog()
	{
		return SocialLogPanel.Instance.Content.GetComponentsInChildren<SocialLogEntry>().Select(entry => entry.Text.text).ToArray();
	}

	// The server tells of an action after it has sent the new state: once the open social log shows it, the state is in.
	private static void RunUntilTheLogShows(string line)
	{
		TestHost.Run(() => SocialLog().Contains(line));
		Assert.Contains(line, SocialLog());
	}

	[Fact]
	public void PlayerFollowsAndFavoursTheOtherWhoIsToldThenBlocksAndUnblocksThem()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("Follow", out ClientController client);
			CommunityFriendEntry entry = FollowInTheCommunityPanel(other);
			Assert.Equal(other.Name, entry.Name.text);
			Assert.Equal("Online", entry.Status.text);
			TestHost.Run(() => other.Last<SocialNotify_FeCl>() != null);
			// The other player is told who follows them.
			Assert.Equal((SocialNotify.FollowedBy, client.PlayerName), (other.Last<SocialNotify_FeCl>().Type, other.Last<SocialNotify_FeCl>().Other.Name));

			entry.Favorite.onClick.Invoke();
			RunUntilTheLogShows(other.Name + " is one of your favourites.");
			entry = CommunityPanel.Instance.Content.GetComponentInChildren<CommunityFriendEntry>();
			Assert.True(entry.IsFavorite);
			Assert.Equal(CommunityPanel.Instance.FavoriteOn, entry.Favorite.image.sprite);
			// The favourite flag also reaches the other player's list of followers.
			Assert.True(other.Last<ClientSocial_FeCl>().Social.Followers.Single().IsFavorite);

			// the entry's menu blocks them: they are no friend any more, until unblocked (the ladder's menu)
			entry.MenuButton.onClick.Invoke();
			// The context menu's third item blocks.
			CommunityPanel.Instance.ContextMenu.Items[2].OnPointerClick(null);
			RunUntilTheLogShows("You block " + other.Name + ".");
			Assert.True(client.Social.IsBlocking(other.AccountId));
			Assert.Null(CommunityPanel.Instance.Content.GetComponentInChildren<CommunityFriendEntry>());
			// Blocking also removes the follow on the other player's side.
			Assert.Empty(other.Last<ClientSocial_FeCl>().Social.Followers);
			ClientSocialManager.Instance.PerformSocialAction(SocialAction.Unblock, other.Name, other.AccountId, GUID.Invalid, DateTime.UtcNow);
			RunUntilTheLogShows("You no longer block " + other.Name + ".");
			// Unblocking does not bring the follow back.
			Assert.False(client.Social.IsBlocking(other.AccountId) || client.Social.IsFollowing(other.AccountId));
		}));
	}

	[Fact]
	public void OtherPlayersProfileOpensFromTheirCommunityEntryWithTheirAccountsData()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("OtherProfile", out ClientController client);
			FollowInTheCommunityPanel(other).MenuButton.onClick.Invoke();
			// The context menu's first item opens the profile.
			CommunityPanel.Instance.ContextMenu.Items[0].OnPointerClick(null);
			// The panel can exist before the other player's data fills in its name.
			TestHost.Run(() => PlayerProfileDetailsPanel.Instance != null && PlayerProfileDetailsPanel.Instance.NameField.text != string.Empty);

			var details = PlayerProfileDetailsPanel.Instance;
			Assert.False(details.IsMe);
			Assert.Equal(other.Name, details.NameField.text);
			// The other player's account is new, so its level is 1.
			Assert.Equal("1", details.LevelValue.text);
			Assert.Equal("Unranked", details.CurrentRankValue.text);
			Assert.Equal("Fire Bolt", details.FavoriteCardValue.text);
			Assert.True(client.PanelStack.Contains(EPanel.PlayerProfileDetails));
		}));
	}

	[Fact]
	public void OtherPlayerFoundByNameFromTheTwoVersusTwoPanelIsChallengedAndAcceptsAndBothQueueForTheChallenge()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("FindPlayer", out ClientController client);
			// the other follows the player, who is told and knows them on line
			other.Perform(SocialAction.Follow, client);
			TestHost.Run(() => client.Social.Followers != null && client.Social.Followers.Count == 1);
			// the two-versus-two panel's places, an opponent's finding a player in a dialog over the overlay camera's canvas
			MainMenu2.Instance.MenuClick(EPanel.Casual2v2, true, null);
			var panel = MainMenu2.Instance.GetComponentInChildren<Casual2v2Panel>();
			// Slot 0 is the player's own place and has no button. Slot 1 is the ally's place and
			// slot 2 an opponent's.
			Assert.False(panel.PlayerSlots[0].Button0.gameObject.activeSelf);
			Assert.Equal("Invite", panel.PlayerSlots[1].Button0.Text);

			TestHost.Click(panel.PlayerSlots[2].Button0);
			var found = OverlayCamera.Instance.Canvas.GetComponentInChildren<FindPlayerDialog>();
			found.TabContainer.GetComponentsInChildren<Toggle>()[3].isOn = true;
			// Typed in upper case, the name is still found.
			found.SearchInputField.Text = other.Name.ToUpperInvariant();
			// Ending the edit starts the search, so the event is raised by hand.
			found.SearchInputField.Instance.onEndEdit.Invoke(found.SearchInputField.Text);
			TestHost.Run(() => found.PlayerScroll.content.GetComponentInChildren<FindPlayerEntry>() != null);
			var entry = found.PlayerScroll.content.GetComponentInChildren<FindPlayerEntry>();
			Assert.Equal((other.AccountId, other.Name), (entry.AccountId, entry.NameText.text));
			// Clicking the entry picks it, and Select sends the challenge.
			entry.OnPointerClick(null);
			TestHost.Click(found.SelectButton);

			TestHost.Run(() => other.Last<SocialNotify_FeCl>()?.Type == SocialNotify.Challenged2v2By);
			other.Perform(SocialAction.AcceptChallenge, client);
			TestHost.Run(() => client.InMatchQueue && other.Last<QueueChallengeGame_FeCl>() != null);
			Assert.Equal(MatchType.TwoHG, client.MatchQueueMatchType);
			// The challenge is queued with the player's equipped deck.
			Assert.Equal(client.PlayerData.EquippedDeckId, client.MatchSelectedDeckId);
			// Both sides share the challenge's match group, and the other player sees the client
			// as challenger.
			Assert.Equal(client.Social.CurrentChallenge.MatchGroupId, other.Last<QueueChallengeGame_FeCl>().MatchGroupId);
			Assert.Equal(client.AccountId, other.Last<QueueChallengeGame_FeCl>().ChallengerId);
			Assert.Contains(ClientSocialManager.Instance.Notifications, n => n.Data.Type == SocialNotify.AcceptChallengeBy && n.Data.Other.Name == other.Name);
		}));
	}

	// A 2v2 challenge puts its two players in their places: the other, whose challenge the player accepts in the social
	// log, faces the player (the first seat of each team); the server's AI players take the seats left.
	[Fact]
	public void TwoVersusTwoChallengeAcceptedInTheSocialLogSeatsItsTwoPlayersFacingEachOther()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("TwoVersusTwoChallenge", out ClientController client);
			MainMenu2.Instance.CommunityMenuClick();
			other.Perform(SocialAction.Challenge2v2, client);
			RunUntilTheLogShows(other.Name + " challenges you to a 2v2 game.");
			// The log entry's button accepts the challenge.
			SocialLogPanel.Instance.Content.GetComponentInChildren<SocialLogEntry>().Button.onClick.Invoke();
			TestHost.Run(() => client.InMatchQueue && other.Last<QueueChallengeGame_FeCl>() != null);
			// The 2v2 panel is opened so the player's match on deck is accepted by it.
			MainMenu2.Instance.MenuClick(EPanel.Casual2v2, true, null);
			GameController board = OnTheBoard(() =>
			{
				TestHost.Run(() => other.Last<MatchOnDeck_FeCl>() != null);
				// The other player accepts its match on deck.
				other.Send(new MatchOnDeck_ClFe(other.Last<MatchOnDeck_FeCl>().GameId, true));
			});
			List<PlayerSetup> seats = board.SynchedSGame.GameSetup.players;
			// Teams are seats 0-1 and 2-3. The challenger takes seat 0, the player seat 2, and the
			// AI fills seats 1 and 3.
			Assert.Equal((other.AccountId, client.AccountId), (seats[0].id, seats[2].id));
			Assert.True(seats[1].id.IsMob && seats[3].id.IsMob);
			Assert.Equal(Relation.Opponent, board.GetRelation(0, 2));
			// The other player's start message lists the same seats in the same order.
			Assert.Equal(seats.Select(seat => seat.id), other.Last<StartMultiplayerGame_FeCl>().GameSetup.players.Select(seat => seat.id));
		}));
	}

	// The other, invited from the 2v2 panel's ally place, sits beside the player; the game over, the player's match history
	// lists it on its two-a-side row: the ally, and the two opponents (the server's AI players).
	[Fact]
	public void TwoVersusTwoWithTheAllyInvitedFromThePanelIsListedInTheMatchHistoryOnItsTwoASideRow()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("TwoVersusTwoAlly", out ClientController client);
			other.Perform(SocialAction.Follow, client);
			TestHost.Run(() => client.Social.Followers != null && client.Social.Followers.Count == 1);
			MainMenu2.Instance.MenuClick(EPanel.Casual2v2, true, null);
			var panel = MainMenu2.Instance.GetComponentInChildren<Casual2v2Panel>();
			// Slot 1 is the ally's place, so the other player gets an ally invitation.
			TestHost.Click(panel.PlayerSlots[1].Button0);
			var found = OverlayCamera.Instance.Canvas.GetComponentInChildren<FindPlayerDialog>();
			found.TabContainer.GetComponentsInChildren<Toggle>()[3].isOn = true;
			found.SearchInputField.Text = other.Name;
			found.SearchInputField.Instance.onEndEdit.Invoke(found.SearchInputField.Text);
			TestHost.Run(() => found.PlayerScroll.content.GetComponentInChildren<FindPlayerEntry>() != null);
			found.PlayerScroll.content.GetComponentInChildren<FindPlayerEntry>().OnPointerClick(null);
			TestHost.Click(found.SelectButton);
			TestHost.Run(() => other.Last<SocialNotify_FeCl>()?.Type == SocialNotify.Challenged2v2AllyBy);
			other.Perform(SocialAction.AcceptChallenge, client);
			GameController board = OnTheBoard(() =>
			{
				// Both matches on deck must have arrived before the other player accepts.
				TestHost.Run(() => other.Last<MatchOnDeck_FeCl>() != null && client.IsMatchOnDeck);
				other.Send(new MatchOnDeck_ClFe(other.Last<MatchOnDeck_FeCl>().GameId, true));
			});
			List<PlayerSetup> seats = board.SynchedSGame.GameSetup.players;
			// The inviter takes seat 0 and the ally seat 1, on one team.
			Assert.Equal((client.AccountId, other.AccountId), (seats[0].id, seats[1].id));
			Assert.Equal(Relation.Ally, board.GetRelation(0, 1));
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);

			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().PortraitButton);
			var details = PlayerProfileDetailsPanel.Instance;
			Run(() => details.MatchHistoryScroll.content.GetComponentsInChildren<MatchHistoryEntry>().Any());
			var row = details.MatchHistoryScroll.content.GetComponentInChildren<MatchHistoryEntry>();
			Assert.True(row.TwoPanel.activeSelf && !row.OnePanel.activeSelf);
			Assert.Equal(("2v2", "Watch"), (row.MatchType.text, row.Watch.GetComponentInChildren<Text>().text));
			// The row lists the ally, then the two opponents in seat order.
			Assert.Equal(new[] { other.Name, seats[2].name, seats[3].name }, new[] { row.PlayerP, row.PlayerE1, row.PlayerE2 }.Select(text => text.text));
		}));
	}

	[Fact]
	public void ChallengeOfTheOtherPlayerAcceptedInTheSocialLogQueuesBothForItsOneVersusOneGameWhichStarts()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("AcceptChallenge", out ClientController client);
			MainMenu2.Instance.CommunityMenuClick();
			other.Perform(SocialAction.Challenge1v1, client);
			TestHost.Run(() => SocialLog().Length == 1);
			Assert.Equal(other.Name + " challenges you to a 1v1 game.", SocialLog()[0]);
			Assert.True(ClientSocialManager.Instance.TryGetChallengeInfo(other.AccountId, out MatchType type, out bool ally, out bool accepted));
			// The challenge is 1v1 and not yet accepted.
			Assert.Equal((MatchType.Versus, false), (type, accepted));

			SocialLogPanel.Instance.Content.GetComponentInChildren<SocialLogEntry>().Button.onClick.Invoke();
			TestHost.Run(() => client.InMatchQueue && other.Last<QueueChallengeGame_FeCl>() != null);
			Assert.Equal(MatchType.Versus, client.MatchQueueMatchType);
			Assert.True(client.Social.Challengers[other.AccountId].Accepted);
			Assert.Equal(client.Social.Challengers[other.AccountId].MatchGroupId, other.Last<QueueChallengeGame_FeCl>().MatchGroupId);
			Assert.Equal(SocialNotify.AcceptChallengeBy, other.Last<SocialNotify_FeCl>().Type);

			// its match on deck is accepted by the casual 1v1 panel and by the other player: the game of the two starts
			MainMenu2.Instance.MenuClick(EPanel.Casual1v1, true, null);
			GameController board = OnTheBoard(() =>
			{
				TestHost.Run(() => other.Last<MatchOnDeck_FeCl>() != null);
				other.Send(new MatchOnDeck_ClFe(other.Last<MatchOnDeck_FeCl>().GameId, true));
			});
			// Compared as sets, since the seat order is not checked here.
			Assert.Equal(new HashSet<DBID> { client.AccountId, other.AccountId }, board.SynchedSGame.GameSetup.players.Select(player => player.id).ToHashSet());
			Assert.Equal(board.SynchedSGame.GameId, other.Last<StartMultiplayerGame_FeCl>().GameSetup.id);
		}));
	}

	[Fact]
	public void ChallengeChosenInTheConfirmDialogAndDeclinedByTheOtherEndsForBoth()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			OtherPlayer other = SignInTwoPlayers("DeclineChallenge", out ClientController client);
			// the ladder's and the match history's menus ask which challenge to send
			ClientSocialManager.Instance.ConfirmChallenge(other.AccountId, action => ClientSocialManager.Instance.PerformSocialAction(action, other.Name, other.AccountId, GUID.Invalid, DateTime.UtcNow));
			var dialog = UnityEngine.Object.FindObjectOfType<GameDialog>();
			Assert.Equal(new[] { "1v1", "2v2", "Cancel" }, dialog.Buttons.Select(button => button.Text));
			// The first button is 1v1.
			TestHost.Click(dialog.Buttons[0]);
			TestHost.Run(() => other.Last<SocialNotify_FeCl>()?.Type == SocialNotify.Challenged1v1By && client.Social.CurrentChallenge != null);
			Assert.Equal(MatchType.Versus, client.Social.CurrentChallenge.MatchType);
			Assert.Equal(client.PlayerName, other.Last<ClientSocial_FeCl>().Social.Challengers[client.AccountId].Other.Name);

			other.Perform(SocialAction.DeclineChallenge, client);
			// Waits for both sides: the player's decline notice and the other player's empty
			// challenge list.
			TestHost.Run(() => ClientSocialManager.Instance.Notifications.Any(n => n.Data.Type == SocialNotify.DeclineChallengeBy) && other.Last<ClientSocial_FeCl>().Social.Challengers.Count == 0);
			// The latest notification names the decliner.
			Assert.Equal(other.Name, ClientSocialManager.Instance.Notifications.Last().Data.Other.Name);
			Assert.Null(client.Social.CurrentChallenge);
			Assert.Empty(other.Last<ClientSocial_FeCl>().Social.Challengers);
			Assert.False(client.InMatchQueue);
		}));
	}

	// Signed in to the game server's stand-in, the player's changes are kept in the account: a portrait won (told to the
	// client at once, as the rewards' currencies are) chosen, the favourite card, a deck deleted and another equipped,
	// the difficulty, the name (a name that the profile would refuse is refused).
	[Fact]
	public void SignedInAPortraitWonIsSelectableAtOnceAndThePlayersChangesAreKeptByTheServerOverANewSignIn()
	{
		GUID portrait = new GUID(51002), favourite = new GUID(2001);
		// Declared outside the lambda so the checks after the new sign-in can read it.
		DBID second = DBID.Invalid;
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("PortraitOnline", server);
			// a game's end gives the reward portrait (the games' concern gives its rewards so)
			var won = new Rewards();
			won.AddPortrait(portrait);
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Brawl, "Brawl game");
			Run(() => client.PlayerData.UnlockedPlayerPortraits.Contains(portrait));
			// as the main menu shows it from the profile's portrait button
			MainMenu2.Instance.ShowPanel(EPanel.PortraitSelect);
			var ui = PortraitSelectionUi.Instance;
			ui.PortraitScrollView.Select(ui.PortraitScrollView.Content.GetComponentsInChildren<PortraitSlug>().ToList().FindIndex(slug => slug.Art == portrait));
			Assert.Equal(portrait, ui.PortraitScrollView.CurrentSlug.Art);
			ui.OKButton.Instance.onClick.Invoke();
			TestHost.Run(() => client.Portrait == portrait);
			// the card info panel's favourite button
			TestHost.Ask(client, token => new SetOptionMessage(token, "favcard", (long)favourite.value));
			Assert.Equal(favourite, client.FavoriteCard);

			// the deck editor saves a second deck, which the deck manager equips; the first is deleted
			DBID first = client.PlayerData.DeckList.Equipped;
			bool saved = false;
			// A clone with an invalid id is saved as a new deck.
			client.SaveDeck(client.PlayerData.DeckList.EquippedDeck.Clone(DBID.Invalid), () => saved = true);
			Run(() => saved && client.PlayerData.DeckList.Decks.Count == 2);
			// The new deck is the one whose id differs from the first.
			second = client.PlayerData.DeckList.Decks.Single(deck => deck.Dbid != first).Dbid;
			// Equipped before the delete, so the deleted deck is no longer the equipped one.
			client.SetEquippedDeck(second);
			client.DeleteDeck(first);
			// the options' difficulty, the profile's name
			client.SetDifficulty(GameDifficulty.Hard);
			NetMessage renamed = null;
			// "x" is refused with an error. The answer is reset before the next try.
			client.ChangePlayerName("x", answer => renamed = answer);
			Run(() => renamed != null);
			Assert.IsType<ErrorMessage>(renamed);
			renamed = null;
			client.ChangePlayerName("Renamed", answer => renamed = answer);
			Run(() => renamed != null);
			Assert.IsType<SuccessMessage>(renamed);
		}));
		EngineLoop.Reset();
		var again = TestHost.SignInAgain("PortraitOnline", server);
		Assert.Equal(portrait, again.Portrait);
		Assert.Equal(favourite, again.FavoriteCard);
		// Only the second deck is left, and it is the equipped one.
		Assert.Equal(new[] { second }, again.PlayerData.DeckList.Decks.Select(deck => deck.Dbid));
		Assert.Equal(second, again.PlayerData.DeckList.Equipped);
		Assert.Equal(GameDifficulty.Hard, again.Difficulty);
		Assert.Equal("Renamed", again.PlayerName);
	}

	// A new guest's own profile, opened before any game, shows the account's match history: an empty one (the profile
	// asks the server for it when the client has none).
	[Fact]
	public void NewGuestsProfileOpensBeforeAnyGameWithAnEmptyMatchHistory()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("NewProfile", server);
			bool answered = false;
			// The wait ends on the server's answer even if the history it brings is empty.
			client.MessageHandler.Register(EMessage.GetMatchHistory, message => answered = true);
			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().PortraitButton);
			Run(() => answered || client.MatchHistory != null);
			// A few frames for the panel to show.
			BoardTests.Step(10, () => false);
			Assert.True(PlayerProfileDetailsPanel.Instance.IsMe);
			Assert.Equal(0, client.MatchHistory.Count);
		}));
	}

	// The games that the game server's stand-in runs, started from the main menu's panels as the player does
	// and played on the board (the combat scene's roots built as it loads, with the escape menu).

	// The board of the game that the client starts (the combat scene that the start builds as it loads), until its play
	// begins.
	internal static GameController OnTheBoard(Action start)
	{
		GameController board = null;
		// The board is captured when the combat scene loads. The handler is added before start()
		// so a load that starts at once is not missed.
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
		{
			if (scene.name == "combat")
			{
				board = GameController.Instance;
			}
		};
		SceneManager.sceneLoaded += onLoaded;
		start();
		// Returns only once play has begun and no presentation is pending.
		Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play && GamePerformer.Instance.PresentationQueueEmpty);
		// SceneManager's event is static, so the handler is removed or later loads would run it.
		SceneManager.sceneLoaded -= onLoaded;
		return board;
	}

	// The player's escape menu over the game: one of its buttons.
	internal static void EscapeMenuClick(GameController board, Func<EscapeMenu, ProxyButton> button)
	{
		// The menu is opened first, so its buttons can be clicked.
		board.EscapeMenu.ToggleEscapeMenu();
		Click(button(board.EscapeMenu));
	}

	// The words that a button shows (its label's text).
	internal static string Label(ProxyButton button)
	{
		// includeInactive is true so the label is found even while it is hidden.
		return button.Instance.GetComponentInChildren<Text>(true).text;
	}

	// The win/lose screen, once the server's result has come, back to the main menu: each reward it shows tapped on as the
	// player does (a card, and the last reward, wait for the tap).
	internal static void WinLoseToTheMainMenu(GameController board)
	{
		var winLose = board.WinLoseController;
		// The main menu button may be the left or the centre one. Exactly one must be active with
		// that text.
		Func<ProxyButton> mainMenu = () => new[] { winLose.ButtonLeft, winLose.ButtonCenter }.SingleOrDefault(button => button.gameObject.activeSelf && button.Text == "WinLose_MainMenu");
		Run(() =>
		{
			// Reward displays that wait for a tap are tapped on while waiting.
			if (ModalStates.Instance.IsActive(ModalState.DisplayReward) && ModalStates.Instance.IsClickToClear)
			{
				FullScreenOverlay.Instance.Click();
			}
			return board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn && mainMenu() != null;
		});
		Click(mainMenu());
		// Back once the main menu holds the play menu on its stack.
		Run(() => MainMenu2.IsInstantiated && ClientController.Instance.PanelStack.Contains(EPanel.PlayMenu));
	}

	// An account has one game in progress: a practice game left ends as a concession, a brawl left waits to be resumed.
	[Fact]
	public void PracticeLeftEndsAsAConcessionAndTheBrawlLeftAfterItIsResumedFromItsPanelAndConcededForTheServersResult()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Brawl", server);
			// a practice game left with the escape menu's suspend is over for the server, its result in the match history
			GameController practice = OnTheBoard(() => client.BeginSinglePlayerPractice(client.PlayerData.DeckList.Equipped));
			DBID practiced = practice.SynchedSGame.GameId;
			// The player's turn with nothing left to present, so leaving does not cut into a move.
			Run(() => GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
			EscapeMenuClick(practice, menu => menu.Suspend);
			Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
			// The history is asked for explicitly after leaving.
			client.Send(new GetMatchHistoryMessage_ClFe(client.AccountId));
			Run(() => client.MatchHistory.Matches.Exists(match => match.GameId == practiced && !match.IsLive));
			Assert.False(client.MatchHistory.Matches.Single(match => match.GameId == practiced).IsLive);

			MainMenu2.Instance.MenuClick(EPanel.Brawl, true, null);
			Assert.Equal("Play", Label(MainMenu2.Instance.GetComponentInChildren<BrawlPanel>().OkButton));
			GameController board = OnTheBoard(() => Click(MainMenu2.Instance.GetComponentInChildren<BrawlPanel>().OkButton));
			DBID game = board.SynchedSGame.GameId;
			Assert.Equal(BrisaTec.Ccg.MatchType.Brawl, board.SynchedSGame.MatchType);
			// A valid mob id marks seat 1 as an AI.
			Assert.True(board.SynchedSGame.GetPlayer(1).SetupData.mobGuid.IsValid);

			// the escape menu's suspend leaves the brawl in progress: the brawl panel continues it where it stood
			Run(() => GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
			// Recorded so the continued game can be shown to resume at the same move.
			int played = board.History.Count;
			EscapeMenuClick(board, menu => menu.Suspend);
			Run(() => MainMenu2.IsInstantiated);
			Assert.True(client.BrawlGameInProgress);
			MainMenu2.Instance.MenuClick(EPanel.Brawl, true, null);
			var brawl = MainMenu2.Instance.GetComponentInChildren<BrawlPanel>();
			Assert.Equal("Continue", Label(brawl.OkButton));
			board = OnTheBoard(() => Click(brawl.OkButton));
			Assert.Equal(game, board.SynchedSGame.GameId);
			// Same game, same number of moves.
			Assert.Equal(played, board.History.Count);

			// conceded, the game's result comes from the server; it is kept in the match history
			Run(() => GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);
			Assert.False(client.BrawlGameInProgress);
		}));
	}

	[Fact]
	public void CasualGameQueuedFromItsPanelIsPlayedAgainstTheServersAIWhoseGameRefusesAnIllegalMoveAndConcededForItsResult()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Casual", server);
			MainMenu2.Instance.MenuClick(EPanel.Casual1v1, true, null);
			// One frame for the panel to show before its button is clicked.
			EngineLoop.Step(1f / 60f);
			// the panel's queue finds the server's AI, and the match on deck is accepted by the panel itself
			GameController board = OnTheBoard(() => Click(MainMenu2.Instance.GetComponentInChildren<Casual1v1Panel>().OkButton));
			Assert.True(client.TrueClientServer);
			Player local = GameController.GetPlayer(0), ai = GameController.GetPlayer(1);
			Assert.True(local.IsLocal && !ai.IsLocal);

			// the server's game decides each move: the player's end of turn comes back from it, the AI's moves too
			Func<int> aiMoves = () => Enumerable.Range(0, board.History.Count).Count(i => board.History[i].AccountId == ai.AccountId);
			// Holds the history length at which an end of turn was sent. The same turn is not
			// ended twice before the server's answer grows the history.
			int sent = -1;
			Run(() =>
			{
				bool myMove = GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty && sent != board.History.Count;
				if (myMove && aiMoves() < 2)
				{
					sent = board.History.Count;
					// Perform returns null when the move is accepted.
					Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				// Stops on the player's turn once the AI has moved at least twice.
				return myMove && aiMoves() > 1;
			});
			Assert.True(aiMoves() > 1);

			// a move that the server's game refuses (burning a card of the opponent's hand) is answered with the error
			GameErrorMessage_FeCl refused = null;
			client.MessageHandler.Register(EMessage.GameError, message => refused = (GameErrorMessage_FeCl)message);
			int played = board.History.Count;
			// A card of the opponent's hand cannot be burnt by the player, so the server refuses
			// it.
			client.SendGameAction(played, 0, GameAction.BuildBurn(board.SynchedSGame.GetPlayer(1).hand[0]), 0, 0, 0);
			Run(() => refused != null);
			Assert.NotNull(refused.Error);
			// A refusal carries the error and no game record, and the history does not grow.
			Assert.Null(refused.GameRecord);
			Assert.Equal(played, board.History.Count);

			// conceded, the game's result comes from the server
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);
			Assert.True(board.SynchedSGame.players[1].IsWinner);
		}));
	}

	[Fact]
	public void CasualGameWonAgainstTheServersAIShowsItsRewardsAndItsScreenLeadsBackToTheMainMenu()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("CasualWon", server);
			int gold = client.Gold;
			MainMenu2.Instance.MenuClick(EPanel.Casual1v1, true, null);
			EngineLoop.Step(1f / 60f);
			GameController board = OnTheBoard(() => Click(MainMenu2.Instance.GetComponentInChildren<Casual1v1Panel>().OkButton));
			// the server's AI concedes (a test's own call): won, for its gold, experience and a card, each shown
			server.Call("AiConcedes", client.AccountId);
			WinLoseToTheMainMenu(board);
			Assert.True(board.SynchedSGame.players[0].IsWinner);
			// The win gives 15 gold.
			Assert.Equal(gold + 15, client.Gold);
		}));
	}

	[Fact]
	public void RankedPanelShowsTheSeasonQueuesARankedGameAndItsLadderHasThePlayersPointsAfterIt()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Ranked", server);
			// ranked play opens at level 5
			var experience = new Rewards();
			// 700 experience takes a new guest to level 5.
			experience.AddExperience(700);
			server.Call("GiveRewards", client.AccountId, experience, BrisaTec.Ccg.MatchType.Story, "won");
			Run(() => client.PlayerLevel == 5);
			// in its league (as the panel's promotion joins it), with rank points from earlier games
			Assert.IsType<JoinLeague_FeCl>(Ask(client, token => new JoinLeague_ClFe(token)));
			var points = new Rewards();
			points.AddRp(3500, 3500);
			server.Call("GiveRewards", client.AccountId, points, BrisaTec.Ccg.MatchType.Ranked, "earlier games");
			// Waits until the client holds the points.
			Run(() => client.Ranking.Data[0].RP == 3500);

			var ranked = MainMenu2.Instance.GetComponentInChildren<RankedPanel>(true);
			MainMenu2.Instance.MenuClick(EPanel.Ranked, true, null);
			Run(() => client.SeasonInfo != null);
			EngineLoop.Step(1f / 60f);
			Assert.Equal(client.SeasonInfo.Name, ranked.SeasonName.text);

			// its match panel's enter button queues; the match on deck is accepted (the panel lets it ready itself)
			MatchPanel match = ranked.MatchPanelInstance;
			// Waits until the button reads ENTER and can be used.
			Run(() => match.Button1.Text == "ENTER" && match.Button1.Interactable);
			GameController board = OnTheBoard(() => Click(match.Button1));
			Assert.Equal(BrisaTec.Ccg.MatchType.Ranked, board.SynchedSGame.GetPlayer(0).SetupData.MatchType);
			EscapeMenuClick(board, menu => menu.Concede);
			Run(() => board.ReceivedGameResults);
			// Leaves through the fade directly instead of the win/lose screen's buttons.
			board.ExitGameAfterFade();
			Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
			int rp = client.Ranking.Data[0].RP;
			// The lost game lowers the points below 3500.
			Assert.True(rp < 3500);

			// the ladder of the player's league has its points after the game
			ranked = MainMenu2.Instance.GetComponentInChildren<RankedPanel>(true);
			MainMenu2.Instance.MenuClick(EPanel.Ranked, true, null);
			ranked.LaddersButton.onClick.Invoke();
			Run(() => ranked.LaddersScroll.content.GetComponentsInChildren<RankedLadderEntry>().Any(entry => entry.Name.text == client.PlayerName));
			// For 3475 points: 475 / 10 gives "47", then 5, so the text is "47.5".
			Assert.Equal($"{rp % 1000 / 10:00}.{rp % 10}", ranked.LaddersScroll.content.GetComponentsInChildren<RankedLadderEntry>().Single(entry => entry.Name.text == client.PlayerName).RP.text);
		}));
	}

	[Fact]
	public void GamePlayedIsListedInTheProfilesMatchHistoryAndReplayedFromIt()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Replay", server);
			MainMenu2.Instance.MenuClick(EPanel.Casual1v1, true, null);
			EngineLoop.Step(1f / 60f);
			GameController board = OnTheBoard(() => Click(MainMenu2.Instance.GetComponentInChildren<Casual1v1Panel>().OkButton));
			DBID game = board.SynchedSGame.GameId;
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);
			// Counted after the game is over, for the replay to match.
			int moves = board.History.Count;

			// the player's profile asks the server for its match history, which lists the game
			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().PortraitButton);
			var details = PlayerProfileDetailsPanel.Instance;
			Run(() => details.MatchHistoryScroll.content.GetComponentsInChildren<MatchHistoryEntry>().Any());
			Assert.Equal(game, client.MatchHistory.Matches.Single().GameId);

			// watched from it, the game is replayed on the board, not played
			board = OnTheBoard(() => details.OnClickContextWatch(new MatchEntryContext(BrisaTec.Ccg.MatchType.Versus, game, client.MatchHistory.Matches[0].Result, DateTime.UtcNow), client.AccountId));
			Assert.True(board.IsReplay);
			Assert.Equal(game, board.SynchedSGame.GameId);
			Run(() => board.SynchedSGame.IsGameOver);
			// The replay plays the same moves as the game.
			Assert.Equal(moves, board.History.Count);
		}));
	}

	[Fact]
	public void PuzzleChosenInItsPanelIsSolvedInOneTurnForItsRewardAndTheNextPuzzleItUnlocksFollows()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Puzzler", server);
			MainMenu2.Instance.MenuClick(EPanel.Puzzle, true, null);
			EngineLoop.Step(1f / 60f);
			var panel = MainMenu2.Instance.GetComponentInChildren<PuzzlePanel>();
			// the second puzzle's group needs one puzzle of the first solved
			Assert.Equal(new[] { false, true }, panel.ScrollList.Items.Cast<PuzzleSlug>().Select(slug => slug.IsLocked));
			int gold = client.Gold;
			GameController board = OnTheBoard(() => Click(panel.OKButton));
			Assert.Equal(BrisaTec.Ccg.MatchType.Puzzle, board.SynchedSGame.MatchType);
			// The Bandit has 3 health.
			Assert.Equal(3, board.SynchedSGame.GetPlayer(1).CurHealth);

			// a burnt red card pays for the Fire Bolt that finishes the Bandit
			Player local = GameController.GetPlayer(0);
			// Burning card 1001 pays for Fire Bolt (2001), which targets the opponent.
			Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildBurn(board.SGame.GetPlayer(0).hand.First(card => card.CardData.guid == new GUID(1001)))));
			Run(() => GamePerformer.Instance.PresentationQueueEmpty);
			Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildCastSpell(board.SGame.GetPlayer(0).hand.First(card => card.CardData.guid == new GUID(2001)), board.SGame.GetPlayer(1).BuildActionTarget())));
			var winLose = board.WinLoseController;
			Run(() => board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn && winLose.ButtonRight.gameObject.activeSelf);
			Assert.True(board.SynchedSGame.players[0].IsWinner);
			// The puzzle gives 25 gold.
			Assert.Equal(gold + 25, client.Gold);
			Assert.True(Puzzle.IsCompleted(client.PuzzleProgress, new GUID(43001)));

			// the win/lose screen's next puzzle: the server starts the puzzle that the first unlocked
			Assert.Equal("Next puzzle", Label(winLose.ButtonRight));
			board = OnTheBoard(() => Click(winLose.ButtonRight));
			Assert.Equal(new GUID(43002), board.SynchedSGame.GameSetup.MissionGuid);
			// The next puzzle's opponent has 5 health.
			Assert.Equal(5, board.SynchedSGame.GetPlayer(1).CurHealth);
		}));
	}

	[Fact]
	public void PuzzlesEndTurnButtonRetriesItThroughTheServerAndAnEndOfTurnSentAnywayIsRefused()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("PuzzleRetry", server);
			MainMenu2.Instance.MenuClick(EPanel.Puzzle, true, null);
			EngineLoop.Step(1f / 60f);
			GameController board = OnTheBoard(() => Click(MainMenu2.Instance.GetComponentInChildren<PuzzlePanel>().OKButton));
			DBID first = board.SynchedSGame.GameId;
			Player local = GameController.GetPlayer(0);

			// a puzzle is played in one turn: an end of turn is refused by the game's rules, and by the server's game when
			// sent anyway (the client plays a puzzle itself: the refusal brings the server's game back, as it was)
			Assert.NotNull(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
			// Sent anyway, the refusal reloads the board from the server's game: a new combat
			// scene and a new controller.
			GameController resynced = OnTheBoard(() => client.SendGameAction(0, 0, GameAction.BuildEndTurn(local, EndTurnStage.Ready), 0, 0, 0));
			Assert.NotSame(board, resynced);
			Assert.Equal(0, resynced.History.Count);
			// The reloaded game has no moves and is still the player's turn.
			Assert.Equal(0, resynced.SynchedSGame.CurrentPlayerIdx);

			// its End Turn button retries it: the server starts the puzzle anew
			EndTurnButton endTurn = GameController.GetPlayer(0).GetComponentInChildren<EndTurnButton>();
			GameController retried = OnTheBoard(() => endTurn.OnButtonClick());
			// A new game of the same puzzle, with no moves yet.
			Assert.NotEqual(first, retried.SynchedSGame.GameId);
			Assert.Equal(new GUID(43001), retried.SynchedSGame.GameSetup.MissionGuid);
			Assert.Equal(0, retried.History.Count);
		}));
	}

	[Fact]
	public void PracticeAgainstTheChosenDeckIsResyncedFromTheServersGameAfterAMoveItRefusesAndConcededForItsResult()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Practice", server);
			// begun as the deck manager's Practice button begins it, against the deck chosen there
			GameController board = OnTheBoard(() => client.BeginSinglePlayerPractice(client.PlayerData.DeckList.Equipped));
			Assert.Equal(BrisaTec.Ccg.MatchType.Practice, board.SynchedSGame.MatchType);
			Run(() => GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
			Player local = GameController.GetPlayer(0);
			// The first card of the player's hand is burnt.
			Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildBurn(board.SGame.GetPlayer(0).hand[0])));
			Run(() => GamePerformer.Instance.PresentationQueueEmpty);
			int played = board.History.Count;

			// the client plays a single player game itself: a move that the server's game refuses (burning a card of
			// the opponent's hand) brings the server's game back to the board, as the server has it
			GameController resynced = OnTheBoard(() => client.SendGameAction(played, 0, GameAction.BuildBurn(board.SynchedSGame.GetPlayer(1).hand[0]), 0, 0, 0));
			Assert.NotSame(board, resynced);
			Assert.Equal(played, resynced.History.Count);
			// Equal checksums show the reloaded game matches the one before the refused move.
			Assert.Equal(board.SynchedSGame.Checksum(0), resynced.SynchedSGame.Checksum(0));

			// conceded, for the server's result
			EscapeMenuClick(resynced, menu => menu.Concede);
			WinLoseToTheMainMenu(resynced);
			Assert.True(resynced.SynchedSGame.players[1].IsWinner);
		}));
	}

	// The player's bar and its bands: the deck manager, the collection band and the daily missions panel that the main
	// menu holds, each opened by its button.

	// The deck manager's deck list: the names that its slugs show, in their order.
	private static string[] DeckList()
	{
		return DeckManager.Instance.DeckManagerScrollView.Content.GetComponentsInChildren<DeckSlug>().Select(slug => slug.NameText.text).ToArray();
	}

	// The deck editor that the deck manager's button opens (its tutorial clicked through).
	private static DeckEditorUi InTheEditor(ProxyButton button)
	{
		Click(button);
		Run(() => DeckEditorUi.IsInstantiated && DeckEditorUi.Instance.CollectionUi != null && DeckEditorUi.Instance.CollectionUi.Cards.Count > 0);
		// At most 10 taps to clear the tutorial.
		for (int click = 0; click < 10 && ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial); ++click)
		{
			FullScreenOverlay.Instance.Click();
		}
		return DeckEditorUi.Instance;
	}

	// The editor left (with or without saving): back on the main menu's deck list.
	private static void BackToTheDeckList(Action leave)
	{
		leave();
		Run(() => MainMenu2.IsInstantiated && DeckManager.IsInstantiated && DeckManager.Instance.PanelShown && DeckList().Length > 0);
	}

	[Fact]
	public void CollectionButtonsItemsOpenTheDeckListAndTheCardCollectionWhoseScrollRunsWithoutAFault()
	{
		Assert.Empty(Faults(() =>
		{
			StartClient("CollectionBand");
			var bar = MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>();
			// Each call clicks the collection button again, so each item is chosen from a freshly
			// opened band.
			Func<MainMenuProxyButton[]> items = () =>
			{
				Click(bar.CollectionButton);
				return CollectionBuffetPanel.Instance.ItemContainer.GetComponentsInChildren<MainMenuProxyButton>();
			};
			Assert.Equal(new[] { "Decks", "Collection" }, items().Select(item => item.Text));
			Click(items()[0]);
			// A new client has only its starter deck.
			Run(() => DeckManager.Instance.PanelShown && DeckList().Length == 1);
			Assert.Equal(new[] { "Starter Deck" }, DeckList());
			// its deck stats dialog (the prefab's own, not one that the start made) shows the deck's record
			DeckManager.Instance.DeckStatsButton.onClick.Invoke();
			Assert.Equal("0 W / 0 L / 0 T", DeckStatsDialog.Instance.CasualVsAiWLT.text);
			Click(DeckStatsDialog.Instance.CloseButton);

			// the card collection's scene: its page button scrolls it, and once the scroll stops the card under the pointer
			// (none) is looked up in the scene's event system
			Click(items()[1]);
			Run(() => CardCollectionUi.IsInstantiated && CardCollectionUi.Instance.Cards.Count > 0);
			var collection = CardCollectionUi.Instance;
			collection.ScrollDownButton.onClick.Invoke();
			BoardTests.Step(2, () => false);
			// The page button sets the scroll moving. It is stopped, and two frames let the stop's
			// handling run.
			Assert.True(collection.HasVelocity);
			collection.StopMovement();
			BoardTests.Step(2, () => false);
		}));
	}

	// The Missions button of the main menu's bar: the daily missions panel's missions shown (their displays).
	internal static Func<List<DailyMissionsPanel.MissionTile>> ShowTheMissions()
	{
		Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().MissionsButton);
		// Returns a function so callers read the tiles anew after each change.
		return () => DailyMissionsPanel.Instance.DailyAndBreadcrumbMissions.Where(tile => tile.Display.gameObject.activeSelf).ToList();
	}

	[Fact]
	public void FirstStoryMissionWonUnlocksTheMissionsButtonWhoseDailyMissionsAWonGameMovesOnAndTheirClaimAndRerollButtonsWork()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("Missions", server);
			// a new guest's first story mission won unlocks them (its win screen says so); its next mission won leads back
			GameController story = MetaTests.WinScreensNextMissionStartsStory002(MetaTests.WinStory001FromTheStoryPanel(), client);
			Player storyAi = GameController.GetPlayer(1);
			// The story AI concedes through the game's own action.
			Assert.Null(GamePerformer.Instance.Perform(storyAi, GameAction.BuildConcede(storyAi, 0)));
			WinLoseToTheMainMenu(story);
			Run(() => client.HasDailyMissionCollection && MainMenu2.Instance.QuestsMenuValidateEnabled());
			// shown, the panel asks the server for the missions due: none complete yet
			var missions = ShowTheMissions();
			// The panel is full: MaxDailyMissions tiles.
			Run(() => missions().Count == SDailyMissionCollection.MaxDailyMissions);
			Assert.All(missions(), tile => Assert.False(tile.Display.ClaimButton.Interactable || tile.IsComplete));

			// a brawl won (its AI seat, which the client plays, concedes) moves them on: its win screen shows their progress
			// (with no other reward's text: the experience's, shown before it, faded out) and leads back to the main menu
			MainMenu2.Instance.MenuClick(EPanel.Brawl, true, null);
			GameController board = OnTheBoard(() => Click(BrawlPanel.Instance.OkButton));
			Player ai = GameController.GetPlayer(1);
			Assert.Null(GamePerformer.Instance.Perform(ai, GameAction.BuildConcede(ai, 0)));
			Run(() =>
			{
				// Done once the win screen lists the missions' progress. Until then, reward
				// displays that wait for a tap are tapped on.
				if (RewardsController.IsInstantiated && RewardsController.Instance.DailyProgressController.DailyMissionContainer.childCount > 0)
				{
					return true;
				}
				if (ModalStates.Instance.IsActive(ModalState.DisplayReward) && ModalStates.Instance.IsClickToClear)
				{
					FullScreenOverlay.Instance.Click();
				}
				return false;
			});
			// 30 frames let the experience text fade to alpha 0.
			BoardTests.Step(30, () => false);
			TypogenicText rewardText = RewardsController.Instance.RewardText;
			Assert.Equal(("+50 XP", 0f), (rewardText.Text, rewardText.ColorTopLeft.a));
			WinLoseToTheMainMenu(board);
			Assert.Contains(board.GetRewards().rewards, reward => reward.type == Rewards.Type.DailyMissionProgress);

			// the complete mission's claim button gives its gold and empties its slot
			missions = ShowTheMissions();
			DailyMissionsPanel.MissionTile done = missions().First(tile => tile.IsComplete);
			Assert.True(done.Display.ClaimButton.Interactable);
			// Read before the claim: the gold must rise by exactly the mission's reward.
			int gold = client.Gold, reward = (int)done.Mission.Data.RewardGold;
			Click(done.Display.ClaimButton);
			// The claimed mission's slot is emptied, leaving one fewer tile.
			Run(() => missions().Count == SDailyMissionCollection.MaxDailyMissions - 1);
			Assert.Equal(gold + reward, client.Gold);

			// another's reroll button puts a new mission in its slot; no other reroll is offered that day
			DailyMissionsPanel.MissionTile other = missions().First(tile => !tile.IsComplete);
			GUID rerolled = other.Guid;
			Assert.True(other.Display.RerollButton.gameObject.activeSelf);
			Click(other.Display.RerollButton);
			// The rerolled mission is gone, and its slot holds a new one, so the count is
			// unchanged.
			Run(() => missions().All(tile => tile.Guid != rerolled));
			Assert.Equal(SDailyMissionCollection.MaxDailyMissions - 1, missions().Count);
			// After one reroll, no tile offers another.
			Assert.All(missions(), tile => Assert.False(tile.Display.RerollButton.gameObject.activeSelf));
		}));
	}

	// The cancel panel that the main menu shows while code waits (the profile's account linking): its text; its cancel
	// button closes it and tells the waiting code.
	[Fact]
	public void CancelPanelShowsItsTextAndItsCancelButtonClosesItForTheWaitingCode()
	{
		Assert.Empty(Faults(() =>
		{
			var client = StartClient("CancelPanel");
			MainMenu2.Instance.ShowCancelModalPanel("Linking your account", showSpinner: true);
			var panel = CancelModalPanel.Instance;
			bool closed = false;
			panel.Closed += (sender, args) => closed = true;
			Assert.True(panel.PanelShown && client.PanelStack.Contains(EPanel.CancelModalPanel));
			Assert.Equal("Linking your account", panel.MessageText.text);

			panel.CancelButton.onClick.Invoke();
			// The cancel button raises Closed at once, with no frame stepped.
			Assert.True(closed);
			// The panel leaves the stack and its modal state, and the play menu is still there.
			Assert.False(client.PanelStack.Contains(EPanel.CancelModalPanel) || ModalStates.Instance.IsActive(ModalState.CancelModalPanel));
			Assert.True(client.PanelStack.Contains(EPanel.PlayMenu));
		}));
	}

	[Fact]
	public void DeckButtonOpensTheDeckListWhoseButtonsCopyEditSelectShowStatsDeleteAndPracticeADeck()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("DeckManager", server);
			var bar = MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>();
			Assert.Equal("Starter Deck", Label(bar.DeckButton));
			Click(bar.DeckButton);
			Run(() => DeckManager.Instance.PanelShown && DeckList().Length == 1);
			DeckManager decks = DeckManager.Instance;
			Assert.Equal(new[] { "Starter Deck" }, DeckList());
			Assert.Equal(new[] { "Select", "New", "Copy", "Edit", "Delete", "Practice" },
				new[] { decks.SelectButton, decks.NewButton, decks.CopyButton, decks.EditButton, decks.DeleteButton, decks.PracticeButton }.Select(Label));
			// The deck list puts DeckSelect on the panel stack.
			Assert.True(client.PanelStack.Contains(EPanel.DeckSelect));

			// Copy opens the editor on a copy, which it saves once changed (named on its naming screen)
			BackToTheDeckList(() =>
			{
				DeckEditorUi editor = InTheEditor(decks.CopyButton);
				Click(editor.EditNameButton);
				editor.ArtSelectorUi.NameField.Instance.text = "Embers";
				Click(editor.ArtSelectorUi.OKButton);
				DeckTests.BackPanelClick("Save and exit");
			});
			decks = DeckManager.Instance;
			Run(() => DeckList().Length == 2);
			Assert.Equal(new HashSet<string> { "Starter Deck", "Embers" }, DeckList().ToHashSet());

			// Sort orders the list by another key, which its label names
			decks.SortButton.onClick.Invoke();
			Assert.Equal("Last changed", decks.SortButton.GetComponentInChildren<Text>().text);

			// Select equips the copy; Deck stats shows its record
			DBID starter = client.PlayerData.DeckList.Equipped;
			// Selected by name, since the list's order is not fixed.
			decks.DeckManagerScrollView.Select(Array.IndexOf(DeckList(), "Embers"), true);
			Click(decks.SelectButton);
			Run(() => client.PlayerData.DeckList.EquippedDeck.Name == "Embers");
			DBID copy = client.PlayerData.DeckList.Equipped;
			Assert.NotEqual(starter, copy);
			Assert.Equal("Embers", Label(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().DeckButton));
			decks.DeckStatsButton.onClick.Invoke();
			Assert.True(DeckStatsDialog.Instance.gameObject.activeSelf);
			Assert.Equal(copy, DeckStatsDialog.Instance.Deck.Dbid);
			Assert.Equal("Embers", DeckStatsDialog.Instance.DeckSlugContainer.GetComponent<DeckSlug>().NameText.text);
			Assert.Equal(("Clear", "Close"), (Label(DeckStatsDialog.Instance.ClearButton), Label(DeckStatsDialog.Instance.CloseButton)));
			Click(DeckStatsDialog.Instance.CloseButton);
			Assert.False(DeckStatsDialog.Instance.gameObject.activeSelf);

			// Delete deletes the starter deck once the player confirms
			decks.DeckManagerScrollView.Select(Array.IndexOf(DeckList(), "Starter Deck"), true);
			Click(decks.DeleteButton);
			var dialog = UnityEngine.Object.FindObjectOfType<GameDialog>();
			Assert.Equal(new[] { "OK", "Cancel" }, dialog.Buttons.Where(button => button.gameObject.activeSelf).Select(Label));
			// The first button is OK.
			Click(dialog.Buttons[0]);
			Run(() => DeckList().Length == 1);
			Assert.Equal(new[] { "Embers" }, DeckList());
			Run(() => client.PlayerData.DeckList.Decks.Count == 1);
			Assert.Equal(copy, client.PlayerData.DeckList.Decks.Single().Dbid);

			// Edit opens the editor on the deck, New on a new deck; unchanged, the top bar's Back leaves each at once for the
			// deck list (once the editor has shown the deck a moment: a filter's result that lands after the editor is gone
			// fails a Verify of the first commit's DeckEditorDeckUi)
			BackToTheDeckList(() =>
			{
				DeckEditorUi editor = InTheEditor(decks.EditButton);
				Assert.Equal(copy, editor.Deck.Dbid);
				BoardTests.Step(30, () => false);
				TopBar.Instance.BackButton.onClick.Invoke();
			});
			BackToTheDeckList(() =>
			{
				DeckEditorUi editor = InTheEditor(DeckManager.Instance.NewButton);
				Assert.Equal("New Deck", editor.Deck.Name);
				BoardTests.Step(30, () => false);
				TopBar.Instance.BackButton.onClick.Invoke();
			});

			// Practice plays the deck against the AI; conceded, the game's end leads back to the deck list
			GameController board = OnTheBoard(() => Click(DeckManager.Instance.PracticeButton));
			Assert.Equal(BrisaTec.Ccg.MatchType.Practice, board.SynchedSGame.MatchType);
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);
			Run(() => DeckManager.IsInstantiated && DeckManager.Instance.PanelShown);
			// The game's end returns to the deck list it started from.
			Assert.True(client.PanelStack.Contains(EPanel.DeckSelect));
		}));
	}

	// Signed in, a new guest has no gold: the arena's and the Gauntlet's entry buttons are locked, and a start sent anyway
	// is refused by the server.
	[Fact]
	public void ArenaAndGauntletStartsAreRefusedForWantOfGold()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("RunFee", server);
			MainMenu2.Instance.MenuClick(EPanel.Arena, false, null);
			TestHost.Run(() => client.HasArenaState);
			Assert.False(ArenaPanel.Instance.ButtonA.Instance.Interactable || ArenaPanel.Instance.ButtonB.Instance.Interactable);
			var refused = (ErrorMessage)TestHost.Ask(client, token => new ArenaAction_ClFe(token, ArenaState.EAction.Start, 0));
			Assert.Equal("NotEnoughGold", refused.Error);

			MainMenu2.Instance.MenuClick(EPanel.Gauntlet, false, null);
			TestHost.Run(() => client.HasGauntletState);
			Assert.False(GauntletPanel.Instance.ButtonA.Instance.Interactable);
			refused = (ErrorMessage)TestHost.Ask(client, token => new GauntletAction_ClFe(token, GauntletState.EAction.Start, 0));
			Assert.Equal("NotEnoughGold", refused.Error);
			Assert.Equal(GauntletState.EState.None, ((GetGauntletState_FeCl)TestHost.Ask(client, token => new GetGauntletState_ClFe(token))).GauntletState.State);
		}));
	}

	// The deck editor's back panel: a changed deck's Back (a card added to a new deck) shows its three buttons with their
	// words; Cancel keeps the change in the editor, Exit without saving leaves it unsaved, Save and exit saves it: the deck
	// list shows it, kept over a restart.
	[Fact]
	public void ChangedDecksBackPanelCancelsExitsWithoutSavingOrSavesTheDeckKeptOverARestart()
	{
		Func<DeckEditorUi> newDeckChanged = () =>
		{
			DeckEditorUi editor = InTheEditor(DeckManager.Instance.NewButton);
			// A right click adds the card to the deck.
			editor.OnPointerClick(DeckTests.RightClick, editor.CollectionUi.Cards.OfType<EditorCard>().First(card => card.CardData.type == CardType.Creature));
			Run(() => editor.Deck.Count == 1);
			return editor;
		};
		Func<ClientController, string[]> deckList = client =>
		{
			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().DeckButton);
			// Waits until the list shows every deck the client has.
			Run(() => DeckManager.Instance.PanelShown && DeckList().Length == client.DeckDigests.Count);
			return DeckList();
		};
		Assert.Empty(Faults(() =>
		{
			Assert.Equal(new[] { "Starter Deck" }, deckList(StartClient("BackPanel")));
			DeckEditorUi editor = newDeckChanged();
			TopBar.Instance.BackButton.onClick.Invoke();
			ProxyButton[] buttons = editor.BackPanel.GetComponentsInChildren<ProxyButton>();
			Assert.Equal(new[] { "Save and exit", "Exit without saving", "Cancel" }, buttons.Select(button => button.GetComponentInChildren<Text>().text));
			// The third button is Cancel.
			Click(buttons[2]);
			Assert.False(editor.BackPanel.gameObject.activeSelf);
			// Cancel keeps the added card in the editor.
			Assert.Equal(1u, editor.Deck.Count);
			BackToTheDeckList(() => DeckTests.BackPanelClick("Exit without saving"));
			Assert.Equal(new[] { "Starter Deck" }, DeckList());

			newDeckChanged();
			BackToTheDeckList(() =>
			{
				DeckTests.BackPanelClick("Save and exit");
				// under the minimum size: saved anyway
				Click(UnityEngine.Object.FindObjectOfType<GameDialog>().Buttons[0]);
			});
			Run(() => DeckList().Length == 2);
			// Sorted before comparing, since the list's order is not fixed.
			Assert.Equal(new[] { "New Deck", "Starter Deck" }, DeckList().Order());
		}));
		EngineLoop.Reset();
		Assert.Equal(new[] { "New Deck", "Starter Deck" }, deckList(StartClient("BackPanel", keep: true)).Order());
	}

	// Signed in, the main menu's top bar: its gold, mythril, essence and packs counters read the player's as the main menu
	// opens and follow a game's rewards and a pack bought for gold in the store (which its gold button opens); they read
	// them in the card collection (which its essence button opens) and again on the main menu after a game.
	[Fact]
	public void TopBarsCountersReadThePlayersValuesInEachSceneAndFollowRewardsAndAPurchaseItsGoldAndEssenceButtonsOpenTheStoreAndTheCollection()
	{
		server = new ServerHost();
		Assert.Empty(Faults(() =>
		{
			var client = SignInNewGuest("TopBar", server);
			Func<string[]> shown = () => new[] { TopBar.Instance.GoldCounter, TopBar.Instance.PremiumCounter, TopBar.Instance.EssenceCounter, TopBar.Instance.BoosterCounter }
				.Select(counter => counter.GetComponentInChildren<Text>().text).ToArray();
			Func<string[]> players = () => new[] { client.Gold, client.Mythril, client.Essence, client.Inventory.CountOfTypeGuid(Item.CoreBoosterPack) }
				.Select(value => value.ToString()).ToArray();
			// Waits until each counter reads the player's value.
			Run(() => shown().SequenceEqual(players()));
			Assert.Equal(players(), shown());

			// a game's rewards (the games' concern gives them so), then a pack bought for gold
			var won = new Rewards();
			won.AddGold(300);
			won.AddPremium(7);
			won.AddEssence(120);
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			Run(() => client.Gold == 300 && shown().SequenceEqual(players()));
			// Essence is read from the client rather than assumed to be 120.
			Assert.Equal(new[] { "300", "7", (client.Essence).ToString(), "0" }, shown());
			Click(TopBar.Instance.GoldPanel.GetComponentInChildren<ProxyButton>());
			Assert.True(client.PanelStack.Contains(EPanel.Store));
			// The second tile's gold button buys one core booster pack.
			Assert.Equal("You got: 1 core booster pack(s)", StoreTests.Buy(StorePanel.Instance.GetComponentsInChildren<StoreTile>()[1].GoldButton).Item2);
			// The purchase costs gold, so it drops below 300.
			Run(() => client.Gold < 300 && shown().SequenceEqual(players()));
			Assert.Equal(new[] { client.Gold.ToString(), "7", client.Essence.ToString(), "1" }, shown());
			Click(TopBar.Instance.EssencePanel.GetComponentInChildren<ProxyButton>());
			Run(() => CardCollectionUi.IsInstantiated && TopBar.IsInstantiated && shown().SequenceEqual(players()));
			// The essence button switched to the card collection's scene.
			Assert.Equal("CardCollection", SceneManager.GetActiveScene().name);
			Assert.Equal(players(), shown());

			// the collection's Back, then a practice game conceded: on the main menu again
			TopBar.Instance.BackButton.onClick.Invoke();
			Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
			Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().DeckButton);
			Run(() => DeckManager.IsInstantiated && DeckManager.Instance.PanelShown);
			GameController board = OnTheBoard(() => Click(DeckManager.Instance.PracticeButton));
			EscapeMenuClick(board, menu => menu.Concede);
			WinLoseToTheMainMenu(board);
			Run(() => MainMenu2.IsInstantiated && TopBar.IsInstantiated && shown().SequenceEqual(players()));
			Assert.Equal(new[] { client.Gold.ToString(), "7", client.Essence.ToString(), "1" }, shown());
		}));
	}
}

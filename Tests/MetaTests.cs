using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// Missions, rewards and player levels: the stand-alone client plays Story002 (gold and experience) on
// the board; one seat concedes and the game's end runs the client's own results and rewards (GameController.OnEndGame,
// ClientController.OnGameEnd).
// Signed in to the game server's stand-in (started in-process), the server keeps the story missions, the daily missions
// and the level rewards; games played on the board progress them, and a reward given (the test's own call) stands for the
// end of a game not played here.
public class MetaTests : IDisposable
{
	static readonly GUID Story001 = new GUID(913967330543814102), Story002 = new GUID(913967330543814103);
	private ServerHost server;

	public MetaTests()
	{
		// xUnit builds a new instance for each test, so each test starts from a reset engine loop.
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		// Only the signed-in tests start a server.
		server?.Dispose();
	}

	// Plays Story002 until the loser concedes and the client has applied the game's results; returns the client.
	static ClientController PlayStory002(bool localWins, SDailyMissionStateCollection dailyMissions = null)
	{
		// a folder of its own for each test: PlayerPrefs keeps what it read from its folder
		TestHost.FreshData(localWins ? "MetaWon" : "MetaLost");
		GameController board = null;
		// Keeps the board of the last "combat" scene loaded; any other scene leaves it as it was.
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		try
		{
			// Written before the client starts, so that the client reads these missions from the
			// save.
			if (dailyMissions != null)
			{
				// the local player's save holds the daily missions it was given
				var save = PlayerSaveData.LoadLast();
				save.DailyMissionCollection = dailyMissions;
				save.Save(false);
			}
			var client = TestHost.StartStandAloneClient();
			// Subscribed before the mission begins, so the load of the combat scene is caught.
			SceneManager.sceneLoaded += onLoaded;
			// Story002 must not already be among a fresh player's missions.
			Assert.True(MissionController.TryAddMission(client.PlayerData.Missions, Story002));
			Assert.True(client.BeginStoryMission(Story002, 0));
			BoardTests.Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
			Player local = GameController.GetPlayer(0), ai = GameController.GetPlayer(1);
			Player winner = localWins ? local : ai;
			Player loser = localWins ? ai : local;
			Assert.Null(GamePerformer.Instance.Perform(loser, GameAction.BuildConcede(loser, 0))); // the loser concedes, as the escape menu's Concede does for the local player
			BoardTests.Step(3000, () => board.ReceivedGameResults);
			// The wait can end at its limit without the results having come.
			Assert.True(board.ReceivedGameResults);
			// Exactly one winner, on the winner's seat.
			Assert.Equal(winner.Index, Assert.Single(board.SynchedSGame.Winners).Index);
			return client;
		}
		finally
		{
			// Removed even on failure, so no later scene load writes to the board of a test that
			// has ended.
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	[Fact]
	public void WonStoryMissionIsCompletedAndItsGoldAndExperienceLevelThePlayerUp()
	{
		ClientController client = null;
		var faults = TestHost.Faults(() => client = PlayStory002(true));
		var player = client.PlayerData;
		Assert.True(player.Missions.IsComplete(Story002));
		// A new player starts at level 1 with no gold, as the lost game shows. Story002 gives 50
		// gold and 100 experience, and 100 experience reaches level 2.
		Assert.Equal(50, player.Gold);
		Assert.Equal(100, player.Experience);
		Assert.Equal(2, player.Level);
		// the win/lose screen's rewards: the gold, the experience and the level up that it brought
		var shown = GameController.Instance.GetRewards().Select(reward => reward.type);
		// Mission rewards are left out; the order of the rest is asserted.
		Assert.Equal(new[] { Rewards.Type.Gold, Rewards.Type.Experience, Rewards.Type.LevelUp }, shown.Where(type => type != Rewards.Type.MissionGuid));
		Assert.Empty(faults);
	}

	[Fact]
	public void LostStoryMissionIsNotCompletedAndGivesNothing()
	{
		ClientController client = null;
		var faults = TestHost.Faults(() => client = PlayStory002(false));
		var player = client.PlayerData;
		Assert.False(player.Missions.IsComplete(Story002));
		Assert.True(player.Missions.IsInProgress(Story002));
		Assert.Equal(0, player.Gold);
		Assert.Equal(1, player.Level);
		Assert.Empty(faults);
	}

	[Fact]
	public void WonStoryGameProgressesThePlayersStoryDailyMissionAndCompletesItAtItsThreshold()
	{
		var playStory = new GUID(71002); // dm_play_story: end 2 story games
		// At 1 of 2, the one story game won here brings it to 2, its threshold.
		var missions = new SDailyMissionStateCollection { DailyMissions = new List<SDailyMissionState> { new SDailyMissionState(playStory) { CurrentValue = 1 } } };
		ClientController client = null;
		var faults = TestHost.Faults(() => client = PlayStory002(true, missions));
		var mission = client.DailyMissionCollection.Get(playStory);
		Assert.Equal(2, mission.CurrentValue);
		Assert.True(mission.IsComplete);
		// The save holds only the one mission given, now complete.
		Assert.True(PlayerSaveData.LoadLast().DailyMissionCollection.DailyMissions.Single().IsComplete); // saved
		Assert.Empty(faults);
	}

	// Signed in (the server's stand-in started in-process), the story panel of the main menu begins the player's current
	// mission, Story001 for a new guest; it is played on the board, its AI seat (the client plays it) concedes, and the
	// server's result completes the mission and gives its gold and experience, which the account keeps over a new sign-in;
	// Story002 is current, and the win screen's "Next mission" starts it on the board.
	[Fact]
	public void SignedInStoryMissionBegunFromTheStoryPanelAndWonIsCompleteWithItsGoldAndExperienceAndItsNextMissionStartsOverANewSignIn()
	{
		server = new ServerHost();
		var faults = TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("StoryOnline", server);
			GameController board = WinStory001FromTheStoryPanel();
			Assert.Equal(BrisaTec.Ccg.MatchType.Story, board.SynchedSGame.GameSetup.MatchType);
			// The board's results can come before the server's; the 50 gold from Story001 shows
			// the server's result has been applied.
			TestHost.Run(() => board.ReceivedGameResults && client.Gold == 50);
			Assert.True(client.MissionState.IsComplete(Story001));
			WinScreensNextMissionStartsStory002(board, client);

			// A fresh engine loop before signing in again stands for a restarted client on the
			// same account.
			EngineLoop.Reset();
			client = TestHost.SignInAgain("StoryOnline", server);
			Assert.True(client.MissionState.IsComplete(Story001));
			// Online, Story001 gives 50 gold and 50 experience, and the account still holds both
			// after the new sign-in.
			Assert.Equal((50, 50), (client.Gold, client.Experience));
		});
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// Signed in, a story game left at turn 4 with the escape menu's Suspend is kept by the server: the story panel's OK,
	// which read OK, reads Continue and resumes it where it stood (its turn and checksum), again over a new sign-in; won
	// (its AI seat, which the client plays, concedes), the game is in progress no more, and the panel's OK reads OK over a
	// new sign-in.
	[Fact]
	public void SignedInStoryGameSuspendedIsContinuedFromTheStoryPanelWhereItStoodAlsoOverANewSignInAndOnceWonReadsOkAgain()
	{
		server = new ServerHost();
		var faults = TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("StorySuspended", server);
			ProxyButton StoryOk()
			{
				MainMenu2.Instance.MenuClick(EPanel.Story, false, null);
				TestHost.Run(() => StoryPanel.Instance.OKButton.Instance.Interactable);
				return StoryPanel.Instance.OKButton;
			}
			ProxyButton ok = StoryOk();
			Assert.Equal("OK", MenusTests.Label(ok));
			GameController board = MenusTests.OnTheBoard(() => TestHost.Click(ok));
			Player local = GameController.GetPlayer(0);
			int sent = -1;
			TestHost.Run(() =>
			{
				// One EndTurn per move: sent holds the history count when the last one went, so
				// nothing more is sent until the game's history has grown. The loop stops on the
				// local player's own move once turn 4 is reached.
				bool myMove = GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty && sent != board.History.Count;
				if (myMove && board.SynchedSGame.turn < 4)
				{
					sent = board.History.Count;
					Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
				}
				return myMove && board.SynchedSGame.turn == 4;
			});
			// Taken at turn 4, so that each resumed game must match it exactly.
			uint checksum = board.SynchedSGame.Checksum(0);
			// The first pass resumes in the same session, the second after a new sign-in.
			foreach (bool signInAgain in new[] { false, true })
			{
				MenusTests.EscapeMenuClick(board, menu => menu.Suspend);
				// Suspend returns to the main menu's play menu before the story panel is opened.
				TestHost.Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
				if (signInAgain)
				{
					EngineLoop.Reset();
					client = TestHost.SignInAgain("StorySuspended", server);
				}
				ok = StoryOk();
				Assert.Equal("Continue", MenusTests.Label(ok));
				board = MenusTests.OnTheBoard(() => TestHost.Click(ok));
				Assert.Equal((Story001, 4, checksum), (board.SynchedSGame.GameSetup.MissionGuid, board.SynchedSGame.turn, board.SynchedSGame.Checksum(0)));
			}

			Player ai = GameController.GetPlayer(1);
			Assert.Null(GamePerformer.Instance.Perform(ai, GameAction.BuildConcede(ai, 0)));
			// The server clears the story game in progress only after the result, so the panel can
			// read OK again.
			TestHost.Run(() => board.ReceivedGameResults && !client.StoryGameInProgress);
			Assert.True(client.MissionState.IsComplete(Story001));
			EngineLoop.Reset();
			client = TestHost.SignInAgain("StorySuspended", server);
			Assert.Equal("OK", MenusTests.Label(StoryOk()));
		});
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// Signed in, the daily missions that the server gives progress by the games played: a brawl begun from its panel and
	// won (its AI seat, which the client plays, concedes) counts for each mission of any match type (a game played, a
	// game won), each told to the client before the result and shown with it; the mission done is claimed once.
	[Fact]
	public void SignedInDailyMissionsAreGivenProgressedByAGameWonClaimedOnceAndRerolled()
	{
		server = new ServerHost();
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				var client = TestHost.SignInNewGuest("DailyOnline", server);
				SceneManager.sceneLoaded += onLoaded;
				// The unlock flag, given as a reward, stands for Story001 won; daily missions are
				// given only once it is set.
				var unlocked = new Rewards();
				unlocked.AddFlag(Rewards.Type.DailyMissionsUnlocked);
				server.Call("GiveRewards", client.AccountId, unlocked, BrisaTec.Ccg.MatchType.Story, "won");
				TestHost.Run(() => client.HasDailyMissionCollection);
				SDailyMissionCollection.RefreshDailyMissions();
				TestHost.Run(() => client.DailyMissionCollection.DailyAndBreadcrumbMissions.Count() == SDailyMissionCollection.MaxDailyMissions);
				var missions = client.DailyMissionCollection.DailyAndBreadcrumbMissions.ToList();
				var given = missions.Select(mission => mission.Guid).ToList();
				// No mission is given twice.
				Assert.Equal(given.Count, given.Distinct().Count());

				MainMenu2.Instance.MenuClick(EPanel.Brawl, true, null);
				TestHost.Click(BrawlPanel.Instance.OkButton);
				TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				Player ai = GameController.GetPlayer(1);
				Assert.Null(GamePerformer.Instance.Perform(ai, GameAction.BuildConcede(ai, 0)));
				TestHost.Run(() => board.ReceivedGameResults);
				// A mission with an empty ConditionContext counts a game of any match type, so the
				// brawl gives it 1; any other mission stays at 0.
				Assert.Equal(missions.Select(mission => mission.Data.ConditionContext == "" ? 1L : 0L), missions.Select(mission => mission.CurrentValue));
				// One won game must complete at least one mission; First throws if none is
				// complete.
				CDailyMission done = missions.First(mission => mission.IsComplete);
				GUID doneGuid = done.Guid, otherGuid = given.First(guid => guid != doneGuid);
				// The result carries the done mission's progress of 1.
				Assert.Contains(board.GetRewards().rewards, reward => reward.type == Rewards.Type.DailyMissionProgress && reward.value.ulValue == doneGuid.value && reward.value.kValue == 1);

				// claimed once for its gold; a second claim is refused
				int gold = client.Gold;
				// A local function, so each ask builds its message with a token of its own.
				NetMessage NewClaim(ulong token) => new DailyMissionClaim_ClFe(token, doneGuid);
				Assert.IsType<DailyMissionClaimResponse_FeCl>(TestHost.Ask(client, NewClaim));
				Assert.Equal(gold + done.Data.RewardGold, client.PlayerData.Gold);
				// A claimed mission leaves the collection, which is why a second claim finds
				// nothing.
				Assert.Null(client.DailyMissionCollection.Get(doneGuid));
				Assert.Equal("DailyMissionNotFound", Assert.IsType<ErrorMessage>(TestHost.Ask(client, NewClaim)).Error);
				// another rerolled into a mission that the player has not
				var rerolled = Assert.IsType<DailyMissionRerollResponse_FeCl>(TestHost.Ask(client, token => new DailyMissionReroll_ClFe(token, otherGuid)));
				Assert.DoesNotContain(rerolled.Mission.Guid, given);
				Assert.NotNull(client.DailyMissionCollection.Get(rerolled.Mission.Guid));
				Assert.Null(client.DailyMissionCollection.Get(otherGuid));
			});
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	[Fact]
	public void SignedInALevelsRewardIsClaimedOnceItIsReached()
	{
		server = new ServerHost();
		Assert.Empty(TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("LevelOnline", server);
			// Refused while the player is still at level 1.
			Assert.IsType<ErrorMessage>(TestHost.Ask(client, token => new LevelUpRewardClaim_ClFe(token, 2)));
			var won = new Rewards();
			won.AddExperience(100);
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			TestHost.Run(() => client.PlayerLevel == 2);
			Assert.True(client.HasLevelUpRewardsToCollect());

			// as the level's slug claims it
			var claimed = Assert.IsType<LevelUpRewardClaim_FeCl>(TestHost.Ask(client, token => new LevelUpRewardClaim_ClFe(token, 2)));
			// The claim's rewards are applied by the client itself; the level 2 reward is 100
			// gold.
			client.ApplyRewards(claimed.Rewards, BrisaTec.Ccg.MatchType.None, true);
			Assert.Equal(100, client.PlayerData.Gold);
			Assert.Equal("ErrorAlreadyClaimed", Assert.IsType<ErrorMessage>(TestHost.Ask(client, token => new LevelUpRewardClaim_ClFe(token, 2))).Error);
		}));
	}

	// Signed in, one's own profile (the player's bar's portrait) shows each level that has a reward with its number; once
	// the experience of level 2 is won (a reward given stands for a game's end), its slug offers its claim and the claim
	// gives its gold once; level 3, not reached, offers none.
	[Fact]
	public void SignedInOwnProfileShowsEachRewardLevelsNumberAndAReachedLevelsSlugClaimsItsGoldOnce()
	{
		server = new ServerHost();
		var faults = TestHost.Faults(() =>
		{
			var client = TestHost.SignInNewGuest("LevelSlugs", server);
			var won = new Rewards();
			won.AddExperience(100);
			server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
			TestHost.Run(() => client.PlayerLevel == 2);
			TestHost.Click(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().PortraitButton);
			// Only levels with a reward have a slug, here levels 2 and 3.
			TestHost.Run(() => PlayerProfileDetailsPanel.Instance != null && PlayerProfileDetailsPanel.Instance.PlayerLevelScroll.content.GetComponentsInChildren<PlayerLevelSlug>().Length == 2);
			var details = PlayerProfileDetailsPanel.Instance;
			PlayerLevelSlug Slug(int level) => details.PlayerLevelScroll.content.GetComponentsInChildren<PlayerLevelSlug>().Single(slug => slug.RewardLevel == level);
			Assert.Equal(new[] { "2", "3" }, details.PlayerLevelScroll.content.GetComponentsInChildren<PlayerLevelSlug>().Select(slug => slug.Title.text).OrderBy(title => title));
			Assert.True(Slug(2).ClaimButton.gameObject.activeInHierarchy);
			Assert.False(Slug(3).ClaimButton.gameObject.activeInHierarchy);

			TestHost.Click(Slug(2).ClaimButton);
			TestHost.Run(() => client.Gold == 100 && ModalStates.Instance.IsActive(ModalState.DisplayReward));
			// each reward shown clicked on, as a pointer clicks once it takes clicks, until the panel is back
			for (int click = 0; click < 20 && !details.Interactable; ++click)
			{
				// Clicks only once the overlay takes clicks; a click before that would be lost.
				TestHost.Run(() => details.Interactable || (ModalStates.Instance.IsActive(ModalState.DisplayReward) && FullScreenOverlay.Instance.IsClickEnabled));
				if (!details.Interactable)
				{
					FullScreenOverlay.Instance.OnPointerClick(null);
					// One frame at 60 per second lets the click be handled before the next check.
					EngineLoop.Step(1f / 60f);
				}
			}
			// claimed: its slug offers no claim any more, and a claim sent again is refused
			Assert.False(Slug(2).ClaimButton.gameObject.activeInHierarchy);
			Assert.True(Slug(2).CompletePanel.activeInHierarchy && Slug(2).ClaimedText.gameObject.activeInHierarchy);
			Assert.Equal("Claimed", Slug(2).ClaimedText.text);
			Assert.Equal("ErrorAlreadyClaimed", Assert.IsType<ErrorMessage>(TestHost.Ask(client, token => new LevelUpRewardClaim_ClFe(token, 2))).Error);
			Assert.Equal(100, client.Gold);
		});
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// Stand-alone, Story001, begun from the story panel and won (its AI seat, which the client plays, concedes), makes
	// Story002 the player's current mission, and the win screen's "Next mission" starts it on the board.
	[Fact]
	public void StandAloneWonStory001MakesStory002CurrentAndTheWinScreensNextMissionStartsIt()
	{
		var faults = TestHost.Faults(() =>
		{
			TestHost.FreshData("NextMission");
			ClientController client = TestHost.StartStandAloneClient();
			WinScreensNextMissionStartsStory002(WinStory001FromTheStoryPanel(), client);
			Assert.True(client.MissionState.IsComplete(Story001));
		});
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// Stand-alone, the daily missions come from the local save by the server's own rules: the Missions button is locked
	// until Story001 is won; then the panel shows three missions, the same over a restart; Story002 won from the story
	// panel moves them on; a complete one's Claim gives its gold once (the top bar follows), an incomplete one's is not
	// offered; one reroll replaces a mission, and no other is offered until the next day, which fills the emptied slot.
	[Fact]
	public void StandAloneDailyMissionsUnlockedByStory001AreKeptOverARestartMovedOnByAWonGameClaimedOnceAndRerolledOnce()
	{
		var faults = TestHost.Faults(() =>
		{
			TestHost.FreshData("DailyStandAlone");
			ClientController client = TestHost.StartStandAloneClient();
			// The condition never holds, so all 30 steps run and the main menu has settled before
			// the Missions button is read.
			BoardTests.Step(30, () => false);
			Assert.False(MainMenu2.Instance.GetComponentInChildren<PlayerProfilePanel>().MissionsButton.Interactable);
			// Story001 won unlocks them; Story002, begun by its win screen, is conceded back to the main menu
			GameController board = WinScreensNextMissionStartsStory002(WinStory001FromTheStoryPanel(), client);
			MenusTests.EscapeMenuClick(board, menu => menu.Concede);
			MenusTests.WinLoseToTheMainMenu(board);
			var missions = MenusTests.ShowTheMissions();
			Assert.Equal(SDailyMissionCollection.MaxDailyMissions, missions().Count);
			Assert.All(missions(), tile => Assert.Equal(Localization.Get(tile.Mission.Data.Instructions), tile.Display.InstructionsText.text));
			var given = missions().Select(tile => tile.Guid).ToList();

			EngineLoop.Reset();
			// keep: true reuses the folder's save, so this is a restart and not a new player.
			TestHost.FreshData("DailyStandAlone", keep: true);
			client = TestHost.StartStandAloneClient();
			Assert.Equal(given, MenusTests.ShowTheMissions()().Select(tile => tile.Guid));

			board = WinTheStoryPanelsMission(Story002);
			MenusTests.WinLoseToTheMainMenu(board);
			missions = MenusTests.ShowTheMissions();
			// Only missions whose ConditionContext is "Practice" do not count a won story game;
			// every other mission moves on by 1.
			Assert.Equal(missions().Select(tile => tile.Mission.Data.ConditionContext != "Practice" ? 1L : 0L), missions().Select(tile => tile.CurrentValue));
			DailyMissionsPanel.MissionTile done = missions().First(tile => tile.IsComplete), other = missions().First(tile => !tile.IsComplete);
			// An incomplete mission's Claim cannot be pressed.
			Assert.False(other.Display.ClaimButton.Interactable);
			int gold = client.Gold;
			TestHost.Click(done.Display.ClaimButton);
			// The claimed mission leaves the panel at once.
			Assert.Equal(SDailyMissionCollection.MaxDailyMissions - 1, missions().Count);
			Func<string> goldShown = () => TopBar.Instance.GoldCounter.GetComponentInChildren<UnityEngine.UI.Text>().text;
			string claimed = (gold + (int)done.Mission.Data.RewardGold).ToString();
			// The top bar updates after the claim, so it is waited for.
			TestHost.Run(() => goldShown() == claimed);
			Assert.Equal(claimed, goldShown());

			TestHost.Click(other.Display.RerollButton);
			// The tile itself now holds the rerolled mission, so its Guid must be one the player
			// was not given.
			Assert.DoesNotContain(other.Guid, given);
			// After one reroll, no tile offers another.
			Assert.All(missions(), tile => Assert.False(tile.Display.RerollButton.gameObject.activeSelf));
			// The claimed mission's slot stays empty in the save, one below the maximum, until the
			// next day's refresh.
			Assert.Equal(SDailyMissionCollection.MaxDailyMissions - 1, PlayerSaveData.LoadLast().DailyMissionCollection.DailyMissions.Count);

			// a day later, the emptied slot is given a new mission, and a reroll is offered again
			EngineLoop.Reset();
			var save = PlayerSaveData.LoadLast();
			// Moving both times back a day stands for the next day. The refresh fills the slot
			// that the claim emptied, and the reroll time offers a reroll again; moving only one
			// would test only one of them.
			save.DailyMissionCollection.LastDailyMissionRefresh -= TimeSpan.FromDays(1);
			save.DailyMissionCollection.LastReroll -= TimeSpan.FromDays(1);
			save.Save(false);
			TestHost.StartStandAloneClient();
			missions = MenusTests.ShowTheMissions();
			Assert.Equal(SDailyMissionCollection.MaxDailyMissions, missions().Count);
			Assert.Contains(missions(), tile => tile.Display.RerollButton.gameObject.activeSelf);
		});
		Assert.True(faults.Count == 0, string.Join("\n", faults));
	}

	// The main menu's story panel begins the player's current mission, Story001 (or the one given); it is played on the
	// board (returned), where its AI seat (the client plays it) concedes.
	internal static GameController WinStory001FromTheStoryPanel() => WinTheStoryPanelsMission(Story001);

	private static GameController WinTheStoryPanelsMission(GUID current)
	{
		MainMenu2.Instance.MenuClick(EPanel.Story, false, null);
		var story = StoryPanel.Instance;
		TestHost.Run(() => story.OKButton.Instance.Interactable);
		// The panel must stand on the expected mission before OK is pressed.
		Assert.Equal(current, story.StorySlugScrollView.CurrentSlug.MissionData.Guid);
		GameController board = MenusTests.OnTheBoard(() => TestHost.Click(story.OKButton));
		Player ai = GameController.GetPlayer(1);
		// Seat 1 is the AI seat; its concede makes the local player the winner.
		Assert.Null(GamePerformer.Instance.Perform(ai, GameAction.BuildConcede(ai, 0)));
		return board;
	}

	// The win screen of a won Story001, once its result has come, each reward that it shows tapped on: it says that daily
	// missions are unlocked, Story002 is current, and its only button, "Next mission", starts Story002 on a new board
	// (returned).
	internal static GameController WinScreensNextMissionStartsStory002(GameController board, ClientController client)
	{
		var winLose = board.WinLoseController;
		var shown = new List<string>();
		TestHost.Run(() =>
		{
			// Each reward's text is recorded before its click clears it; a click is sent only
			// while the modal takes clicks.
			if (ModalStates.Instance.IsActive(ModalState.DisplayReward) && ModalStates.Instance.IsClickToClear)
			{
				shown.Add(RewardsController.Instance.RewardText.Text);
				FullScreenOverlay.Instance.Click();
			}
			// Waits for the results and for the button panel to show its center button.
			return board.ReceivedGameResults && winLose.LerpToggleButtonPanel.IsOn && winLose.ButtonCenter.gameObject.activeSelf;
		});
		Assert.Contains("Daily missions unlocked!", shown);
		Assert.True(client.MissionState.IsInProgress(Story002) && client.GetPlayerFlag(PlayerDataStatusFlags.DailyMissionsUnlocked));
		Assert.Equal("WinLose_NextMission", winLose.ButtonCenter.Text);
		// "Next mission" is the only button shown.
		Assert.False(winLose.ButtonLeft.gameObject.activeSelf || winLose.ButtonRight.gameObject.activeSelf);
		GameController next = MenusTests.OnTheBoard(() => TestHost.Click(winLose.ButtonCenter));
		Assert.Equal(Story002, next.SynchedSGame.GameSetup.MissionGuid);
		return next;
	}
}

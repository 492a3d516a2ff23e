using System;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// Arena runs, Crucible and Gauntlet runs. The Arena and the Gauntlet are played through the game
// server's stand-in (in-process): their panels of the main menu start a run, its draft (the Draft scene) makes its deck
// (the DeckEditor scene), its bouts are games on the board (the combat scene); the Crucible runs stand-alone
// (ClientController.StartCrucible, StartCrucibleMatch and EndCombat play it on SCrucible) and signed in (the stand-in
// plays it on SCrucible).
public class RunsTests : IDisposable
{
	private ServerHost server;

	public RunsTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
	}

	// The map's run (CrucibleController keeps it in a static over scene loads) forgotten, as in a new run of the program.
	private static void ForgetTheMapsRun()
	{
		typeof(CrucibleController).GetField("crucibleState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).SetValue(null, null);
	}

	[Fact]
	public void StandAloneCrucibleNodeWonOnTheBoardIsCompleteInThePlayersSaveWithoutAFault()
	{
		TestHost.FreshData("Runs");
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				ForgetTheMapsRun();
				var client = TestHost.StartStandAloneClient();
				SceneManager.sceneLoaded += onLoaded;
				CrucibleState run = null;
				client.StartCrucible(client.LocalPlayerSave.decks[0].Dbid, (state, error) => run = state);
				Assert.NotNull(run);

				// the Crucible scene, which the start builds as it loads: the map shows the run's nodes; a click on the node next
				// to the entrance zooms onto it, then Engage
				client.LoadScene("Crucible");
				BoardTests.Step(10, () => false);
				var crucible = CrucibleController.Instance;
				CrucibleNode node = crucible.NodeParent.GetComponentsInChildren<CrucibleNode>().Single(found => found.Id == 1);
				Assert.True(node.IsReachable && !node.IsComplete);
				node.OnPointerClick(null);
				BoardTests.Step(600, () => crucible.EngageButton.gameObject.activeSelf);
				Assert.True(crucible.EngageButton.interactable);
				crucible.EngageButton.onClick.Invoke();
				BoardTests.Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				Assert.Equal(run.CurrentSGameId, board.SynchedSGame.GameId);

				// the AI concedes the node's game; the win/lose screen's main menu button ends the combat and goes back to the map
				Player ai = GameController.GetPlayer(1);
				Assert.Null(GamePerformer.Instance.Perform(ai, GameAction.BuildConcede(ai, 0)));
				var winLose = board.WinLoseController;
				BoardTests.Step(3000, () => winLose.LerpToggleButtonPanel.IsOn);
				new[] { winLose.ButtonLeft, winLose.ButtonCenter }.Single(button => button.gameObject.activeSelf && button.Text == "WinLose_MainMenu").Instance.onClick.Invoke();
				BoardTests.Step(600, () => SceneManager.GetActiveScene().name != "combat");
				Assert.Equal("Crucible", SceneManager.GetActiveScene().name);

				Assert.True(client.LocalPlayerSave.CrucibleState.Nodes[1].IsComplete);
				Assert.False(client.LocalPlayerSave.CrucibleState.Nodes[2].IsComplete);
				// the map, built again as its scene loads, shows the node complete
				BoardTests.Step(10, () => false);
				Assert.True(CrucibleController.Instance.NodeParent.GetComponentsInChildren<CrucibleNode>().Single(found => found.Id == 1).IsComplete);
				Assert.Equal(25, client.LocalPlayerSave.Gold);
			});
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	// The Crucible map shows its Engage and Back buttons only while it is zoomed onto a node: Back zooms out and hides them.
	[Fact]
	public void CrucibleMapShowsEngageAndBackOnlyForTheNodeItIsZoomedOnto()
	{
		TestHost.FreshData("CrucibleZoom");
		Assert.Empty(TestHost.Faults(() =>
		{
			ForgetTheMapsRun();
			var client = TestHost.StartStandAloneClient();
			client.StartCrucible(client.LocalPlayerSave.decks[0].Dbid, (state, error) => { });
			client.LoadScene("Crucible");
			BoardTests.Step(10, () => false);
			var crucible = CrucibleController.Instance;
			Func<bool> buttonsShown = () => crucible.EngageButton.gameObject.activeSelf || crucible.BackButton.gameObject.activeSelf;
			Assert.False(buttonsShown());

			crucible.NodeParent.GetComponentsInChildren<CrucibleNode>().Single(found => found.Id == 1).OnPointerClick(null);
			BoardTests.Step(600, () => crucible.EngageButton.gameObject.activeSelf);
			Assert.True(crucible.BackButton.gameObject.activeSelf && crucible.EngageButton.interactable);
			crucible.BackButton.onClick.Invoke();
			BoardTests.Step(600, () => !buttonsShown());
			Assert.False(buttonsShown());
		}));
	}

	// Signed in, a Crucible run is begun with the player's deck; on its map (the Crucible scene) the node next to the
	// entrance is engaged, its game (the server's) won on the board (its AI seat, which the client plays, concedes); back on
	// the map its gold is shown, the node is complete, as it is in the account's run, and its gold is the player's. The exit
	// node beyond it, engaged and won the same way, goes back to the main menu, and the account's run is over.
	[Fact]
	public void SignedInCrucibleNodeWonOnTheBoardIsCompleteOnTheMapWithItsGoldAndTheExitNodeWonGoesBackToTheMainMenu()
	{
		server = new ServerHost();
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				ForgetTheMapsRun();
				var client = TestHost.SignInNewGuest("CrucibleOnline", server);
				SceneManager.sceneLoaded += onLoaded;
				CrucibleState run = null;
				client.StartCrucible(client.PlayerData.DeckList.Equipped, (state, error) => run = state);
				TestHost.Run(() => run != null);
				// a node beyond the reachable ones is refused
				var refused = (CrucibleStartMatchResponse_ClFe)TestHost.Ask(client, token => new CrucibleStartMatch_ClFe(token, run.Id, 3));
				Assert.Equal(("Crucible_NodeUnreachable", null), (refused.Error, refused.GameSetup));

				client.LoadScene("Crucible");
				BoardTests.Step(10, () => false);
				var crucible = CrucibleController.Instance;
				TestHost.Run(() => crucible.NodeParent.childCount == run.Nodes.Count);
				CrucibleNode node = crucible.NodeParent.GetComponentsInChildren<CrucibleNode>().Single(found => found.Id == 1);
				node.OnPointerClick(null);
				TestHost.Run(() => crucible.EngageButton.gameObject.activeSelf);
				crucible.EngageButton.onClick.Invoke();
				TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				Concede(1);
				var winLose = board.WinLoseController;
				Func<ProxyButton> mainMenu = () => new[] { winLose.ButtonLeft, winLose.ButtonCenter }.FirstOrDefault(button => button.gameObject.activeSelf && button.Text == "WinLose_MainMenu");
				TestHost.Run(() => board.ReceivedGameResults && mainMenu() != null);
				TestHost.Click(mainMenu());
				// back on the map, the node's gold is shown, then the node complete
				Func<CrucibleRewardGoldPieces> gold = () => UnityEngine.Object.FindObjectOfType<CrucibleRewardGoldPieces>();
				TestHost.Run(() => SceneManager.GetActiveScene().name == "Crucible" && gold() != null && !string.IsNullOrEmpty(gold().Text.Text));
				Assert.Equal("Gold×25", gold().Text.Text);
				Func<CrucibleNode> shown = () => CrucibleController.Instance.NodeParent.GetComponentsInChildren<CrucibleNode>().FirstOrDefault(found => found.Id == 1);
				TestHost.Run(() => SceneManager.GetActiveScene().name == "Crucible" && shown() != null && shown().IsComplete);
				Assert.True(shown().IsComplete);
				Assert.Equal(25, client.Gold);

				var state = Assert.IsType<CrucibleGetStateResponse_FeCl>(TestHost.Ask(client, token => new CrucibleGetState_ClFe(token))).CrucibleState;
				Assert.Equal(run.Id, state.Id);
				Assert.Equal(new[] { true, true, false, false }, state.Nodes.Select(found => found.IsComplete));

				CrucibleNode exit = CrucibleController.Instance.NodeParent.GetComponentsInChildren<CrucibleNode>().Single(found => found.Id == 3);
				Assert.True(exit.IsExit && exit.IsReachable);
				board = null;
				exit.OnPointerClick(null);
				TestHost.Run(() => CrucibleController.Instance.EngageButton.gameObject.activeSelf);
				CrucibleController.Instance.EngageButton.onClick.Invoke();
				TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				Concede(1);
				winLose = board.WinLoseController;
				TestHost.Run(() => board.ReceivedGameResults && mainMenu() != null);
				TestHost.Click(mainMenu());
				WaitForTheMainMenu();
				Assert.Equal(("MainMenu2", true), (SceneManager.GetActiveScene().name, client.PanelStack.Contains(EPanel.PlayMenu)));
				Assert.Equal(50, client.Gold);
				Assert.Null(Assert.IsType<CrucibleGetStateResponse_FeCl>(TestHost.Ask(client, token => new CrucibleGetState_ClFe(token))).CrucibleState);
			});
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	// The board of the run's bout, which the start builds as the combat scene loads (the Draft scene, the deck editor, the
	// main menu's rewards prefab and overlay camera too).
	private GameController board;

	private void OnCombatScene(Scene scene, LoadSceneMode mode)
	{
		board = scene.name == "combat" ? GameController.Instance : board;
	}

	// A signed-in new guest (on a data folder of its own, named after the panel unless named) who has won the gold of a
	// run's fee pays it on the run's panel (the main menu's) and drafts the run's deck; the start builds the scenes of the
	// run as they load; no fault logged.
	private void DraftedRun(EPanel panel, Func<ProxyButton> enter, int fee, Action<ClientController> run, string folder = null)
	{
		try
		{
			var faults = TestHost.Faults(() =>
			{
				server = new ServerHost();
				var client = TestHost.SignInNewGuest(folder ?? panel.ToString(), server);
				SceneManager.sceneLoaded += OnCombatScene;
				var won = new Rewards();
				won.AddGold(fee);
				server.Call("GiveRewards", client.AccountId, won, BrisaTec.Ccg.MatchType.Story, "won");
				TestHost.Run(() => client.Gold == fee);
				MainMenu2.Instance.MenuClick(panel, false, null);
				TestHost.Run(() => enter().Instance.Interactable);
				TestHost.Click(enter());
				TestHost.Run(() => SceneManager.GetActiveScene().name == "Draft");
				Assert.Equal(0, client.Gold);
				DraftAndSendDeck();
				run(client);
			});
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}
		finally
		{
			SceneManager.sceneLoaded -= OnCombatScene;
		}
	}

	// The draft, pick by pick of the first option offered, until the deck editor shows its deck; its back button sends
	// the deck and goes back to the main menu.
	private static void DraftAndSendDeck()
	{
		for (int picks = 0; picks < 100 && !DeckEditorUi.IsInstantiated; ++picks)
		{
			TestHost.Run(() => DeckEditorUi.IsInstantiated || (UnityEngine.Object.FindObjectOfType<Draft>() is Draft draft && draft.NetworkPendingDraftPickRequests == 0
				&& draft.DraftOptionContainer.GetComponentsInChildren<BaseEditorCard>().Any(card => card.IsIdle)));
			Draft shown = UnityEngine.Object.FindObjectOfType<Draft>();
			if (shown != null && !DeckEditorUi.IsInstantiated)
			{
				shown.DraftOptionContainer.GetComponentsInChildren<BaseEditorCard>().First(card => card.IsIdle).OnPointerClick(null);
			}
		}
		TestHost.Run(() => DeckEditorUi.IsInstantiated && DeckEditorUi.Instance.CollectionUi != null && DeckEditorUi.Instance.CollectionUi.Cards.Count > 0);
		for (int click = 0; click < 10 && ModalStates.Instance.IsActive(ModalState.DeckEditorTutorial); ++click)
		{
			FullScreenOverlay.Instance.Click();
		}
		Assert.True(TopBar.Instance.TryPressBackButton());
		WaitForTheMainMenu();
	}

	// A bout of the run: the run's panel (the main menu's) is opened, unless the main menu shows it again on the way back
	// from the run's last scene, and its button starts the bout, a game on the board; a side concedes it; the win/lose
	// screen's main menu button goes back to the main menu. With no side to concede, the bout is left as the escape menu's
	// suspend leaves a game.
	private void PlayBout(Func<ProxyButton> next, EPanel panel, Action concede)
	{
		BeginBout(next, panel);
		if (concede == null)
		{
			board.ExitGameAfterFade();
			WaitForTheMainMenu();
			return;
		}
		concede();
		var winLose = board.WinLoseController;
		Func<ProxyButton> mainMenu = () => new[] { winLose.ButtonLeft, winLose.ButtonCenter }.FirstOrDefault(button => button.gameObject.activeSelf && button.Text == "WinLose_MainMenu");
		// each reward shown is clicked on
		TestHost.Run(() =>
		{
			if (ModalStates.Instance.IsActive(ModalState.DisplayReward))
			{
				FullScreenOverlay.Instance.Click();
			}
			return mainMenu() != null;
		});
		TestHost.Click(mainMenu());
		WaitForTheMainMenu();
	}

	// The run's panel (the main menu's) is opened and its button begins the bout (or goes on with it): its game on the board.
	private void BeginBout(Func<ProxyButton> next, EPanel panel)
	{
		board = null;
		if (!GlobalSingleton<ClientController>.Instance.PanelStack.Contains(panel))
		{
			MainMenu2.Instance.MenuClick(panel, false, null);
		}
		TestHost.Run(() => next().Instance.Interactable);
		TestHost.Click(next());
		TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
	}

	// The program stops during the bout on the board, and the player signs in again on its kept data folder (the start
	// builds the combat scene again as it loads).
	private ClientController CloseTheProgramAndSignInAgain(string folder)
	{
		EngineLoop.Reset();
		ClientController client = TestHost.SignInAgain(folder, server);
		SceneManager.sceneLoaded += OnCombatScene;
		return client;
	}

	// A seat on the board that its client plays concedes: the player's own, or an AI that the client plays.
	private static void Concede(int seat)
	{
		Player player = GameController.GetPlayer(seat);
		Assert.Null(GamePerformer.Instance.Perform(player, GameAction.BuildConcede(player, 0)));
	}

	// The run's panel's collect (or abandon) button, what the test checks once it is answered, and each reward shown
	// clicked on until the run is over.
	private static void CollectRewards(ProxyButton collect, Func<bool> over, Action answered = null)
	{
		TestHost.Click(collect);
		GameDialog dialog = UnityEngine.Object.FindObjectOfType<GameDialog>();
		if (dialog != null && dialog.gameObject.activeInHierarchy)
		{
			TestHost.Click(dialog.Buttons[0]);
		}
		answered?.Invoke();
		for (int click = 0; click < 20 && !over(); ++click)
		{
			// as a pointer clicks: once the reward shown takes clicks
			TestHost.Run(() => over() || (RewardsController.Instance != null && ModalStates.Instance.IsActive(ModalState.DisplayReward) && FullScreenOverlay.Instance.IsClickEnabled));
			if (over())
			{
				break;
			}
			FullScreenOverlay.Instance.OnPointerClick(null);
			EngineLoop.Step(1f / 60f);
		}
		TestHost.Run(over);
	}

	// Back in the main menu, its play menu shown.
	private static void WaitForTheMainMenu()
	{
		TestHost.Run(() => SceneManager.GetActiveScene().name == "MainMenu2" && GlobalSingleton<ClientController>.Instance.PanelStack.Contains(EPanel.PlayMenu));
	}

	[Fact]
	public void ArenaRunIsPaidForDraftedToADeckPlayedOverTwoBoutsOnTheBoardAndItsRewardsCollected()
	{
		DraftedRun(EPanel.Arena, () => ArenaPanel.Instance.ButtonA, 150, client =>
		{
			Assert.Equal(ArenaState.EState.OnDeck, client.ArenaState.State);
			// the first bout conceded by the player; in the second the stand-in's AI concedes (a test's own call)
			PlayBout(() => ArenaPanel.Instance.ButtonA, EPanel.Arena, () => Concede(0));
			Assert.Equal((1, 0, 1), (client.ArenaState.Stage, client.ArenaState.Wins, client.ArenaState.Losses));
			PlayBout(() => ArenaPanel.Instance.ButtonA, EPanel.Arena, () => server.Call("AiConcedes", client.AccountId));
			Assert.Equal((2, 1, 1), (client.ArenaState.Stage, client.ArenaState.Wins, client.ArenaState.Losses));
			Assert.Equal(new[] { ArenaState.ArenaStage.EState.Lost, ArenaState.ArenaStage.EState.Won }, client.ArenaState.Stages.Take(2).Select(stage => stage.State));

			// the run is abandoned (asked first) for its rewards: the gold won in its bouts and the loot of one win; the
			// client's run is over once the server has answered, while its rewards are still shown (the panel resets it as
			// they end), and the panel then offers a new run
			MainMenu2.Instance.MenuClick(EPanel.Arena, false, null);
			var arena = ArenaPanel.Instance;
			TestHost.Run(() => arena.RewardsButton.gameObject.activeSelf && arena.RewardsButton.Instance.Interactable);
			int gold = client.Gold;
			CollectRewards(arena.RewardsButton, () => client.ArenaState.State == ArenaState.EState.None && !client.ArenaInProgress, () =>
			{
				TestHost.Run(() => client.ArenaState.State == ArenaState.EState.None);
				Assert.Equal(ArenaState.EState.None, client.ArenaState.State);
				Assert.True(ModalStates.Instance.IsActive(ModalState.DisplayReward));
			});
			Assert.True(client.Gold >= gold + 50, client.Gold + " gold");
			TestHost.Run(() => arena.ButtonA.Text.StartsWith(Localization.Get("Enter Arena")));
			Assert.StartsWith(Localization.Get("Enter Arena"), arena.ButtonA.Text);
		});
	}

	[Fact]
	public void GauntletRunIsPaidForDraftedToADeckPlayedThroughItsStagesOnTheBoardAndItsRewardsRaiseItsLevel()
	{
		DraftedRun(EPanel.Gauntlet, () => GauntletPanel.Instance.ButtonA, 100, client =>
		{
			Assert.Equal(GauntletState.EState.OnDeck, client.GauntletState.State);
			// a run without purple drafts the five other colours
			Assert.Equal(new[] { ManaType.Blue, ManaType.Yellow, ManaType.Red, ManaType.Green, ManaType.Orange }, client.GauntletState.AvailableDraftColors.OrderBy(color => color));
			// the first stage's bout is conceded by the player (a life lost); the next is left on the board, which the server
			// ends as a concession, and the client's run follows (another life lost); then each stage's mob (an AI that the
			// client plays) concedes
			PlayBout(() => GauntletPanel.Instance.ButtonA, EPanel.Gauntlet, () => Concede(0));
			Assert.Equal((0, 2), (client.GauntletState.Stage, client.GauntletState.Lives));
			PlayBout(() => GauntletPanel.Instance.ButtonA, EPanel.Gauntlet, null);
			TestHost.Run(() => client.GauntletState.Lives == 1);
			Assert.Equal((0, 1, GauntletState.EState.OnDeck), (client.GauntletState.Stage, client.GauntletState.Lives, client.GauntletState.State));
			for (int stage = 0; stage < 3; ++stage)
			{
				PlayBout(() => GauntletPanel.Instance.ButtonA, EPanel.Gauntlet, () => Concede(1));
			}
			Assert.Equal(GauntletState.EState.Complete, client.GauntletState.State);

			// a perfect Gauntlet's rewards: the gold won in its bouts, and the next level, kept for the next run
			MainMenu2.Instance.MenuClick(EPanel.Gauntlet, false, null);
			var gauntlet = GauntletPanel.Instance;
			TestHost.Run(() => gauntlet.RewardsButton.gameObject.activeSelf && gauntlet.RewardsButton.Instance.Interactable);
			int gold = client.Gold;
			CollectRewards(gauntlet.RewardsButton, () => client.GauntletState.State == GauntletState.EState.None && !client.GauntletInProgress);
			Assert.True(client.Gold > gold, client.Gold + " gold");
			Assert.Equal(2, client.GauntletState.Level);
			var state = (GetGauntletState_FeCl)TestHost.Ask(client, token => new GetGauntletState_ClFe(token));
			Assert.Equal((GauntletState.EState.None, 2), (state.GauntletState.State, state.GauntletState.Level));
		});
	}

	// A Gauntlet bout left by closing the program: the next sign-in's Gauntlet panel offers "Continue battle", which goes on
	// with the bout's own game where it stood; its mob concedes, and the stage is won and counted.
	[Fact]
	public void GauntletBoutLeftByClosingTheProgramIsContinuedThroughContinueBattleToItsEndAndCounted()
	{
		DraftedRun(EPanel.Gauntlet, () => GauntletPanel.Instance.ButtonA, 100, client =>
		{
			BeginBout(() => GauntletPanel.Instance.ButtonA, EPanel.Gauntlet);
			DBID bout = board.SynchedSGame.GameId;
			client = CloseTheProgramAndSignInAgain("GauntletLeft");
			MainMenu2.Instance.MenuClick(EPanel.Gauntlet, false, null);
			TestHost.Run(() => client.GauntletState != null && GauntletPanel.Instance.ButtonA.Instance.Interactable);
			Assert.Equal((GauntletState.EState.InCombat, Localization.Get("Continue Battle")), (client.GauntletState.State, GauntletPanel.Instance.ButtonA.Text));
			PlayBout(() => GauntletPanel.Instance.ButtonA, EPanel.Gauntlet, () =>
			{
				Assert.Equal(bout, board.SynchedSGame.GameId);
				Concede(1);
			});
			Assert.Equal((1, 3, GauntletState.EState.OnDeck), (client.GauntletState.Stage, client.GauntletState.Lives, client.GauntletState.State));
			Assert.Equal(GauntletState.GauntletStage.EState.Won, client.GauntletState.Stages[0].State);
		}, "GauntletLeft");
	}

	// An Arena bout left by closing the program: the next sign-in's Arena panel shows the run at that bout's stage, still to
	// be played, without a fault; its "Next: Battle" goes on with the bout's own game where it stood, the stand-in's AI
	// concedes it, and the bout is won and counted.
	[Fact]
	public void ArenaBoutLeftByClosingTheProgramIsGoneOnWithThroughNextBattleWithoutAFaultAndCounted()
	{
		DraftedRun(EPanel.Arena, () => ArenaPanel.Instance.ButtonA, 150, client =>
		{
			BeginBout(() => ArenaPanel.Instance.ButtonA, EPanel.Arena);
			DBID bout = board.SynchedSGame.GameId;
			client = CloseTheProgramAndSignInAgain("ArenaLeft");
			PlayBout(() => ArenaPanel.Instance.ButtonA, EPanel.Arena, () =>
			{
				Assert.Equal(bout, board.SynchedSGame.GameId);
				server.Call("AiConcedes", client.AccountId);
			});
			Assert.Equal((1, 1, 0, ArenaState.EState.OnDeck), (client.ArenaState.Stage, client.ArenaState.Wins, client.ArenaState.Losses, client.ArenaState.State));
			Assert.Equal(ArenaState.ArenaStage.EState.Won, client.ArenaState.Stages[0].State);
		}, "ArenaLeft");
	}
}

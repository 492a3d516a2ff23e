using System;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Arena runs (job 6), Crucible and Gauntlet runs (job 7). The Arena and the Gauntlet are played through the game
// server's stand-in (in-process): their panels of the main menu start a run, its draft (the Draft scene) makes its deck
// (the DeckEditor scene), its bouts are games on the board (the combat scene); the Crucible runs stand-alone
// (ClientController.StartCrucible, StartCrucibleMatch and EndCombat play it on SCrucible).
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

	private static T Add<T>(Transform parent, string name) where T : Component
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go.AddComponent<T>();
	}

	// The Crucible scene's roots: the camera on its target, CrucibleController with its node and connector parents, the
	// zoom target and occlusion volume, the engage and back buttons (wired as the scene wires them), and the node and
	// connector prefabs (GameDatabase's).
	private static CrucibleController BuildCrucibleScene()
	{
		var root = new GameObject("CrucibleController");
		root.SetActive(false);
		var controller = root.AddComponent<CrucibleController>();
		controller.MainCameraTarget = Add<Transform>(root.transform, "MainCameraTarget");
		Add<Camera>(controller.MainCameraTarget, "Main Camera").tag = "MainCamera";
		controller.NodeZoomTarget = Add<Transform>(root.transform, "NodeZoomTarget");
		controller.ConnectorsParent = Add<Transform>(root.transform, "Connectors");
		controller.NodeParent = Add<Transform>(root.transform, "Nodes");
		controller.RewardTarget = Add<Transform>(root.transform, "RewardTarget");
		controller.ZoomOcclusionVolumeScalar = Add<Transform>(root.transform, "ZoomOcclusionVolumeScalar");
		controller.ZoomOcclusionVolume = Add<BoxCollider>(controller.ZoomOcclusionVolumeScalar, "ZoomOcclusionVolume");
		controller.EngageButton = Add<Button>(root.transform, "EngageButton");
		controller.EngageButton.gameObject.AddComponent<Animator>();
		controller.EngageButton.onClick.AddListener(controller.OnEngageButtonClicked);
		controller.BackButton = Add<Button>(root.transform, "BackButton");
		controller.BackButton.onClick.AddListener(controller.OnBackeButtonClicked);
		var prefabs = Add<Transform>(root.transform, "Prefabs");
		prefabs.gameObject.SetActive(false);
		var node = Add<CrucibleNode>(prefabs, "CrucibleNode");
		node.NodeDescriptionText = Add<TypogenicText>(node.transform, "NodeDescriptionText");
		GameDatabase.Instance.prefabs.CrucibleNode = node;
		GameDatabase.Instance.prefabs.CrucibleNodeConnector = Add<CrucibleNodeConnector>(prefabs, "CrucibleNodeConnector");
		root.SetActive(true);
		return controller;
	}

	[Fact]
	public void StandAloneCrucibleNodeWonOnTheBoardIsCompleteInThePlayersSaveWithoutAFault()
	{
		TestHost.FreshData("Runs");
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? BoardTests.BuildCombatScene() : board;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				var client = TestHost.StartStandAloneClient();
				CrucibleState run = null;
				client.StartCrucible(client.LocalPlayerSave.decks[0].Dbid, (state, error) => run = state);
				Assert.NotNull(run);

				// the map shows the run's nodes; a click on the node next to the entrance zooms onto it, then Engage
				var crucible = BuildCrucibleScene();
				BoardTests.Step(10, () => false);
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
			});
			Assert.True(faults.Count == 0, string.Join("\n", faults));
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
	}

	// The Draft scene's roots: Draft on its canvas with its options, its picks (their scroll, content, count text and drop
	// target), its stats toggle, zoom target, histogram and top bar; the camera.
	private static Draft BuildDraftScene()
	{
		var root = new GameObject("Draft", typeof(RectTransform), typeof(Canvas));
		root.SetActive(false);
		Add<Camera>(root.transform, "Main Camera").tag = "MainCamera";
		var draft = root.AddComponent<Draft>();
		draft.DraftOptionContainer = Add<DraftOptionContainer>(root.transform, "Options");
		draft.DraftOptionContainer.Draft = draft;
		var picks = draft.DraftPicksContainer = Add<DraftPicksContainer>(root.transform, "Picks");
		picks.Draft = draft;
		picks.RowCount = 2;
		picks.CountText = Add<TypogenicText>(picks.transform, "Count");
		picks.ScrollRect = Add<ScrollRect>(picks.transform, "Scroll");
		picks.ScrollRect.viewport = Add<RectTransform>(picks.ScrollRect.transform, "Viewport");
		picks.Content = picks.ScrollRect.content = Add<RectTransform>(picks.ScrollRect.viewport, "Content");
		picks.DropTarget = TestHost.Add<Image>(picks.transform, "DropTarget");
		// the picks' slug prefab (GameDatabase's), with its texts and images
		GameDatabase.Instance.prefabs.CardSlug = TestHost.Add<CardSlug>(TestHost.Add<RectTransform>(null, "Prefabs"));
		GameDatabase.Instance.prefabs.CardSlug.gameObject.AddComponent<LerpToggleEditorCard>();
		draft.StatsToggle = Add<DraftPicksContainerResizer>(root.transform, "Stats");
		draft.StatsToggle.RectTransform = draft.StatsToggle.gameObject.AddComponent<RectTransform>();
		draft.ZoomTarget = Add<Transform>(root.transform, "ZoomTarget");
		draft.CardHistogram = DeckTests.BuildHistogram(root.transform);
		DeckTests.BuildTopBar(root.transform);
		root.SetActive(true);
		return draft;
	}

	// The scenes that a run loads: the Draft scene, the deck editor (the first scene's dialog kept), the combat scene.
	private GameController board;

	private void BuildRunScenes(Scene scene, LoadSceneMode mode)
	{
		switch (scene.name)
		{
			case "Draft":
				BuildDraftScene();
				break;
			case "DeckEditor":
				GameDialog dialog = GameDatabase.Instance.prefabs.GameDialog;
				DeckTests.BuildDeckEditorScene();
				GameDatabase.Instance.prefabs.GameDialog = dialog;
				break;
			case "combat":
				board = BoardTests.BuildCombatScene();
				break;
			case "MainMenu2":
				// the rewards panel that a run's end shows on the overlay camera's canvas
				GameDatabase.Instance.prefabs.RewardsController = BoardTests.RewardsPrefab(TestHost.Add<RectTransform>(null, "Prefabs"));
				new GameObject("OverlayCamera").AddComponent<OverlayCamera>().Canvas = TestHost.Add<Canvas>(new GameObject("OverlayCanvas").transform);
				break;
		}
	}

	// A signed-in new guest who has won the gold of a run's fee pays it on the run's panel (the main menu's) and drafts
	// the run's deck; with the scenes of the run built as they load, and no fault logged.
	private void DraftedRun(EPanel panel, Func<ProxyButton> enter, int fee, Action<ClientController> run)
	{
		SceneManager.sceneLoaded += BuildRunScenes;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				server = new ServerHost();
				var client = TestHost.SignInNewGuest(panel.ToString(), server);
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
			SceneManager.sceneLoaded -= BuildRunScenes;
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

	// A bout of the run: the run's panel (the main menu's) is opened and its button starts the bout, a game on the board;
	// a side concedes it; the win/lose screen's main menu button goes back to the main menu. With no side to concede, the
	// bout is left as the escape menu's suspend leaves a game.
	private void PlayBout(Func<ProxyButton> next, EPanel panel, Action concede)
	{
		board = null;
		MainMenu2.Instance.MenuClick(panel, false, null);
		TestHost.Run(() => next().Instance.Interactable);
		TestHost.Click(next());
		TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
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
}

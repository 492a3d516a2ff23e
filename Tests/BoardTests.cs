using System;
using System.IO;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// A game against the AI on the board (job 3, area board): the client starts a stand-alone game, the host builds the
// combat scene's roots, GameController sets the game up and the AI component plays its player's turns.
public class BoardTests
{
	public BoardTests()
	{
		EngineLoop.Reset();
	}

	private static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	// A seat's Player object with its zones: portrait (and the player modifier slots), battlemat (library and graveyard),
	// hand, mana bar, path, power and end turn button.
	private static Player BuildPlayer(Transform board, string name)
	{
		var player = Node(name, board).AddComponent<Player>();
		player.portraitZone = Node("PortraitZone", player.transform);
		Node("Portrait", player.portraitZone.transform).AddComponent<Portrait>();
		Node("CombatPreviewTarget", player.portraitZone.transform);
		for (int slot = 0; slot < 4; slot++)
		{
			Node("ModifierSlot" + slot, player.portraitZone.transform).AddComponent<PlayerModifierSlot>().SlotIndex = slot;
		}
		player.battlematZone = Node("BattlematZone", player.transform);
		var library = Node("Library", player.battlematZone.transform).AddComponent<Library>();
		library.Stack = Node("Stack", library.transform).transform;
		library.Model = Node("Model", library.Stack);
		library.countText = Node("Count", library.transform).AddComponent<TypogenicText>();
		var graveyard = Node("Graveyard", player.battlematZone.transform).AddComponent<Graveyard>();
		graveyard.Stack = Node("Stack", graveyard.transform).transform;
		graveyard.gameObject.AddComponent<BoxCollider>();
		player.handZone = Node("HandZone", player.transform);
		var hand = new GameObject("Hand", typeof(RectTransform));
		hand.transform.SetParent(player.handZone.transform, false);
		hand.AddComponent<TouchableGraphic>();
		hand.AddComponent<Hand>();
		player.manaBarZone = Node("ManaBarZone", player.transform);
		Node("ManaBubble", player.manaBarZone.transform).AddComponent<ManaBubble>();
		Node("ManaBar", player.manaBarZone.transform).AddComponent<ManaBar>().gemSockets = new RectTransform[0];
		player.pathZone = Node("PathZone", player.transform);
		Node("Path", player.pathZone.transform).AddComponent<PathObject>();
		player.powerZone = Node("PowerZone", player.transform);
		Node("Power", player.powerZone.transform).AddComponent<PowerObject>();
		return player;
	}

	// The combat scene's roots: the camera, and GameController with a Player object per seat and the two Teams.
	internal static GameController BuildCombatScene()
	{
		Node("Main Camera", null).AddComponent<Camera>().tag = "MainCamera";
		GameObject board = new GameObject("GameController");
		board.SetActive(false);
		BuildPlayer(board.transform, "Player0");
		BuildPlayer(board.transform, "Player1").gameObject.AddComponent<AI>();
		for (int t = 0; t < 2; t++)
		{
			var team = Node("Team" + t, board.transform).AddComponent<Team>();
			team.lanesZone1v1 = Node("Lanes", team.transform);
			team.lanesZone1v1.AddComponent<Lanes>().Front = t == 0;
			for (int lane = 0; lane < 7; lane++)
			{
				Node("Lane" + lane, team.lanesZone1v1.transform).AddComponent<Lane>();
			}
		}
		var controller = board.AddComponent<GameController>();
		controller.IntroController = Node("Intro", board.transform).AddComponent<Intro>();
		board.SetActive(true);
		return controller;
	}

	internal static void Step(int frames, Func<bool> done)
	{
		for (int frame = 0; frame < frames && !done(); ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}
	}

	[Fact]
	public void StandAloneStoryGameBeginsOnTheBoardAndTheAIPlayerPerformsItsFirstTurn()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgTests", "Board");
		if (Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? BuildCombatScene() : board;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			var mission = new GUID(913967330543814102);
			Assert.True(MissionController.TryAddMission(client.PlayerData.Missions, mission));
			Assert.True(client.BeginStoryMission(mission, 0));
			Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}

		Assert.NotNull(board);
		Assert.Equal(BrisaTec.Ccg.MatchType.Story, board.SynchedSGame.GameSetup.MatchType);
		Assert.Equal(GamePhaseT.Play, board.SynchedSGame.GamePhase);
		Player local = GameController.GetPlayer(0), ai = GameController.GetPlayer(1);
		Assert.True(local.IsLocal && !local.IsAi && ai.IsAi);
		Assert.Equal(1, GameController.GetTeam(1).TeamIndex);
		// the starting player is rolled: the local player who starts ends its turn as its end turn button does
		if (board.SynchedSGame.CurrentPlayerIdx == 0)
		{
			Assert.Null(GamePerformer.Instance.Perform(local, GameAction.BuildEndTurn(local, EndTurnStage.Ready)));
			Step(600, () => board.SynchedSGame.CurrentPlayerIdx == 1);
		}
		Assert.Equal(1, board.SynchedSGame.CurrentPlayerIdx);
		int aiTurn = board.SynchedSGame.turn, actionsBefore = board.History.Count;
		Step(600, () => board.SynchedSGame.turn > aiTurn);

		Assert.Equal(0, board.SynchedSGame.CurrentPlayerIdx);
		var aiActions = board.History.history.Skip(actionsBefore).Select(node => node.Action.type).ToList();
		Assert.Contains(GameAction.Type.Burn, aiActions);
		Assert.Equal(GameAction.Type.EndTurn, aiActions.Last());
	}
}

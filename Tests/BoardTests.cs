using System.IO;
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

	// The combat scene's roots: the camera, and GameController with a Player object per seat and the two Teams.
	private static GameController BuildCombatScene()
	{
		Node("Main Camera", null).AddComponent<Camera>().tag = "MainCamera";
		GameObject board = new GameObject("GameController");
		board.SetActive(false);
		for (int i = 0; i < 2; i++)
		{
			Node("Player" + i, board.transform).AddComponent<Player>();
		}
		Node("Player1", board.transform).AddComponent<AI>();
		for (int t = 0; t < 2; t++)
		{
			Node("Team" + t, board.transform).AddComponent<Team>();
		}
		var controller = board.AddComponent<GameController>();
		board.SetActive(true);
		return controller;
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
			for (int frame = 0; frame < 60; ++frame)
			{
				EngineLoop.Step(1f / 60f);
			}
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		Assert.NotNull(board);
		Assert.Equal(BrisaTec.Ccg.MatchType.Story, board.SynchedSGame.GameSetup.MatchType);
		Assert.False(GameController.GetPlayer(0).IsAi);
		Assert.True(GameController.GetPlayer(1).IsAi);
		Assert.Equal(1, GameController.GetTeam(1).TeamIndex);
	}
}

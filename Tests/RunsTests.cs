using System.Linq;
using BrisaTec.Ccg;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

// Crucible and Gauntlet runs (job 7). The Gauntlet asks the game server for its start and each bout
// (ClientController.StartGauntlet and BeginGauntletBout send GauntletAction_ClFe); the Crucible runs stand-alone
// (ClientController.StartCrucible, StartCrucibleMatch and EndCombat play it on SCrucible).
public class RunsTests
{
	public RunsTests()
	{
		EngineLoop.Reset();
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
}

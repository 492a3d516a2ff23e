using System.Collections.Generic;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// The Twitch overlay (job 18, area twitch): a first-scene object that, once a signed-in account has a linked Twitch
// account (a token from the game server), posts the board's cards to the Twitch extension each second.
public class TwitchTests
{
	public TwitchTests()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void OverlayWaitsForASignedInAccountThroughAStandAloneGameOnTheBoardWithoutAFault()
	{
		TestHost.FreshData("Twitch");
		var faults = new List<string>();
		var sent = new List<string>();
		Application.LogCallback onLog = (text, stack, type) =>
		{
			(type != LogType.Log && type != LogType.Warning ? faults : sent).Add(text);
		};
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? BoardTests.BuildCombatScene() : board;
		Application.logMessageReceived += onLog;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			// the first scene holds the client and the overlay, as the Example's does
			var client = new GameObject("ClientController").AddComponent<ClientController>();
			new GameObject("TwitchOverlayController").AddComponent<TwitchOverlayController>();
			ClientController.ApplicationInitialize();
			client.SetStandAlone(true);
			var mission = new GUID(913967330543814102);
			Assert.True(MissionController.TryAddMission(client.PlayerData.Missions, mission));
			Assert.True(client.BeginStoryMission(mission, 0));
			BoardTests.Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
			// a few of the overlay's one-second updates in the game: the stand-alone player is not signed in, so it asks
			// no server for a Twitch token and posts nothing
			BoardTests.Step(300, () => false);

			Assert.NotNull(board);
			Assert.True(TwitchOverlayController.IsInstantiated && TwitchOverlayController.Instance.IsStreamingEnabled);
			Assert.DoesNotContain(sent, text => text.Contains(nameof(EMessage.GetTwitchToken)) || text.Contains("extensions/message"));
			Assert.Empty(faults);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
			Application.logMessageReceived -= onLog;
		}
	}
}

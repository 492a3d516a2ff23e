using System.IO;
using BrisaTec.Ccg;
using UnityEngine;
using Xunit;

public class ClientTests
{
	public ClientTests()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void ClientStartsStandAloneWithTheLocalPlayerAndReachesTheMainMenusPlayPanel()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgTests", "Start");
		if (Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);
		new GameObject("MainMenu2").AddComponent<MainMenu2>();
		for (int frame = 0; frame < 10; ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}

		Assert.True(client.IsStandAlone);
		Assert.Equal(ConnectionState.StandAlone, client.ConnectionState);
		Assert.True(client.HasPlayerData);
		Assert.True(MainMenu2.IsInstantiated);
		Assert.True(client.PanelStack.Contains(EPanel.PlayMenu));
		Assert.False(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
	}
}

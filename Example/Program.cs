// The host's part of the start (what Unity does): the data folder, the first scene's objects, stand-alone play, the frames.
using System.IO;
using BrisaTec;
using BrisaTec.Ccg;
using UnityEngine;

public static class Program
{
	public static int Main()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgExample");

		// The first scene: the client, then the main menu's root.
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);
		new GameObject("MainMenu2").AddComponent<MainMenu2>();

		for (int frame = 0; frame < 120 && !Application.quitRequested; ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}
		XDebug.Log("Example: stand-alone {0}, scene {1}, top panel {2}", client.IsStandAlone, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name, client.PanelStack);
		return 0;
	}
}

using System.Collections.Generic;
using System.IO;
using BrisaTec.Ccg;
using UnityEngine;

// The set-up the tests share: a data folder, the fault listener on the host's log and the stand-alone client.
internal static class TestHost
{
	// A fresh data folder of the test's own (kept over a restart when keep is set; the player prefs of a folder stay loaded).
	internal static void FreshData(string folder, bool keep = false)
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgTests", folder);
		if (!keep && Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
	}

	// Runs the test's steps and says each exception and failed Verify they brought to the host's log.
	internal static List<string> Faults(System.Action steps)
	{
		var faults = new List<string>();
		Application.LogCallback onLog = (text, stack, type) => { if (type != LogType.Log && type != LogType.Warning) faults.Add(text); };
		Application.logMessageReceived += onLog;
		try
		{
			steps();
		}
		finally
		{
			Application.logMessageReceived -= onLog;
		}
		return faults;
	}

	// The first scene's client, started stand-alone on the data folder.
	internal static ClientController StartStandAloneClient()
	{
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);
		return client;
	}
}

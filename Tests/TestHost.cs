using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using BrisaTec.Ccg;
using BrisaTec.Ccg.ServerStandIn;
using BrisaTec.Util;
using UnityEngine;

// The set-up the tests share: a data folder, the fault listener on the host's log, scene objects, the stand-alone client
// and the online one signed in to the game server's stand-in.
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

	// A scene object under the parent, with each UI field of the component (buttons, toggles, texts, ...) on a child of its
	// own; panel fields are prefabs, set apart. Made inactive when its parent is none.
	internal static T Add<T>(Transform parent, string name = null) where T : Component
	{
		var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		T component = go.GetComponent<T>() ?? go.AddComponent<T>();
		foreach (var field in typeof(T).GetFields().Where(f => typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract && !typeof(XPanel).IsAssignableFrom(f.FieldType)))
		{
			var child = new GameObject(field.Name, typeof(RectTransform));
			child.transform.SetParent(go.transform, false);
			field.SetValue(component, child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType));
		}
		go.SetActive(parent != null);
		return component;
	}

	// The first scene's client, started stand-alone on the data folder.
	internal static ClientController StartStandAloneClient()
	{
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);
		return client;
	}

	// The first scene as the program starts it, online: its client signs in to the game server stand-in (started
	// in-process on a free port, which the client's server address names), on the data folder; the main menu loaded.
	internal static ClientController StartOnlineClient(string folder, GameServer server, bool keep = false)
	{
		FreshData(folder, keep);
		ClientController client = Program.StartFirstScene(false);
		client.SetServerAddress("localhost:" + server.Port);
		Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
		EngineLoop.Step(1f / 60f);
		return client;
	}

	// A new guest on the main menu's sign-in panel continues as a guest and agrees to the terms.
	internal static void SignInAsNewGuest(ClientController client)
	{
		MainMenu2.Instance.GetComponentInChildren<LoginOrContinueAsGuest>(true).ContinueAsGuestButton.Instance.onClick.Invoke();
		EngineLoop.Step(1f / 60f);
		MainMenu2.Instance.GetComponentInChildren<TermsOfServicePrivacyPolicyDialog>(true).AgreeButton.Instance.onClick.Invoke();
		EngineLoop.Step(1f / 60f);
		Run(() => client.HasPlayerData && client.PanelStack.Contains(EPanel.PlayMenu));
	}

	// The first scene online, on the data folder, and a new guest signed in to the stand-in.
	internal static ClientController SignInNewGuest(string folder, GameServer server)
	{
		ClientController client = StartOnlineClient(folder, server);
		SignInAsNewGuest(client);
		return client;
	}

	// The first scene online again, on the kept data folder, whose saved guest continues and signs in again.
	internal static ClientController SignInAgain(string folder, GameServer server)
	{
		ClientController client = StartOnlineClient(folder, server, keep: true);
		MainMenu2.Instance.GetComponentInChildren<LoginOrContinueAsGuest>(true).ContinueAsGuestButton.Instance.onClick.Invoke();
		EngineLoop.Step(1f / 60f);
		Run(() => client.HasPlayerData && client.PanelStack.Contains(EPanel.PlayMenu));
		return client;
	}

	// Sends the request with a token, as its caller does, and returns the server's answer.
	internal static NetMessage Ask(ClientController client, System.Func<ulong, NetMessage> request)
	{
		NetMessage answer = null;
		client.Send(request(client.RegisterMessageHandler(client, (message, context) => answer = message)));
		Run(() => answer != null);
		return answer;
	}

	// Steps the frames in real time (the server answers in its own time) until done, for at most ten seconds.
	internal static void Run(System.Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		while (!done() && clock.Elapsed.TotalSeconds < 10)
		{
			EngineLoop.Step(1f / 60f);
			Thread.Sleep(2);
		}
	}
}

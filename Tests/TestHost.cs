using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;

// The set-up the tests share: a data folder, the fault listener on the host's log, the stand-alone client and the online
// one signed in to the game server's stand-in.
internal static class TestHost
{
	// A fresh data folder of the test's own (kept over a restart when keep is set; the player prefs of a folder stay loaded).
	internal static void FreshData(string folder, bool keep = false)
	{
		// The game's saves go under the temp folder, one folder per test.
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgTests", folder);
		// keep leaves the folder in place, so a restarted client loads the previous save.
		if (!keep && Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
	}

	// Runs the test's steps and says each exception and failed Verify they brought to the host's log.
	internal static List<string> Faults(System.Action steps)
	{
		var faults = new List<string>();
		// Only errors, asserts and exceptions count; plain logs and warnings are left out.
		Application.LogCallback onLog = (text, stack, type) => { if (type != LogType.Log && type != LogType.Warning) faults.Add(text); };
		Application.logMessageReceived += onLog;
		try
		{
			steps();
		}
		finally
		{
			// Removed in finally, so a test that throws does not keep collecting a later test's
			// log.
			Application.logMessageReceived -= onLog;
		}
		return faults;
	}

	// The first scene as the program starts it, stand-alone, on the data folder: its client on the main menu's play panel.
	// The start builds each scene that the client loads then (the combat scene, the deck editor, ...).
	internal static ClientController StartStandAloneClient()
	{
		ClientController client = Program.StartFirstScene(true);
		Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.PlayMenu));
		return client;
	}

	// The first scene as the program starts it, online: its client signs in to the game server stand-in (on a free port,
	// which the client's server address names), on the data folder; the main menu loaded. The site config, which the
	// program has not fetched yet as it starts, is the one of the stand-in's website (the client's settings name it).
	internal static ClientController StartOnlineClient(string folder, ServerHost server, bool keep = false)
	{
		FreshData(folder, keep);
		// Cleared so that the program fetches the site config again, from the URL set next, rather
		// than keeping a previous test's.
		SiteConfig.ServerInstance = null;
		MTSingleton<ClientSettings>.Instance.SiteConfigUrl = server.WebsiteUrl + "/SiteConfig";
		ClientController client = Program.StartFirstScene(false);
		// The address is set before any sign-in is clicked, so the first connection goes to this
		// server's port.
		client.SetServerAddress("localhost:" + server.Port);
		Run(() => MainMenu2.IsInstantiated && client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
		EngineLoop.Step(1f / 60f);
		return client;
	}

	internal static void Click(ProxyButton button)
	{
		button.Instance.onClick.Invoke();
		// One frame runs after each click, so that what the click started takes effect.
		EngineLoop.Step(1f / 60f);
	}

	// A new guest on the main menu's sign-in panel continues as a guest and agrees to the terms.
	internal static void SignInAsNewGuest(ClientController client)
	{
		Click(MainMenu2.Instance.GetComponentInChildren<LoginOrContinueAsGuest>(true).ContinueAsGuestButton);
		Click(MainMenu2.Instance.GetComponentInChildren<TermsOfServicePrivacyPolicyDialog>(true).AgreeButton);
		Run(() => client.HasPlayerData && client.PanelStack.Contains(EPanel.PlayMenu));
	}

	// Another player of the stand-in (one client runs in a process): the account of a new guest whom the program signs in
	// on the data folder, signed in again by the test's own connection once the program has stopped.
	internal static OtherPlayer SignInOtherPlayer(string folder, ServerHost server)
	{
		ClientController client = StartOnlineClient(folder, server);
		SignInAsNewGuest(client);
		DBID accountId = client.AccountId;
		string name = client.PlayerName;
		// Read before the reset, while this folder's player prefs are still loaded.
		string password = PlayerPrefs.GetString("GuestAccountPassword");
		// Stopping the program here leaves the account free to be signed in by OtherPlayer's own
		// connection.
		EngineLoop.Reset();
		return new OtherPlayer(server, accountId, name, password);
	}

	// The first scene online, on the data folder, and a new guest signed in to the stand-in.
	internal static ClientController SignInNewGuest(string folder, ServerHost server)
	{
		ClientController client = StartOnlineClient(folder, server);
		SignInAsNewGuest(client);
		return client;
	}

	// The first scene online again, on the kept data folder, whose saved guest continues and signs in again.
	internal static ClientController SignInAgain(string folder, ServerHost server)
	{
		ClientController client = StartOnlineClient(folder, server, keep: true);
		Click(MainMenu2.Instance.GetComponentInChildren<LoginOrContinueAsGuest>(true).ContinueAsGuestButton);
		Run(() => client.HasPlayerData && client.PanelStack.Contains(EPanel.PlayMenu));
		return client;
	}

	// Sends the request with a token, as its caller does, and returns the server's answer.
	internal static NetMessage Ask(ClientController client, System.Func<ulong, NetMessage> request)
	{
		NetMessage answer = null;
		// The token that registers the handler goes into the request, so that the server's answer
		// reaches this handler.
		client.Send(request(client.RegisterMessageHandler(client, (message, context) => answer = message)));
		Run(() => answer != null);
		return answer;
	}

	// Steps the frames in real time (the server answers in its own time) until done, for at most twenty seconds.
	internal static void Run(System.Func<bool> done)
	{
		var clock = Stopwatch.StartNew();
		// After twenty seconds it returns without failing; the callers' asserts decide.
		while (!done() && clock.Elapsed.TotalSeconds < 20)
		{
			EngineLoop.Step(1f / 60f);
			// The sleep gives the server's threads time between frames.
			Thread.Sleep(2);
		}
	}

	// The test payment form's parts (texts, buttons, fields) that are active: none while no test payment is under way.
	internal static UnityEngine.EventSystems.UIBehaviour[] PaymentFormShown()
	{
		// The handler is found even when inactive, but the parts are gathered without inactive
		// ones, so a hidden form gives an empty array.
		return ClientController.Instance.GetComponentInChildren<TestPaymentHandler>(true).GetComponentsInChildren<UnityEngine.EventSystems.UIBehaviour>();
	}
}

// The game server's stand-in, started in this process on a free port, in a load context of its own: it runs its own copy
// of the game's code and of the engine's stand-in, so that its statics (the databases, the scene's singletons) are its
// own, as on a machine of its own. The tests reach it over the network, and a test's own call (Call) by name.
internal sealed class ServerHost : IDisposable
{
	/// <summary>
	/// Static, so all hosts share one context and its assemblies load once.
	/// </summary>
	private static readonly AssemblyLoadContext context = new ServerContext();
	private readonly object server;

	internal ServerHost()
	{
		Type type = context.LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, "GameServer.dll")).GetType("BrisaTec.Ccg.ServerStandIn.GameServer");
		// Port 0 lets the system pick free ports; Port and WebsiteUrl read the chosen ones back.
		server = type.GetMethod("Start").Invoke(null, new object[] { "localhost:0", "http://localhost:0" });
	}

	internal int Port => (int)Call("get_Port");

	internal string WebsiteUrl => (string)Call("get_WebsiteUrl");

	// A test's own call on the stand-in: each argument is written in the game's JSON here and read as the server's own type.
	internal object Call(string method, params object[] args)
	{
		// Found by name alone, so the method must not be overloaded.
		MethodInfo call = server.GetType().GetMethod(method);
		ParameterInfo[] parameters = call.GetParameters();
		for (int i = 0; i < args.Length; i++)
		{
			Type type = parameters[i].ParameterType;
			// A type of the test's assemblies is not the server context's type of the same name,
			// so such an argument is rewritten through JSON. Null and already matching arguments
			// pass as they are.
			if (args[i] != null && !type.IsInstanceOfType(args[i]))
			{
				// The server's Parse(text, out value, options): the out value lands in parsed[1],
				// and the options are converted to the server's own enum.
				MethodInfo parse = type.Assembly.GetType("BrisaTec.Util.Json").GetMethods().First(m => m.Name == "Parse" && m.GetParameters().Length == 3).MakeGenericMethod(type);
				var parsed = new object[] { Json.Write(args[i], Json.OptionFlags.DoNotMask), null, Enum.ToObject(parse.GetParameters()[2].ParameterType, (int)Json.OptionFlags.DoNotMask) };
				parse.Invoke(null, parsed);
				args[i] = parsed[1];
			}
		}
		return call.Invoke(server, args);
	}

	public void Dispose() => Call("Stop");

	// The game's code and the engine's stand-in load anew in the context; the rest is shared.
	private class ServerContext : AssemblyLoadContext
	{
		protected override Assembly Load(AssemblyName name)
		{
			// Null falls back to the default context, so every other assembly is the one the tests
			// use.
			return name.Name == "Assembly-CSharp" || name.Name == "Stubs" ? LoadFromAssemblyPath(Path.Combine(AppContext.BaseDirectory, name.Name + ".dll")) : null;
		}
	}
}

// The other player's client as the stand-in sees it: a connection of the test's own (the game's ClientServerConnection,
// its reliable messages numbered by NetMessageReliableBuffer) that signs in to the account, sends what the client would
// and keeps what the server sends.
internal class OtherPlayer
{
	private readonly ClientServerConnection connection = new ClientServerConnection(Json.OptionFlags.DoNotMask | Json.OptionFlags.Transmit);
	private readonly NetMessageReliableBuffer reliable = new NetMessageReliableBuffer();
	private readonly List<NetMessage> received = new List<NetMessage>();
	internal readonly DBID AccountId;
	internal readonly string Name;

	internal OtherPlayer(ServerHost server, DBID accountId, string name, string password)
	{
		AccountId = accountId;
		Name = name;
		connection.Connect("mythgardsecure://localhost:" + server.Port + "/ws/", ClientController.ValidateServerCertificate);
		TestHost.Run(() => connection.IsConnected);
		// The sign-in counts as done once the server's social message arrives.
		Send(new LoginAsGuestMessage_ClFe(0, accountId, password));
		TestHost.Run(() => Last<ClientSocial_FeCl>() != null);
	}

	internal void Send(NetMessage message)
	{
		reliable.Send(connection, message);
	}

	// Sends the social action on the player as the other's ClientSocialManager would.
	internal void Perform(SocialAction action, ClientController player)
	{
		Send(new SocialAction_ClFe(0, action, player.PlayerName, player.AccountId, player.Portrait, System.DateTime.UtcNow, DBID.Invalid));
	}

	// The last message of the class that the server has sent.
	internal T Last<T>() where T : NetMessage
	{
		// Everything received so far is drained on each call.
		for (var desc = connection.ReceiveMessage(); desc.Message != null; desc = connection.ReceiveMessage())
		{
			// Only messages that the reliable buffer accepts by their sequence are kept.
			if (reliable.ProcessReceivedMessageSeq(connection, desc.Seq))
			{
				received.Add(desc.Message);
			}
		}
		// Null when no message of the class has come.
		return received.OfType<T>().LastOrDefault();
	}
}

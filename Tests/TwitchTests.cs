using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// The Twitch overlay: a first-scene object that, once a signed-in account has a linked Twitch
// account (a token from the game server), posts the board's cards to the Twitch extension each second. Signed in to the
// game server's stand-in, the game on the board is an online practice game, and the extension's pub-sub is the test's.
public class TwitchTests : IDisposable
{
	private ServerHost server;
	private PubSub pubSub;

	public TwitchTests()
	{
		EngineLoop.Reset();
	}

	public void Dispose()
	{
		server?.Dispose();
		pubSub?.Dispose();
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
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		Application.logMessageReceived += onLog;
		try
		{
			// the first scene holds the client and the overlay
			var client = TestHost.StartStandAloneClient();
			// Hooked only after the start, so only the combat scene that the mission loads sets
			// the board.
			SceneManager.sceneLoaded += onLoaded;
			var mission = new GUID(913967330543814102);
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

	[Fact]
	public void SignedInWithALinkedAccountAPracticeGameOnTheBoardIsPostedAndThePostsFollowTheGame()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			ClientController client = SignIn("TwitchLinked", true);
			GameController board = BeginPractice(client);
			// The test asks for the token itself, to compare it with the path and header that the
			// overlay posted with.
			var twitch = (TwitchTokenGetResponse_FeCl)TestHost.Ask(client, token => new TwitchTokenGet_ClFe(token));
			TestHost.Run(() => LastCombatPost() != null);

			// posted to the linked Twitch account's channel with its token: each player's path and power, with the power's
			// tooltip and its value, and the local player's hand, the opponent's hidden
			var posted = pubSub.Posts.Last();
			Assert.Equal("/extensions/message/" + twitch.Id, posted.Path);
			Assert.Equal("Bearer " + twitch.AccessToken, posted.Authorization);
			var entities = (JArray)LastCombatPost()["entities"];
			List<string> iids = entities.Select(entity => (string)entity["iid"]).ToList();
			foreach (Player player in board.Players)
			{
				Assert.Contains(player.Path.Iid.value.ToString(), iids);
				JToken tooltip = entities.Single(entity => (string)entity["iid"] == player.Power.Iid.value.ToString())["tooltips"].Single();
				Assert.Equal(new[] { "PowerZap", "PowerZapTooltip", "1" }, new[] { tooltip["title"], tooltip["description"], tooltip["values"][0] }.Select(value => (string)value));
			}
			SGame game = board.SynchedSGame;
			Assert.All(game.GetPlayer(0).hand, card => Assert.Contains(card.Iid.value.ToString(), iids));
			Assert.All(game.GetPlayer(1).hand, card => Assert.DoesNotContain(card.Iid.value.ToString(), iids));

			// a card burnt leaves the hand in the posts that follow
			SCard burnt = game.GetPlayer(0).hand.First();
			Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), GameAction.BuildBurn(burnt)));
			// Waited for, since posts keep coming once a second.
			TestHost.Run(() => !LastCombatPost()["entities"].Any(entity => (string)entity["iid"] == burnt.Iid.value.ToString()));
			Assert.DoesNotContain(LastCombatPost()["entities"], entity => (string)entity["iid"] == burnt.Iid.value.ToString());
		}));
	}

	[Fact]
	public void SignedInWithAnAccountNotLinkedToTwitchNothingIsPosted()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			BeginPractice(SignIn("TwitchNotLinked", false));
			// About three of the overlay's one-second updates.
			Wait(3);
		}));
		// Checked after the steps, once no more frames run.
		Assert.Empty(pubSub.Posts);
	}

	[Fact]
	public void StreamingTurnedOffStopsThePostsAndTurnedOnAgainAsTheBoardLoadsPostsItsGame()
	{
		Assert.Empty(TestHost.Faults(() =>
		{
			ClientController client = SignIn("TwitchStreaming", true);
			TestHost.Run(() => pubSub.Posts.Any());
			TwitchOverlayController.Instance.IsStreamingEnabled = false;
			Wait(1);
			// Counted after a second, so that a post already under way when streaming stopped has
			// landed.
			int posts = pubSub.Posts.Count;
			Wait(2);
			Assert.Equal(posts, pubSub.Posts.Count);

			// turned on as the combat scene loads, before its game is set up: the overlay waits for the game
			BeginPractice(client, () => TwitchOverlayController.Instance.IsStreamingEnabled = true);
			TestHost.Run(() => LastCombatPost() != null);
			Assert.NotNull(LastCombatPost());
		}));
	}

	/// <summary>
	/// Posts from other scenes, such as the main menu, are skipped.
	/// </summary>
	private JObject LastCombatPost() => pubSub.Posts.Select(post => post.State).LastOrDefault(state => (string)state["scene"] == "Combat");

	// Steps the frames for that many seconds of real time (the overlay's posts go over the network).
	private static void Wait(double seconds)
	{
		var clock = Stopwatch.StartNew();
		TestHost.Run(() => clock.Elapsed.TotalSeconds >= seconds);
	}

	// The first scene online with its overlay, and a new guest signed in to the stand-in, whose game settings name the
	// test's pub-sub; linked to Twitch by the test's own call (as the browser's OAuth step would) when link is set.
	private ClientController SignIn(string folder, bool link)
	{
		server = new ServerHost();
		pubSub = new PubSub();
		// Set before the guest signs in, so the game settings the client gets name this pub-sub.
		server.Call("SetTwitchOverlayPubSubUrlBase", pubSub.Url);
		ClientController client = TestHost.SignInNewGuest(folder, server);
		if (link)
		{
			server.Call("LinkTwitch", client.AccountId);
			// The link is taken as done once the player data lists a linked provider.
			TestHost.Run(() => client.PlayerData.LinkedOAuthProviders != null);
		}
		return client;
	}

	// A practice game against the player's own deck, begun as the deck manager's Practice button begins it; the start
	// builds the combat scene as it loads (with what the overlay reads of its spots: the path's collider, and the rects
	// that the power, library, graveyard, artifacts and lanes are hit in), then the test's own step when it names one;
	// until its play begins.
	private static GameController BeginPractice(ClientController client, Action loaded = null)
	{
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) =>
		{
			if (scene.name == "combat")
			{
				board = GameController.Instance;
				loaded?.Invoke();
			}
		};
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			client.BeginSinglePlayerPractice(client.PlayerData.DeckList.Equipped);
			TestHost.Run(() => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}
		return board;
	}

	// The Twitch extension's pub-sub, an outside service: a listener of the test's on this machine (a free port) that
	// keeps each message posted to it, with its path, its token and the game state it carries.
	private sealed class PubSub : IDisposable
	{
		private readonly HttpListener listener = new HttpListener();
		internal readonly ConcurrentQueue<(string Path, string Authorization, JObject State)> Posts = new ConcurrentQueue<(string, string, JObject)>();
		internal readonly string Url;

		internal PubSub()
		{
			// Binding port 0 finds a free port, which is released for the HttpListener to take.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			Url = "http://localhost:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
			probe.Stop();
			listener.Prefixes.Add(Url);
			listener.Start();
			Task.Run(serve);
		}

		private async Task serve()
		{
			while (true)
			{
				HttpListenerContext context;
				try
				{
					// Closing the listener in Dispose makes this throw, which ends the loop.
					context = await listener.GetContextAsync();
				}
				catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException)
				{
					return;
				}
				string body = new StreamReader(context.Request.InputStream).ReadToEnd();
				// The body's "message" field is itself JSON text, so it is parsed a second time.
				Posts.Enqueue((context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], JObject.Parse(JObject.Parse(body)["message"].ToString())));
				// 204 answers with no body.
				context.Response.StatusCode = 204;
				context.Response.Close();
			}
		}

		public void Dispose() => listener.Close();
	}
}

// The host's part of the start (what Unity does): the data folder, the scenes' objects, stand-alone play, the frames.
using System.IO;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static class Program
{
	public static int Main()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgExample");

		// The first scene holds the client, the graphics settings (applied from the player prefs as it starts), the
		// main thread's dispatcher (worker threads hand it their work for the main thread) and the Twitch overlay (it
		// posts only for a signed-in account linked to Twitch); the player has chosen to play without the server.
		new GameObject("QualitySettingsManager").AddComponent<QualitySettingsManager>();
		new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		new GameObject("TwitchOverlayController").AddComponent<TwitchOverlayController>();
		ClientController.ApplicationInitialize();
		client.SetStandAlone(true);

		// The main menu scene's roots, made when the scene manager loads it (Unity reads them from the scene file).
		PlayBuffetPanel play = null;
		SceneManager.sceneLoaded += (scene, mode) =>
		{
			if (scene.name == "MainMenu2")
			{
				play = BuildMainMenu();
			}
		};
		client.LoadMainMenu();

		for (int frame = 0; frame < 120 && !Application.quitRequested; ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}
		XDebug.Log("Example: scene {0}, stand-alone {1}, player [{2}], play panel shown {3}: {4} items, \"{5}\"", SceneManager.GetActiveScene().name,
			client.IsStandAlone, client.PlayerName, client.PanelStack.Contains(EPanel.PlayMenu) && play.PanelShown, play.ItemContainer.childCount, play.InfoTitle.text);
		return 0;
	}

	// MainMenu2 and its play panel, fields set before they wake (as a scene's objects are).
	private static PlayBuffetPanel BuildMainMenu()
	{
		GameObject menu = Node("MainMenu2", null);
		var play = Node("PlayBuffetPanel", menu.transform).AddComponent<PlayBuffetPanel>();
		play.gameObject.SetActive(false);
		play.ItemContainer = Node("Items", play.transform).GetComponent<RectTransform>();
		play.ScrollRect = play.gameObject.AddComponent<ScrollRect>();
		play.InfoTitle = Node("InfoTitle", play.transform).AddComponent<TextMeshProUGUI>();
		play.InfoText = Node("InfoText", play.transform).AddComponent<TextMeshProUGUI>();
		play.ItemPrefab = MenuItemPrefab();
		menu.AddComponent<MainMenu2>();
		menu.SetActive(true);
		return play;
	}

	// An object with a RectTransform, active under its parent; a root is made inactive (it wakes when activated).
	private static GameObject Node(string name, Transform parent)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		go.SetActive(parent != null);
		return go;
	}

	// The play menu's item (a prefab: kept under an inactive holder, so it does not wake): the proxy, its button
	// (animated, labelled) and the art and border graphics under "Anchor".
	private static GameObject MenuItemPrefab()
	{
		GameObject item = Node("MainMenuItem", Node("Prefabs", null).transform);
		item.AddComponent<MainMenuProxyButton>();
		GameObject button = Node("Button", item.transform);
		button.AddComponent<Animator>();
		button.AddComponent<XButton>();
		Node("Label", button.transform).AddComponent<Text>();
		GameObject anchor = Node("Anchor", button.transform);
		foreach (string graphic in new[] { "ArtDisabled", "Art", "ArtHighlight" })
		{
			Node(graphic, anchor.transform).AddComponent<RawImage>();
		}
		foreach (string graphic in new[] { "BorderGlow", "BorderGlowHover", "Border" })
		{
			Node(graphic, anchor.transform).AddComponent<Image>();
		}
		return item;
	}
}

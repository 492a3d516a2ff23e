using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class ClientTests
{
	public ClientTests()
	{
		EngineLoop.Reset();
	}

	private static GameObject Node(string name, Transform parent, bool active = true)
	{
		var go = new GameObject(name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		go.SetActive(active);
		return go;
	}

	// The main menu scene's objects: MainMenu2 and its play panel, whose items copy a proxy button with its art under "Anchor".
	private static PlayBuffetPanel BuildMainMenuScene()
	{
		GameObject menu = Node("MainMenu2", null, false);
		var play = Node("PlayBuffetPanel", menu.transform, false).AddComponent<PlayBuffetPanel>();
		play.ItemContainer = Node("Items", play.transform).GetComponent<RectTransform>();
		play.ScrollRect = play.gameObject.AddComponent<ScrollRect>();
		play.InfoTitle = Node("InfoTitle", play.transform).AddComponent<TextMeshProUGUI>();
		play.InfoText = Node("InfoText", play.transform).AddComponent<TextMeshProUGUI>();
		play.ItemPrefab = Node("Item", Node("Prefabs", null, false).transform);
		play.ItemPrefab.AddComponent<MainMenuProxyButton>();
		GameObject button = Node("Button", play.ItemPrefab.transform);
		button.AddComponent<Animator>();
		button.AddComponent<XButton>();
		GameObject anchor = Node("Anchor", button.transform);
		foreach (string graphic in new[] { "ArtDisabled", "Art", "ArtHighlight", "BorderGlow", "BorderGlowHover", "Border" })
		{
			Node(graphic, anchor.transform).AddComponent<RawImage>();
		}
		menu.AddComponent<MainMenu2>();
		menu.SetActive(true);
		return play;
	}

	[Fact]
	public void ClientStartsStandAloneWithTheLocalPlayerAndLoadsTheMainMenuOnItsPlayPanel()
	{
		TestHost.FreshData("Start");
		var client = TestHost.StartStandAloneClient();
		PlayBuffetPanel play = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => play = scene.name == "MainMenu2" ? BuildMainMenuScene() : play;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			client.LoadMainMenu();
			for (int frame = 0; frame < 10; ++frame)
			{
				EngineLoop.Step(1f / 60f);
			}
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
		}

		Assert.True(client.IsStandAlone);
		Assert.Equal(ConnectionState.StandAlone, client.ConnectionState);
		Assert.True(client.HasPlayerData);
		Assert.NotEmpty(client.DeckList.Decks);
		Assert.True(client.IsCurrentScene("MainMenu2"));
		Assert.False(client.IsSceneChanging);
		Assert.True(MainMenu2.IsInstantiated);
		Assert.True(client.PanelStack.Contains(EPanel.PlayMenu));
		Assert.False(client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest));
		Assert.True(play.PanelShown);
		Assert.Equal(8, play.ItemContainer.childCount);
		Assert.Equal("Play", play.InfoTitle.text);
	}
}

// The host's part of the start (what Unity does): the data folder, the scenes' objects, the player's choice, the frames.
using System.IO;
using System.Linq;
using System.Reflection;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public static partial class Program
{
	// The first scene's client: the scenes' roots are made for its run only.
	private static ClientController firstSceneClient;

	// Online, the client signs in to the game server at the address of the site config (SiteConfig.json); with the
	// argument "standalone", the player has chosen to play without the server.
	public static int Main(string[] args)
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgExample");
		ClientController client = StartFirstScene(args.Contains("standalone"));

		for (int frame = 0; frame < 120 && !Application.quitRequested; ++frame)
		{
			EngineLoop.Step(1f / 60f);
		}
		var play = MainMenu2.Instance.GetComponentInChildren<PlayBuffetPanel>(true);
		XDebug.Log("Example: scene {0}, {1}, player [{2}], sign-in panel shown {3}, play panel shown {4}: {5} items, \"{6}\"", SceneManager.GetActiveScene().name,
			client.ConnectionState, client.HasPlayerData ? client.PlayerName : "", client.PanelStack.Contains(EPanel.LoginOrContinueAsGuest),
			client.PanelStack.Contains(EPanel.PlayMenu) && play.PanelShown, play.ItemContainer.childCount, play.InfoTitle.text);
		return 0;
	}

	// The first scene: it holds the client with its payment handler (real money through Steam, whose stand-in answers
	// unpaid, or the test payment form, each taken when the server's payment config names it), the graphics settings
	// (applied from the player prefs as it starts), the main thread's dispatcher (worker threads hand it their work), the
	// Twitch overlay (it posts only for a signed-in account linked to Twitch), the performance tracker, the game's dialog,
	// the daily mission's display, the coin limit warning, the editor's card prefabs and the text input dialog. The client
	// starts as the player chose (the choice saved first, where the client reads it as it starts), then loads the main menu.
	public static ClientController StartFirstScene(bool standAlone)
	{
		PlayerPrefs.SetInt("IsStandAlone", standAlone ? 1 : 0);
		new GameObject("QualitySettingsManager").AddComponent<QualitySettingsManager>();
		new GameObject("MainThreadDispatcher").AddComponent<MainThreadDispatcher>();
		var client = new GameObject("ClientController").AddComponent<ClientController>();
		Node("SteamPaymentHandler", Node("PaymentHandler", client.transform).AddComponent<PaymentHandler>().transform).AddComponent<SteamPaymentHandler>();
		// the test payment form: its texts, buttons and fields in its canvas (as the prefab holds them), hidden with it while
		// no test payment is under way
		var form = Filled<TestPaymentHandler>(client.GetComponentInChildren<PaymentHandler>().transform);
		foreach (Transform part in form.transform.Cast<Transform>().Where(part => part != form.PaymentCanvas.transform).ToArray())
		{
			part.SetParent(form.PaymentCanvas.transform, false);
		}
		new GameObject("TwitchOverlayController").AddComponent<TwitchOverlayController>();
		// the performance tracker (kept over scene loads): its panel, hidden until the options' "show FPS" or Ctrl+F1 shows
		// it, with the frame rate graph and the labels
		var tracker = Node("PerformanceTracker", null).AddComponent<PerformanceTracker>();
		tracker.Panel = Node("Panel", tracker.transform);
		foreach (FieldInfo label in typeof(PerformanceTracker).GetFields().Where(field => field.FieldType == typeof(Text)))
		{
			label.SetValue(tracker, Filled<Text>(tracker.Panel.transform, label.Name));
		}
		tracker.Graph = Filled<Graph>(tracker.Panel.transform);
		tracker.gameObject.SetActive(true);
		GameDatabase.Instance.prefabs.GameDialog = DialogPrefab();
		// the prefabs kept with the dialog over scene loads
		Transform kept = GameDatabase.Instance.prefabs.GameDialog.transform.parent;
		GameDatabase.Instance.prefabs.DailyMission = DailyMissionPrefab(kept);
		// the warning that gold won would pass the cap: its text, buttons and hide toggles
		GameDatabase.Instance.prefabs.CoinLimitWarning = Filled<CoinLimitWarning>(kept);
		// the editor's card prefabs, which the collection, the deck editor and the draft show
		GameDatabase.Instance.prefabs.EditorCard = EditorCardPrefab<EditorCard>(kept);
		GameDatabase.Instance.prefabs.EditorCardEx = EditorCardPrefab<EditorCardEx>(kept);
		GameDatabase.Instance.prefabs.TextInputDialog = TextInputDialogPrefab(kept);
		ClientController.ApplicationInitialize();
		firstSceneClient = client;

		SceneManager.sceneLoaded -= BuildScene;
		SceneManager.sceneLoaded += BuildScene;
		client.LoadMainMenu();
		return client;
	}

	// Each scene's roots, made when the scene manager loads it (Unity reads them from the scene file): the scene's event
	// system (EventSystem.current) and the main menu, the combat scene, the deck editor, the Draft and the Crucible scenes,
	// the card collection, the tutorial menu and the pack opening.
	private static void BuildScene(Scene scene, LoadSceneMode mode)
	{
		if (firstSceneClient == null)
		{
			return;
		}
		new GameObject("EventSystem").AddComponent<EventSystem>();
		switch (scene.name)
		{
			case "MainMenu2":
				BuildMainMenu();
				break;
			case "combat":
				BuildCombatScene();
				break;
			case "DeckEditor":
				BuildDeckEditorScene();
				break;
			case "Draft":
				BuildDraftScene();
				break;
			case "Crucible":
				BuildCrucibleScene();
				break;
			case "CardCollection":
				BuildCardCollectionScene();
				break;
			case "TutorialMenu":
				BuildTutorialMenuScene();
				break;
			case "PackOpening":
				BuildPackOpeningScene();
				break;
		}
	}

	// The main menu scene's roots: MainMenu2 with its play panel, its sign-in panels, the panels that start games and the
	// others of BuildMainMenuPanels, fields set before they wake (as a scene's objects are).
	private static void BuildMainMenu()
	{
		GameObject menu = Node("MainMenu2", null);
		var play = Node("PlayBuffetPanel", menu.transform).AddComponent<PlayBuffetPanel>();
		play.gameObject.SetActive(false);
		play.ItemContainer = Node("Items", play.transform).GetComponent<RectTransform>();
		play.ScrollRect = play.gameObject.AddComponent<ScrollRect>();
		play.InfoTitle = Node("InfoTitle", play.transform).AddComponent<TextMeshProUGUI>();
		play.InfoText = Node("InfoText", play.transform).AddComponent<TextMeshProUGUI>();
		play.ItemPrefab = MenuItemPrefab();
		Panel<LoginOrContinueAsGuest>(menu);
		Panel<TermsOfServicePrivacyPolicyDialog>(menu);
		KeyLabelled(Panel<BrawlPanel>(menu).OkButton);
		var casual = Panel<Casual1v1Panel>(menu);
		KeyLabelled(casual.OkButton, casual.CancelButton);
		MatchPanel match = Panel<RankedPanel>(menu).MatchPanelInstance;
		KeyLabelled(match.Button0, match.Button1);
		StoryPanel story = Panel<StoryPanel>(menu, panel => panel.StorySlugPrefab = StorySlugPrefab());
		ScrollParts(story.StorySlugScrollView);
		KeyLabelled(story.OKButton);
		XScrollList puzzles = Panel<PuzzlePanel>(menu).ScrollList;
		puzzles.Content = Node("Content", puzzles.transform).GetComponent<RectTransform>();
		puzzles.ListItemPrefab = Node("PuzzleSlug", Node("Prefabs", null).transform).AddComponent<PuzzleSlug>();
		var arena = Panel<ArenaPanel>(menu);
		Fill(arena.MatchPanelInstance, 1);
		Fill(arena.MatchPanelInstance.LoadingTipsProxy.gameObject.AddComponent<LoadingTipsController>(), 1);
		KeyLabelled(arena.MatchPanelInstance.Button0, arena.MatchPanelInstance.Button1, arena.RewardsButton);
		GauntletNode stageNode = StageNodePrefab();
		StageList(arena.StagesScrollList, stageNode);
		var gauntlet = Panel<GauntletPanel>(menu);
		KeyLabelled(gauntlet.RewardsButton);
		StageList(gauntlet.StagesScrollList, stageNode);
		for (int pip = 0; pip < 3; ++pip)
		{
			Node("Pip" + pip, gauntlet.PipsPanel.transform).AddComponent<Image>();
		}
		BuildMainMenuPanels(menu);
		menu.AddComponent<MainMenu2>().CommunityBandPrefab = CommunityBandPrefab();
		menu.SetActive(true);
	}

	// A panel of the main menu, hidden until it is shown, each of its UI fields a child object of its own, and the game's
	// own components among them with theirs (as the scene file sets them); its prefabs set first.
	private static T Panel<T>(GameObject menu, System.Action<T> prefabs = null) where T : Component
	{
		T panel = Node(typeof(T).Name, menu.transform).AddComponent<T>();
		prefabs?.Invoke(panel);
		Fill(panel, 2);
		panel.gameObject.SetActive(false);
		return panel;
	}

	// The UI fields of a scene object (or prefab) that its scene sets: each a child object of its own with that component
	// (the game's own components among them with theirs, to the depth given); its images blank placeholders.
	private static void Fill(Component component, int depth)
	{
		foreach (FieldInfo field in component.GetType().GetFields().Where(f => f.GetValue(component) == null && (f.FieldType == typeof(GameObject) || typeof(Component).IsAssignableFrom(f.FieldType))))
		{
			GameObject child = Node(field.Name, component.transform);
			Component value = field.FieldType == typeof(GameObject) ? null : child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType);
			field.SetValue(component, value != null ? value : child);
			if (value != null && depth > 1 && field.FieldType.Namespace == typeof(MainMenu2).Namespace)
			{
				Fill(value, depth - 1);
			}
		}
		foreach (FieldInfo field in component.GetType().GetFields().Where(f => f.FieldType == typeof(Texture2D) || f.FieldType == typeof(Texture2D[]) && f.GetValue(component) != null))
		{
			var blank = new Texture2D(1, 1);
			field.SetValue(component, field.FieldType == typeof(Texture2D) ? blank : Enumerable.Repeat(blank, ((Texture2D[])field.GetValue(component)).Length).ToArray());
		}
	}

	// Buttons whose panels set their text to a string key: the prefab has the proxy show the key's localized text
	// (ProxyButton.LocalizeText) on the button's label.
	private static void KeyLabelled(params ProxyButton[] buttons)
	{
		foreach (ProxyButton button in buttons)
		{
			button.LocalizeText = true;
			Labelled(button);
		}
	}

	// A button's label, holding the words of its prefab (none where its code sets them).
	private static Text Labelled(Component button, string words = null)
	{
		Text label = Node("Label", button.transform).AddComponent<Text>();
		label.text = words;
		return label;
	}

	// The arena's and the Gauntlet's list of stages: its nodes under its content.
	private static void StageList(XScrollList list, GauntletNode nodePrefab)
	{
		list.ListItemPrefab = nodePrefab;
		list.Content = Node("Content", list.transform).GetComponent<RectTransform>();
	}

	// The arena's and the Gauntlet's stage node (a prefab: kept under an inactive holder): its button, image, icons,
	// label and highlight.
	private static GauntletNode StageNodePrefab()
	{
		var node = Node("GauntletNode", Node("Prefabs", null).transform).AddComponent<GauntletNode>();
		Fill(node, 1);
		node.Label.gameObject.AddComponent<Text>();
		return node;
	}

	// The story panel's mission slug (a prefab: kept under an inactive holder): its art, check mark, animator and borders.
	private static StorySlug StorySlugPrefab()
	{
		var slug = Node("StorySlug", Node("Prefabs", null).transform).AddComponent<StorySlug>();
		slug.Border = Node("Border", slug.transform).AddComponent<Image>();
		slug.BorderGlow = Node("BorderGlow", slug.transform).AddComponent<Image>();
		slug.BorderGlowInner = Node("BorderGlowInner", slug.transform).AddComponent<Image>();
		Fill(slug, 1);
		return slug;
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

	// The game's dialog (a prefab, kept over scene loads as the game database's prefabs are): its panel, its text and its
	// buttons, each with its label (the words the dialog's caller gives).
	private static GameDialog DialogPrefab()
	{
		GameObject prefabs = Node("Prefabs", null);
		Object.DontDestroyOnLoad(prefabs);
		var dialog = Node("GameDialog", prefabs.transform).AddComponent<GameDialog>();
		dialog.Panel = dialog.gameObject.AddComponent<XPanel>();
		dialog.Text = Node("Text", dialog.transform).AddComponent<Text>();
		dialog.Buttons = new[] { Node("Button0", dialog.transform).AddComponent<ProxyButton>(), Node("Button1", dialog.transform).AddComponent<ProxyButton>(), Node("Button2", dialog.transform).AddComponent<ProxyButton>() };
		System.Array.ForEach(dialog.Buttons, button => Labelled(button));
		return dialog;
	}

	// The text input dialog (a prefab): its panel, prompt text, input field and the buttons of its config, each with the
	// label that the config's words go on.
	private static TextInputDialog TextInputDialogPrefab(Transform prefabs)
	{
		var dialog = Filled<TextInputDialog>(prefabs);
		dialog.Panel = dialog.gameObject.AddComponent<XPanel>();
		dialog.Buttons = new[] { Node("Button0", dialog.transform).AddComponent<ProxyButton>(), Node("Button1", dialog.transform).AddComponent<ProxyButton>() };
		System.Array.ForEach(dialog.Buttons, button => Labelled(button));
		return dialog;
	}
}

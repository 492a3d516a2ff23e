// The host's part for the combat scene (what Unity reads from its scene file): the board, its players, overlays and menus.
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Program
{
	// A plain scene object (a Transform, no RectTransform) under the parent.
	private static GameObject Part(string name, Transform parent)
	{
		var go = new GameObject(name);
		go.transform.SetParent(parent, false);
		return go;
	}

	private static T Part<T>(Transform parent, string name = null) where T : Component
	{
		return Part(name ?? typeof(T).Name, parent).AddComponent<T>();
	}

	// A UI object under the parent with each UI field of the component (buttons, toggles, texts, ...) that is not set, not
	// a panel and not a prefab on a child of its own, made inactive when its parent is none.
	private static T Filled<T>(Transform parent, string name = null) where T : Component
	{
		var go = new GameObject(name ?? typeof(T).Name, typeof(RectTransform));
		go.SetActive(false);
		go.transform.SetParent(parent, false);
		T component = go.GetComponent<T>() ?? go.AddComponent<T>();
		foreach (var field in typeof(T).GetFields().Where(f => !f.IsStatic && typeof(Component).IsAssignableFrom(f.FieldType) && f.GetValue(component) == null && !f.FieldType.IsAbstract
			&& !typeof(XPanel).IsAssignableFrom(f.FieldType) && !f.Name.EndsWith("Prefab")))
		{
			var child = new GameObject(field.Name, typeof(RectTransform));
			child.transform.SetParent(go.transform, false);
			field.SetValue(component, child.GetComponent(field.FieldType) ?? child.AddComponent(field.FieldType));
		}
		go.SetActive(parent != null);
		return component;
	}

	// A rect under the parent that the pointer (and the Twitch overlay) hits it in.
	private static RectTransform HitRect(Transform parent)
	{
		return Part<RectTransform>(parent, "PointerHitRect");
	}

	// A card model: its renderer's second material is the card back.
	private static GameObject CardModel(Transform parent)
	{
		var model = Part("Model", parent);
		model.AddComponent<MeshRenderer>().sharedMaterials = new[] { new Material((Shader)null), new Material((Shader)null) };
		return model;
	}

	// A seat's Player object with its zones: portrait (its health and last change, a disconnected player's seconds, the
	// player modifier slots, emotes, the local player's emote menu with its item prefab), battlemat (library and graveyard,
	// their hit rects and the spot where they show their cards), hand, mana bar (bubble and gems), path (its collider),
	// power (its rect), the targets cards fly to, shield and end turn button, and the same zones for a 2v2 seat; the AI's
	// chat for its character.
	private static Player BuildPlayer(Transform board, string name, Transform prefabs, bool local)
	{
		var player = Part(name, board).AddComponent<Player>();
		player.gameObject.AddComponent<AIConverser>();
		player.portraitZone = Part("PortraitZone", player.transform);
		var portrait = Part<Portrait>(player.portraitZone.transform);
		portrait.HealthText = Part<Text>(portrait.transform, "HealthText");
		portrait.HealthDeltaText = Part<Text>(portrait.transform, "HealthDeltaText");
		portrait.DisconnectedEffect = Part("DisconnectedEffect", portrait.transform);
		portrait.DisconnectedTimeText = Part<Text>(portrait.DisconnectedEffect.transform, "DisconnectedTimeText");
		Part("CombatPreviewTarget", player.portraitZone.transform);
		for (int slot = 0; slot < 4; slot++)
		{
			var modifierSlot = Part<PlayerModifierSlot>(player.portraitZone.transform);
			modifierSlot.SlotIndex = slot;
			modifierSlot.HighlightSelector = modifierSlot.gameObject.AddComponent<HighlightSelector>();
		}
		var emote = Part<Emote>(player.portraitZone.transform);
		emote.EmoteText = Part<TypogenicText>(player.portraitZone.transform, "EmoteText");
		if (local)
		{
			emote.EmoteList = Filled<XScrollList>(emote.transform, "EmoteList");
			emote.EmoteList.ListItemPrefab = Filled<XScrollListItem>(prefabs);
			emote.EmoteList.gameObject.SetActive(false);
			Filled<Text>(emote.EmoteList.ListItemPrefab.Label.transform);
		}
		player.battlematZone = Part("BattlematZone", player.transform);
		var library = Part<Library>(player.battlematZone.transform);
		library.Stack = Part("Stack", library.transform).transform;
		library.Model = CardModel(library.Stack);
		library.DrawTopCardTarget = Part("DrawTopCardTarget", library.transform).transform;
		library.countText = Part<TypogenicText>(library.transform);
		library.CountTextLerpToggle = library.countText.gameObject.AddComponent<LerpToggle>();
		library.CardTooltipTarget = player.transform;
		library.gameObject.AddComponent<TargetableObject>().modalSelectionCanvas = HitRect(library.transform).gameObject.AddComponent<Canvas>();
		var graveyard = Part<Graveyard>(player.battlematZone.transform);
		graveyard.Stack = Part("Stack", graveyard.transform).transform;
		graveyard.Model = CardModel(graveyard.transform);
		graveyard.topCardTarget = Part("TopCardTarget", graveyard.transform).transform;
		graveyard.CountText = Part<TypogenicText>(graveyard.transform);
		graveyard.CardTooltipTarget = player.transform;
		graveyard.gameObject.AddComponent<BoxCollider>();
		graveyard.gameObject.AddComponent<TargetableObject>().modalSelectionCanvas = HitRect(graveyard.transform).gameObject.AddComponent<Canvas>();
		player.handZone = Part("HandZone", player.transform);
		var hand = new GameObject("Hand", typeof(RectTransform));
		hand.transform.SetParent(player.handZone.transform, false);
		hand.AddComponent<TouchableGraphic>();
		hand.AddComponent<Hand>();
		player.manaBarZone = Part("ManaBarZone", player.transform);
		var bubble = Part<ManaBubble>(player.manaBarZone.transform);
		bubble.Text = Part<Text>(bubble.transform);
		bubble.MaxText = Part<Text>(bubble.transform, "MaxText");
		bubble.touchable = Part<TouchableGraphic>(bubble.transform);
		bubble.MaxRing = Part<RectTransform>(bubble.transform, "MaxRing");
		bubble.Animator = bubble.gameObject.AddComponent<Animator>();
		var manaBar = Part<ManaBar>(player.manaBarZone.transform);
		// the gem prefab waits inactive, its Animator's controller with the glow clip
		var gem = Part<ManaBarGem>(Part("Prefabs", manaBar.transform).transform);
		gem.transform.parent.gameObject.SetActive(false);
		gem.Gem = Part<Image>(gem.transform);
		gem.LerpGem = Part<Image>(gem.transform, "LerpGem");
		gem.Glow = Part<Image>(gem.transform, "Glow");
		gem.Animator = gem.gameObject.AddComponent<Animator>();
		gem.Animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "ManaBarGemGlowing", length = 0.5f });
		manaBar.GemPrefab = gem;
		manaBar.GlowSprite = Resources.Load<Sprite>("GemGlow");
		// a socket for each gem a player may burn in a long game
		manaBar.gemSockets = Enumerable.Range(0, 30).Select(i => Part<RectTransform>(manaBar.transform, "GemSocket")).ToArray();
		player.pathZone = Part("PathZone", player.transform);
		var path = Part<PathObject>(player.pathZone.transform);
		path.PathTargetTransform = Part("PathTarget", player.pathZone.transform).transform;
		path.Collider = path.gameObject.AddComponent<BoxCollider>();
		player.PathCardTooltipTarget = Part("PathCardTooltipTarget", player.transform).transform;
		player.powerZone = Part("PowerZone", player.transform);
		var power = Part<PowerObject>(player.powerZone.transform);
		power.touchable = power.gameObject.AddComponent<TouchableGraphic>();
		power.gameObject.AddComponent<RectTransform>();
		player.cameraTargetZone1v1 = Part("CameraTargetZone", player.transform);
		foreach (string target in new[] { "DrawTarget", "InitialDrawTarget", "DrawRevealTarget", "SideTarget", "SideCenterTarget", "BanishTarget", "BanishLibraryCardTarget", "AddToHandTarget", "DepletionTarget" })
		{
			Part(target, player.cameraTargetZone1v1.transform);
		}
		Part<CardTarget>(player.cameraTargetZone1v1.transform, "BurnTarget");
		Part<CardTarget>(player.cameraTargetZone1v1.transform, "CastTarget");
		player.PlayerShieldTarget = Part<PlayerShieldTarget>(player.transform);
		player.endTurnButtonZone1v1 = Part("EndTurnButtonZone", player.transform);
		var endTurn = Part<EndTurnButton>(player.endTurnButtonZone1v1.transform);
		endTurn.gameObject.AddComponent<XButton>();
		endTurn.gameObject.AddComponent<Animator>();
		endTurn.Text = Part<TextMeshProUGUI>(endTurn.transform);
		Part<GameTimer>(endTurn.transform);
		// the zones where a seat of a two-headed giant (2v2) shows the same parts, and its path card's tooltip target
		player.portraitZone2v2 = Zone2v2(player.portraitZone);
		player.battlematZone2v2 = Zone2v2(player.battlematZone);
		player.handZone2v2 = Zone2v2(player.handZone);
		player.manaBarZone2v2 = Zone2v2(player.manaBarZone);
		player.pathZone2v2 = Zone2v2(player.pathZone);
		player.powerZone2v2 = Zone2v2(player.powerZone);
		player.cameraTargetZone2v2 = Zone2v2(player.cameraTargetZone1v1);
		player.endTurnButtonZone2v2 = Zone2v2(player.endTurnButtonZone1v1);
		player.PathCardTooltipTarget2v2 = Part("PathCardTooltipTarget2v2", player.transform).transform;
		return player;
	}

	// A seat's 2v2 zone: a copy of its 1v1 zone, beside it.
	private static GameObject Zone2v2(GameObject zone)
	{
		GameObject copy = Object.Instantiate(zone, zone.transform.parent);
		copy.name = zone.name + "2v2";
		return copy;
	}

	// The combat scene's roots: the camera, and GameController with a Player object for each of four seats (a 1v1 uses
	// two), the two Teams (their 1v1 and 2v2 lanes' hit rects), the battle mat, zoom targets, portrait canvases, the game's
	// panels (intro, story, hints, history, replay, gallery, ...), the targeting controller, the creature and decline panel
	// prefabs and the win/lose screen; its overlays (deck tracker, tooltips), the escape menu and the match id panel (the
	// performance tracker is the first scene's).
	private static GameController BuildCombatScene()
	{
		Part("Main Camera", null).AddComponent<Camera>().tag = "MainCamera";
		GameObject board = new GameObject("GameController");
		board.SetActive(false);
		var overlayPrefabs = new GameObject("Prefabs");
		overlayPrefabs.SetActive(false);
		// the seats in the order the board maps them: the local side's first, the other side's first, then (in a 2v2) the
		// local side's second and the other side's second
		for (int seat = 0; seat < 4; seat++)
		{
			Player player = BuildPlayer(board.transform, "Player" + seat, overlayPrefabs.transform, seat % 2 == 0);
			if (seat % 2 == 1)
			{
				player.gameObject.AddComponent<AI>();
			}
		}
		// each team's lanes: 7 in a 1v1, 13 in a 2v2
		for (int t = 0; t < 2; t++)
		{
			var team = Part("Team" + t, board.transform).AddComponent<Team>();
			team.lanesZone1v1 = Part("Lanes", team.transform);
			team.lanesZone1v1.AddComponent<Lanes>().Front = t == 0;
			team.lanesZone2v2 = Part("Lanes2v2", team.transform);
			team.lanesZone2v2.AddComponent<Lanes>().Front = t == 0;
			foreach (GameObject zone in new[] { team.lanesZone1v1, team.lanesZone2v2 })
			{
				for (int lane = 0; lane < (zone == team.lanesZone1v1 ? 7 : 13); lane++)
				{
					var laneObject = Part("Lane" + lane, zone.transform).AddComponent<Lane>();
					laneObject.PlayerAttackTarget = Part("PlayerAttackTarget", laneObject.transform).transform;
					laneObject.PointerHitRect = HitRect(laneObject.transform);
				}
			}
		}
		var controller = board.AddComponent<GameController>();
		controller.IntroController = Part<Intro>(board.transform);
		controller.battleMat = Part("BattleMat", board.transform);
		controller.battleMat.AddComponent<MeshRenderer>();
		controller.zoomTarget1v1 = Part<ZoomTarget>(board.transform);
		controller.zoomTarget2v2 = Part<ZoomTarget>(board.transform);
		controller.FrontPortraitCanvas = Part<Canvas>(board.transform);
		controller.BackPortraitCanvas = Part<Canvas>(board.transform);
		// what a 2v2 board sets on the portrait canvases: the front one's camera distance, the back one's safe area margin
		Part<CameraDistanceScalar>(controller.FrontPortraitCanvas.transform);
		Part<SafeAreaFitter>(controller.BackPortraitCanvas.transform);
		controller.StoryController = Part<StorySequencePlayer>(board.transform);
		// the marquees of its instructions and hints and of its errors, each with its text
		controller.marquee = Part<Marquee>(board.transform);
		controller.marquee.Text = Part<Text>(controller.marquee.transform);
		controller.ErrorMessage = Part<Marquee>(board.transform, "ErrorMessage");
		controller.ErrorMessage.Text = Part<Text>(controller.ErrorMessage.transform);
		controller.Hints = Part<Hints>(board.transform);
		var safeArea = new GameObject("SafeArea", typeof(RectTransform), typeof(SafeAreaFitter));
		safeArea.transform.SetParent(board.transform, false);
		var history = controller.VisualHistory = Part<VisualHistory>(safeArea.transform);
		history.gameObject.AddComponent<RectTransform>();
		history.Canvas = history.gameObject.AddComponent<Canvas>();
		history.ScrollRect = Part<RectTransform>(history.transform, "ScrollRect").gameObject.AddComponent<XScrollRect>();
		history.ScrollRect.viewport = Part<RectTransform>(history.ScrollRect.transform, "Viewport");
		history.ScrollRect.content = Part<RectTransform>(history.ScrollRect.viewport, "Content");
		foreach (var sprite in typeof(VisualHistory).GetFields().Where(field => field.FieldType == typeof(Sprite)))
		{
			sprite.SetValue(history, Resources.Load<Sprite>(sprite.Name));
		}
		var tile = history.TilePrefab = Part<VisualHistoryTile>(Part("Prefabs", history.transform).transform);
		tile.transform.parent.gameObject.SetActive(false);
		tile.gameObject.AddComponent<RectTransform>();
		tile.Bar = Part<Image>(tile.transform, "Bar");
		tile.Icon = Part<Image>(tile.transform, "Icon");
		tile.Art = Part<RawImage>(tile.transform);
		tile.Lerp = tile.gameObject.AddComponent<LerpToggle>();
		// the history's text (the hovered tile's) hides while the card tooltip shows a card
		history.LerpText = Filled<LerpToggle>(history.transform, "LerpText");
		history.Label = Part<Text>(history.LerpText.transform, "Label");
		controller.ReplayUi = Part<ReplayUi>(board.transform);
		controller.SocialNotification1v1 = Part("SocialNotification1v1", board.transform);
		Notification(controller.SocialNotification1v1.transform);
		controller.SocialNotification2v2 = Part("SocialNotification2v2", board.transform);
		Notification(controller.SocialNotification2v2.transform);
		controller.Clock = Part("Clock", board.transform);
		controller.BatteryIndicator = Part("BatteryIndicator", board.transform);
		Part<TargetingController>(board.transform);
		// the creature prefab (GameDatabase's) that a summon instantiates
		var creature = Part<Creature>(Part("Prefabs", board.transform).transform);
		creature.transform.parent.gameObject.SetActive(false);
		creature.art = Part<MeshRenderer>(creature.transform, "Art");
		creature.background = Part<MeshRenderer>(creature.transform, "Background");
		creature.background.gameObject.AddComponent<MeshFilter>();
		creature.meshCollider = creature.gameObject.AddComponent<MeshCollider>();
		creature.gameObject.AddComponent<TargetableObject>();
		creature.Canvas = Part<Canvas>(creature.transform);
		creature.PowerText = Part<PowerHealthText>(creature.transform, "Power");
		creature.HealthText = Part<PowerHealthText>(creature.transform, "Health");
		foreach (var text in new[] { creature.PowerText, creature.HealthText })
		{
			text.Text = text.gameObject.AddComponent<TypogenicText>();
			text.Animator = text.gameObject.AddComponent<Animator>();
			text.Animator.runtimeAnimatorController = new RuntimeAnimatorController();
		}
		creature.PowerTextAnchor = Part("PowerAnchor", creature.transform).transform;
		creature.HealthTextAnchor = Part("HealthAnchor", creature.transform).transform;
		creature.AnimationRoot = Part<Animation>(creature.transform);
		creature.AttackProngLeft = Part("ProngLeft", creature.transform).transform;
		creature.AttackProngRight = Part("ProngRight", creature.transform).transform;
		GameDatabase.Instance.prefabs.creature = creature.gameObject;
		// a lane enchantment with its art, and the creature's cycling ability icon with its animator
		var enchantment = Part<LaneEnchantment>(creature.transform.parent, "LaneEnchantment");
		enchantment.art = Part<MeshRenderer>(enchantment.transform, "Art");
		GameDatabase.Instance.prefabs.laneEnchantment = enchantment.gameObject;
		var icon = Part<CreatureCyclingIcon>(creature.transform.parent, "AbilityIcon");
		icon.Animator = icon.gameObject.AddComponent<Animator>();
		icon.LerpToggle = icon.gameObject.AddComponent<LerpToggle>();
		GameDatabase.Instance.prefabs.abilityIcon = icon.gameObject;
		// an artifact in its slot: its art, durability, energy and stack count, and its combat preview target and hit rect
		var modifier = Part<PlayerModifier>(creature.transform.parent, "PlayerModifier");
		modifier.Art = Part<RawImage>(modifier.transform, "Art");
		modifier.DurabilityBackground = Part("DurabilityBackground", modifier.transform);
		modifier.DurabilityText = Part<Text>(modifier.transform, "DurabilityText");
		modifier.EnergyBackground = Part("EnergyBackground", modifier.transform);
		modifier.EnergyText = Part<Text>(modifier.transform, "EnergyText");
		modifier.StackCountBackground = Part("StackCountBackground", modifier.transform);
		modifier.StackCountText = Part<Text>(modifier.transform, "StackCountText");
		modifier.TargetableObject = modifier.gameObject.AddComponent<TargetableObject>();
		modifier.TargetableObject.modalSelectionCanvas = HitRect(modifier.transform).gameObject.AddComponent<Canvas>();
		Part("CombatPreviewTarget", modifier.transform);
		GameDatabase.Instance.prefabs.PlayerModifier = modifier;
		// the decline panel (GameDatabase's) with its key-labelled button, shown on its 1v1 or 2v2 target when the local
		// player may skip a choice
		GameDatabase.Instance.prefabs.DeclineActionPanel = Filled<DeclineActionPanel>(creature.transform.parent);
		KeyLabelled(GameDatabase.Instance.prefabs.DeclineActionPanel.Button);
		controller.DeclineActionPanelTarget1v1 = Part<RectTransform>(board.transform, "DeclineActionPanelTarget1v1");
		controller.DeclineActionPanelTarget2v2 = Part<RectTransform>(board.transform, "DeclineActionPanelTarget2v2");
		var gallery = Part<GalleryController>(board.transform);
		gallery.GalleryArt = Part<MeshRenderer>(gallery.transform, "GalleryArt");
		gallery.GalleryArt.gameObject.AddComponent<LerpToggle>();
		gallery.GalleryFrame = Part<LerpToggle>(gallery.transform, "GalleryFrame");
		gallery.overlayCamera = Part<Camera>(gallery.transform, "OverlayCamera");
		gallery.overlayCamera.gameObject.AddComponent<OverlayCamera>().Canvas = Part<Canvas>(gallery.overlayCamera.transform);
		gallery.LeftButton = Part<Button>(gallery.transform, "LeftButton");
		gallery.RightButton = Part<Button>(gallery.transform, "RightButton");
		// the win/lose screen, waiting inactive: its text, buttons (the hide and good game buttons each on a panel) and
		// lerps, and its Animator with the click off clips
		var winLose = controller.WinLoseController = Part<WinLoseController>(board.transform);
		winLose.gameObject.SetActive(false);
		winLose.Text = Part<TextMeshProUGUI>(winLose.transform);
		winLose.TapToContinueText = Part<LerpToggleTypogenic>(winLose.transform);
		winLose.LerpToggleButtonPanel = Part<LerpToggle>(winLose.transform, "ButtonPanel");
		winLose.LerpToggleButtonBackground = Part<LerpToggle>(winLose.transform, "ButtonBackground");
		winLose.ButtonLeft = Part<ProxyButton>(winLose.LerpToggleButtonPanel.transform, "ButtonLeft");
		winLose.ButtonRight = Part<ProxyButton>(winLose.LerpToggleButtonPanel.transform, "ButtonRight");
		winLose.ButtonCenter = Part<ProxyButton>(winLose.LerpToggleButtonPanel.transform, "ButtonCenter");
		KeyLabelled(winLose.ButtonLeft, winLose.ButtonRight, winLose.ButtonCenter);
		winLose.HideButton = Part<ProxyButton>(Part("HidePanel", winLose.transform).transform, "HideButton");
		winLose.GoodGameButton = Part<ProxyButton>(Part("GoodGamePanel", winLose.transform).transform, "GoodGameButton");
		winLose.Animator = winLose.gameObject.AddComponent<Animator>();
		winLose.Animator.runtimeAnimatorController = new RuntimeAnimatorController(new AnimationClip { name = "ClickOff", length = 0.5f }, new AnimationClip { name = "ClickOffLose", length = 0.5f });
		winLose.SocialNotification = Notification(winLose.transform);
		// the rewards panel prefab (GameDatabase's) that the win/lose screen shows
		GameDatabase.Instance.prefabs.RewardsController = RewardsPrefab(creature.transform.parent);
		BuildOverlays(controller, overlayPrefabs.transform);
		controller.EscapeMenu = BuildEscapeMenu(board.transform);
		controller.MatchIdText = Filled<Text>(board.transform);
		controller.MatchIdPanel = Filled<XPanel>(board.transform);
		board.SetActive(true);
		return controller;
	}

	// A social notification popup (the board's in a 1v1 and in a 2v2, the win/lose screen's): its text, icon, glow and
	// button, faded by its canvas group.
	private static SocialNotification Notification(Transform parent)
	{
		var notification = Filled<SocialNotification>(parent);
		notification.Glow = Part("Glow", notification.transform);
		notification.gameObject.AddComponent<CanvasGroup>();
		return notification;
	}

	// The combat scene's overlays: the deck tracker with its slug and section header prefabs, the UI tooltip manager on
	// its canvases with its tooltip prefab and the card tooltip controller.
	private static void BuildOverlays(GameController controller, Transform prefabs)
	{
		var tracker = controller.CardTracker = Filled<CardTracker>(controller.transform);
		tracker.ScrollRect.viewport = Filled<RectTransform>(tracker.ScrollRect.transform, "Viewport");
		tracker.ScrollRect.content = Filled<RectTransform>(tracker.ScrollRect.viewport, "Content");
		tracker.ScrollUpButtonLerpToggle = Filled<LerpToggle>(tracker.transform, "ScrollUp");
		Filled<Button>(tracker.ScrollUpButtonLerpToggle.transform);
		tracker.ScrollDownButtonLerpToggle = Filled<LerpToggle>(tracker.transform, "ScrollDown");
		Filled<Button>(tracker.ScrollDownButtonLerpToggle.transform);
		tracker.SideButton.image = tracker.SideButton.gameObject.AddComponent<Image>();
		var slug = tracker.CardTrackerCardSlugPrefab = Filled<CardTrackerCardSlug>(prefabs);
		slug.PipColorAvailable = Color.green;
		slug.PipColorBurnt = Color.red;
		slug.PipColorUnavailable = Color.gray;
		slug.StatusPips = Enumerable.Range(0, 6).Select(i => (Graphic)Filled<Image>(slug.transform, "Pip")).ToList();
		tracker.SectionHeaderPrefab = Filled<CardTrackerSectionHeader>(prefabs);
		Filled<CardTooltipController>(controller.transform);
		Tooltips(controller.transform, prefabs, Camera.main);
	}

	// The UI tooltip manager on its canvases (seen by the camera) with its tooltip prefab.
	private static void Tooltips(Transform parent, Transform prefabs, Camera camera)
	{
		var tooltips = Filled<UITooltipManager>(parent);
		tooltips.DefaultCanvas.worldCamera = tooltips.AboveOverlayCanvas.worldCamera = camera;
		tooltips.DefaultCanvasContent = tooltips.DefaultCanvas.GetComponent<RectTransform>();
		tooltips.AboveOverlayCanvasContent = tooltips.AboveOverlayCanvas.GetComponent<RectTransform>();
		tooltips.TooltipPrefab = Filled<UITooltip>(prefabs);
	}

	// The escape menu as a scene holds it, waiting inactive on its canvas (its buttons' labels, with their words where the
	// menu never sets them); GameDatabase's options panel prefab with its pages (audio with a labelled slider and a mute
	// toggle for each channel, graphics with its resolution list, game, dev; their buttons' words) and the guide panel
	// prefab.
	private static EscapeMenu BuildEscapeMenu(Transform parent)
	{
		var prefabs = Filled<RectTransform>(null, "Prefabs");
		var options = Filled<OptionsPanel>(prefabs);
		var audio = Filled<OptionsAudioPanel>(options.transform);
		foreach (SettingsController.EAudio channel in System.Enum.GetValues(typeof(SettingsController.EAudio)))
		{
			var slider = Filled<Slider>(audio.transform, channel.ToString());
			Filled<Text>(slider.transform);
			audio.Settings.Add(new OptionsAudioPanel.AudioSetting { SliderObject = slider.gameObject, Toggle = Filled<ProxyToggle>(slider.transform), AudioEnum = channel });
		}
		var graphics = Filled<OptionsGraphicsPanel>(options.transform);
		graphics.ResolutionDropdown.template = Filled<Canvas>(options.transform).GetComponent<RectTransform>();
		var game = Filled<OptionsGamePanel>(options.transform);
		Filled<OptionsDevPanel>(options.transform);
		GameDatabase.Instance.prefabs.OptionsPanel = options;
		var menu = Filled<EscapeMenu>(null);
		KeyLabelled(menu.Concede, menu.Suspend);
		// the suspend button's label holds its words (a single player game's escape menu never sets them)
		menu.Suspend.GetComponentInChildren<Text>(true).text = "Suspend";
		// so do the buttons whose text the menu and the options never set; the submenu button's label shows the text that
		// it is given
		foreach (var (button, word) in new[] { (menu.Resume, "Resume"), (menu.Options, "Options"), (menu.Missions, "Missions"), (menu.Guide, "Guide"),
			(audio.RestoreDefaultsButton, "Restore defaults"), (graphics.ResolutionApplyButton, "Apply"), (game.ResetGamesButton, "Reset games"), (game.ResetWarningsButton, "Reset warnings") })
		{
			Labelled(button, word);
		}
		Labelled(menu.SubmenuButton);
		menu.transform.SetParent(parent, false);
		menu.gameObject.AddComponent<Canvas>();
		menu.GuidePrefab = Filled<GuidePanel>(prefabs);
		return menu;
	}

	// The rewards panel prefab: its fireworks, reward text on its panel (which fades the text in and out), reveal
	// animators, the card reward's spot, the pack reward's text, the rank up's spot and prefab (the ranks' texts) and the
	// daily mission progress, with the container of the mission's display; the gold and essence rewards' prefabs.
	private static RewardsController RewardsPrefab(Transform prefabs)
	{
		var rewards = Part<RewardsController>(prefabs, "RewardsController");
		rewards.Fireworks = Part("Fireworks", rewards.transform);
		var rewardPanel = Part<LerpToggleTypogenic>(rewards.transform, "RewardPanel");
		rewards.RewardPanel = rewardPanel;
		rewards.RewardText = rewardPanel.Text = Part<TypogenicText>(rewardPanel.transform, "RewardText");
		rewards.EmblemAnimator = Part<Animator>(rewards.transform, "Emblem");
		rewards.PortraitAnimator = Part<Animator>(rewards.transform, "Portrait");
		rewards.CardbackAnimator = Part<Animator>(rewards.transform, "Cardback");
		rewards.CardCount = Part<TypogenicText>(rewards.transform, "CardCount");
		rewards.AddedToDeck = Part<TypogenicText>(rewards.transform, "AddedToDeck");
		rewards.CardTarget = Part("CardTarget", rewards.transform).transform;
		rewards.CardPackText = Part<TypogenicText>(rewards.transform, "CardPackText");
		rewards.RewardTarget = Part<RectTransform>(rewards.transform, "RewardTarget");
		rewards.RankLevelControllerPrefab = Filled<RewardsControllerRankLevel>(prefabs);
		// the gold and essence rewards (GameDatabase's prefabs) with their amounts' texts
		GameDatabase.Instance.prefabs.RewardGoldFx = Filled<RewardGold>(prefabs, "RewardGoldFx");
		GameDatabase.Instance.prefabs.RewardEssenceFx = Filled<RewardEssence>(prefabs, "RewardEssenceFx");
		rewards.DailyProgressController = Part<RewardsControllerDailyProgress>(rewards.transform, "DailyProgress");
		rewards.DailyProgressController.DailyMissionContainer = Part("DailyMissionContainer", rewards.DailyProgressController.transform).transform;
		return rewards;
	}
}

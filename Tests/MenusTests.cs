using System.Collections.Generic;
using System.IO;
using System.Linq;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

public class MenusTests
{
	public MenusTests()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void DraftPicksResizerGrowsOverItsTransitionThenReportsEachCompletionOnce()
	{
		var go = new GameObject("Picks", typeof(RectTransform));
		var resizer = go.AddComponent<DraftPicksContainerResizer>();
		resizer.RectTransform = go.GetComponent<RectTransform>();
		resizer.sizeDeltaOn = new Vector2(100f, 40f);
		resizer.TransitionSec = 0.5f;
		var completions = new List<bool>();
		resizer.OnLerpComplete += (sender, args) => completions.Add(args.IsOn);

		resizer.IsOn = true;
		for (int i = 0; i < 15; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.InRange(resizer.RectTransform.sizeDelta.x, 45f, 55f);
		Assert.Empty(completions);
		for (int i = 0; i < 30; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.Equal(new Vector2(100f, 40f), resizer.RectTransform.sizeDelta);
		Assert.Equal(new[] { true }, completions);

		bool? once = null;
		resizer.SetIsOnWithComplete(false, (sender, args) => once = args.IsOn);
		for (int i = 0; i < 40; ++i)
		{
			EngineLoop.Step(1f / 60f);
		}
		Assert.Equal(Vector2.zero, resizer.RectTransform.sizeDelta);
		Assert.False(once);
		Assert.Equal(new[] { true, false }, completions);
	}

	[Fact]
	public void SeasonUpgradeDropsLeaguesWhoseIdsNameAnotherSeasonTierOrIndex()
	{
		var good = SeasonInfo.MakeLeagueDbid(3, RankTier.Silver, 1);
		var otherSeason = SeasonInfo.MakeLeagueDbid(2, RankTier.Silver, 2);
		var leagues = new Dictionary<string, object>
		{
			{ "a", new Dictionary<string, object> { { "Index", 1L }, { "Dbid", good.ToString() } } },
			{ "b", new Dictionary<string, object> { { "Index", 2L }, { "Dbid", otherSeason.ToString() } } },
			{ "c", new Dictionary<string, object> { { "Index", 5L }, { "Dbid", good.ToString() } } },
		};
		var season = new Dictionary<string, object>
		{
			{ "Index", 3L },
			{ "Tiers", new Dictionary<string, object> { { "Silver", new Dictionary<string, object> { { "Leagues", leagues } } } } },
		};

		Assert.True(SeasonInfoVersioner.Convert(11, 12, season));
		Assert.Equal(new[] { "a" }, leagues.Keys);
	}

	// A scene object under the parent, with each UI field of the component (buttons, toggles, texts, ...) on a child of its
	// own; panel fields are prefabs, set apart. Made inactive when its parent is none.
	private static T Add<T>(Transform parent, string name = null) where T : Component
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

	// The escape menu as a scene holds it, waiting inactive on its canvas; GameDatabase's options panel prefab with its
	// pages (audio with a music slider, graphics with its resolution list, game, dev) and the guide panel prefab.
	private static EscapeMenu BuildEscapeMenu(Transform parent)
	{
		var prefabs = Add<RectTransform>(null, "Prefabs");
		var options = Add<OptionsPanel>(prefabs);
		var audio = Add<OptionsAudioPanel>(options.transform);
		var music = Add<Slider>(audio.transform, "Music");
		Add<Text>(music.transform);
		audio.Settings.Add(new OptionsAudioPanel.AudioSetting { SliderObject = music.gameObject, Toggle = Add<ProxyToggle>(music.transform), AudioEnum = SettingsController.EAudio.Music });
		Add<OptionsGraphicsPanel>(options.transform).ResolutionDropdown.template = Add<Canvas>(options.transform).GetComponent<RectTransform>();
		Add<OptionsGamePanel>(options.transform);
		Add<OptionsDevPanel>(options.transform);
		GameDatabase.Instance.prefabs.OptionsPanel = options;
		var menu = Add<EscapeMenu>(parent);
		menu.gameObject.SetActive(false);
		menu.gameObject.AddComponent<Canvas>();
		menu.GuidePrefab = Add<GuidePanel>(prefabs);
		return menu;
	}

	[Fact]
	public void OptionsFromTheMainMenuEscapeMenuApplyAudioGraphicsAndGameSettingsAndKeepThemOverARestart()
	{
		Application.persistentDataPath = Path.Combine(Path.GetTempPath(), "BrisaTecCcgTests", "Options");
		if (Directory.Exists(Application.persistentDataPath))
		{
			Directory.Delete(Application.persistentDataPath, true);
		}
		var faults = new List<string>();
		Application.LogCallback onLog = (text, stack, type) => { if (type != LogType.Log && type != LogType.Warning) faults.Add(text); };
		EscapeMenu menu = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => menu = BuildEscapeMenu(new GameObject("MainMenu2").AddComponent<MainMenu2>().transform);
		Application.logMessageReceived += onLog;
		SceneManager.sceneLoaded += onLoaded;
		try
		{
			var client = new GameObject("ClientController").AddComponent<ClientController>();
			ClientController.ApplicationInitialize();
			client.SetStandAlone(true);
			client.LoadMainMenu();
			BoardTests.Step(10, () => false);

			// the main menu's menu button opens the escape menu; its options button the options panel
			menu.ToggleEscapeMenu();
			menu.Options.Instance.onClick.Invoke();
			BoardTests.Step(10, () => false);
			var options = OptionsPanel.Instance;
			options.GetComponentInChildren<OptionsAudioPanel>().Settings[0].Slider.value = 0.25f;
			options.GetComponentInChildren<OptionsGraphicsPanel>().AntiAliasingToggle.isOn = true;
			options.GetComponentInChildren<OptionsGamePanel>().DifficultyToggle.isOn = true;
			menu.Resume.Instance.onClick.Invoke();
			BoardTests.Step(60, () => false);

			Assert.False(menu.gameObject.activeSelf);
			Assert.Equal(0.25f * SettingsController.DefaultVolume, SettingsController.Instance.GetVolume(SettingsController.EAudio.Music, true), 5);
			Assert.Equal(4, QualitySettings.antiAliasing);
			Assert.Equal(GameDifficulty.Hard, client.Difficulty);
			Assert.Empty(faults);
		}
		finally
		{
			SceneManager.sceneLoaded -= onLoaded;
			Application.logMessageReceived -= onLog;
		}
		// a restart loads them again: the client its local player, the graphics and audio settings their player prefs
		EngineLoop.Reset();
		var again = new GameObject("ClientController").AddComponent<ClientController>();
		ClientController.ApplicationInitialize();
		again.SetStandAlone(true);
		QualitySettingsManager.Instance.Init();
		Assert.Equal(GameDifficulty.Hard, again.Difficulty);
		Assert.Equal(AntiAliasLevelT.MSAAx4, QualitySettingsManager.Instance.AntiAliasLevel);
		Assert.Equal(0.25f, SettingsController.Instance.GetVolume(SettingsController.EAudio.Music, false));
	}
}

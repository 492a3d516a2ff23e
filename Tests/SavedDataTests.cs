/*
 * Tests JSON persistence: older deck and player saves are parsed up to the current XVersion, and
 * field attributes decide what is written and what is checksummed. It also checks that GUIDs and
 * the two RNGs survive a write and read, and that a stand-alone story game saved during play
 * reloads with the same game. The static constructor registers the versioners once, before any
 * test here parses with PerformVersioning; each test's own constructor resets the engine loop.
 */
using System.Collections.Generic;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using Xunit;

// Saved data: saves of older versions are upgraded through the versioners that GameVersioning registers.
public class SavedDataTests
{
	/// <summary>
	/// A sample type for the attribute tests: Volume and Language are left out at their defaults
	/// (0, null); LastOpened is always written but kept out of the checksum; the private hidden is
	/// written under its field name.
	/// </summary>
	public class Options
	{
		[OmitIfDefault] public int Volume;
		[OmitIfDefault] public string Language;
		public bool Muted;
		[OmitFromChecksum] public string LastOpened;
		[SerializeToJson] private int hidden = 7;
		public int Hidden => hidden;
	}

	static SavedDataTests()
	{
		GameVersioning.Init();
	}

	/// <summary>
	/// xUnit builds a new instance for each test, so each test starts on a reset engine loop.
	/// </summary>
	public SavedDataTests()
	{
		EngineLoop.Reset();
	}

	[Fact]
	public void OldDeckSaveIsUpgradedToTheCurrentFormAndReadsBackEqual()
	{
		string v0 = "{\"XVersion\":0,\"name\":\"Fire\",\"flags\":1,\"W\":3,\"cards\":{\"924114967927450839\":{\"cardguid\":\"924114967927450839\",\"count\":2}}}";

		// The save is at version 0, so PerformVersioning must run every step up to the current
		// version before the deck is filled in.
		Assert.True(Json.Parse(v0, out Deck deck, out string error, Json.OptionFlags.PerformVersioning), error);

		Assert.Equal("Fire", deck.Name);
		Assert.Equal(DBID.Class.Deck, deck.Dbid.GetClass());
		Assert.Equal(2u, deck.GetCardCount(new GUID(924114967927450839L)));

		// Writing with WriteVersion puts the current XVersion first; parsing that output and
		// writing it again must give the same text, so a second upgrade pass changes nothing.
		string saved = Json.Write(deck, Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence);
		Assert.StartsWith("{\"XVersion\":" + XVersion.Current + ",", saved);
		Assert.True(Json.Parse(saved, out Deck again, Json.OptionFlags.PerformVersioning));
		Assert.Equal(deck.Dbid, again.Dbid);
		Assert.Equal(saved, Json.Write(again, Json.OptionFlags.WriteVersion | Json.OptionFlags.Persistence));
	}

	[Fact]
	public void FailingVersionerStepStopsTheUpgrade()
	{
		var logged = new List<string>();
		// Error logs go into the local list while the test runs, and the finally block sets the
		// override back to null for later tests.
		XDebug.LogErrorOverride = logged.Add;
		try
		{
			// CardInfoVersioner's step to v1 renames "count", which this old card lacks.
			string v0 = "{\"XVersion\":0,\"name\":\"Fire\",\"flags\":1,\"cards\":{\"1\":{\"cardguid\":\"5\"}}}";
			// The failed step makes Parse return false with a null deck, rather than a partly
			// upgraded one.
			Assert.False(Json.Parse(v0, out Deck deck, out string error, Json.OptionFlags.PerformVersioning));
			Assert.Null(deck);
			Assert.Contains("Versioning", error);
		}
		finally
		{
			XDebug.LogErrorOverride = null;
		}
	}

	[Fact]
	public void OmitIfDefaultFieldsAreLeftOutOnlyAtTheirDefault()
	{
		// Muted is written at its default because it has no OmitIfDefault attribute, and a null
		// LastOpened is still written.
		Assert.Equal("{\"Muted\":false,\"LastOpened\":null,\"hidden\":7}", Json.Write(new Options()));
		Assert.Equal("{\"Volume\":3,\"Language\":\"de\",\"Muted\":false,\"LastOpened\":null,\"hidden\":7}", Json.Write(new Options { Volume = 3, Language = "de" }));
		// A Language missing from the text stays null, and the read hidden value of 9 replaces the
		// initializer's 7.
		Assert.True(Json.Parse("{\"Volume\":3,\"hidden\":9}", out Options read));
		Assert.Equal(3, read.Volume);
		Assert.Equal(9, read.Hidden);
	}

	[Fact]
	public void ChecksumCountsSavedFieldsButNotOmitFromChecksumOnes()
	{
		// Changing only LastOpened leaves the CRC unchanged, while changing Volume from 3 to 4
		// changes it.
		uint crc = CRC32.AddObject(new Options { Volume = 3 });
		Assert.Equal(crc, CRC32.AddObject(new Options { Volume = 3, LastOpened = "today" }));
		Assert.NotEqual(crc, CRC32.AddObject(new Options { Volume = 4 }));
	}

	[Fact]
	public void GuidRoundTripsThroughTextAndJson()
	{
		var guid = new GUID(924114967927450839L);
		Assert.True(GUID.TryParse(guid.ToString(), out GUID parsed));
		Assert.Equal(guid, parsed);
		Assert.True(GUID.TryParse(guid.ToHexString(), out parsed));
		Assert.Equal(guid, parsed);
		Assert.False(GUID.TryParse("card", out _));

		var counts = new Dictionary<GUID, int> { { guid, 2 } };
		string json = Json.Write(counts);
		// A GUID used as a dictionary key is written as the text of its number.
		Assert.Equal("{\"924114967927450839\":2}", json);
		Assert.True(Json.Parse(json, out Dictionary<GUID, int> back));
		Assert.Equal(2, back[guid]);
	}

	[Fact]
	public void RngsWithTheSameSeedGiveTheSameSequenceAlsoAfterSaving()
	{
		var a = new Rng(42u);
		var b = new Rng(42u);
		var m1 = new MTRng(42u);
		var m2 = new MTRng(42u);
		for (int i = 0; i < 50; i++)
		{
			Assert.Equal(a.GenerateInt(1, 20), b.GenerateInt(1, 20));
			Assert.Equal(m1.GenerateInt(1000), m2.GenerateInt(1000));
		}
		// After 50 draws, a is written and read back; the next draw still matches, so the saved
		// form holds the current position and not just the seed.
		Assert.True(Json.Parse(Json.Write(a), out Rng saved));
		Assert.Equal(a.GenerateUint(1000000u), saved.GenerateUint(1000000u));
	}
	[Fact]
	public void StandAloneStoryGameSavedInPlayResumesFromItsSaveWithTheSameGame()
	{
		TestHost.FreshData("SavedGame");
		GameController board = null;
		UnityAction<Scene, LoadSceneMode> onLoaded = (scene, mode) => board = scene.name == "combat" ? GameController.Instance : board;
		try
		{
			var faults = TestHost.Faults(() =>
			{
				var client = TestHost.StartStandAloneClient();
				SceneManager.sceneLoaded += onLoaded;
				var mission = new GUID(913967330543814102);
				Assert.True(client.BeginStoryMission(mission, 0));
				BoardTests.Step(600, () => board != null && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				// the local player makes one move (the default AI's choice), so the game is saved after it
				BoardTests.Step(600, () => GameController.CanPerformNormalTurnActions(0) && GamePerformer.Instance.PresentationQueueEmpty);
				// The AI gets seed 0 and a 1000 budget; its best action is played as the local
				// player's single move.
				var sai = new SAIDefault(AIData.Default, board.SynchedSGame, 0, 0ul);
				sai.Think(1000, 0, CancellationToken.None);
				Assert.Null(GamePerformer.Instance.Perform(GameController.GetPlayer(0), sai.BestAction));
				BoardTests.Step(600, () => board.History.Count > 0 && GamePerformer.Instance.PresentationQueueEmpty);
				// This checksum of the live game after the move is the reference for both the save
				// and the reloaded board.
				uint checksum = board.SynchedSGame.Checksum(0);

				// each new game state is saved with the player (GameSetup.SaveFunc); the save read back holds the game
				PlayerSaveData save = PlayerSaveData.Load(client.PlayerName);
				Assert.NotNull(save.SavedGameState);
				Assert.Equal(checksum, save.SavedGameState.Checksum(0));
				Assert.Equal(board.History.Count, save.SavedGameHistory.Count);

				// the combat scene is loaded again from the saved game and its history and plays on from there
				GameController first = board;
				Assert.True(client.ReloadCombatScene(ReplayType.Live, save.SavedGameState, save.SavedGameHistory, client.AccountId));
				// The onLoaded handler replaces board when the combat scene loads again, so
				// waiting for a different instance waits for the reload.
				BoardTests.Step(600, () => board != first && board.SynchedSGame != null && board.SynchedSGame.GamePhase == GamePhaseT.Play);
				Assert.NotSame(first, board);
				Assert.Equal(checksum, board.SynchedSGame.Checksum(0));
				Assert.Equal(save.SavedGameHistory.Count, board.History.Count);
			});
			Assert.Empty(faults);
		}
		finally
		{
			// The handler is removed even if an assertion fails, so a later test's scene loads
			// cannot overwrite this test's board.
			SceneManager.sceneLoaded -= onLoaded;
		}
	}
	[Fact]
	public void OldPlayerSaveIsUpgradedOnLoadDroppingKaAndDuplicateDailyMissions()
	{
		TestHost.FreshData("OldPlayer");
		// a v26 save: Ka went at v27, a daily mission held twice is kept once since v28
		PlayerPrefs.SetString(PlayerSaveData.getSaveKey("Old"), "{\"XVersion\":26,\"Level\":3,\"Ka\":5,\"DailyMissionCollection\":{\"DailyMissions\":["
			+ "{\"Guid\":\"11\",\"CurrentValue\":2},{\"Guid\":\"11\",\"CurrentValue\":0},{\"Guid\":\"12\",\"CurrentValue\":1}]}}");

		// Load upgrades the v26 text through each later versioner before filling the save.
		PlayerSaveData save = PlayerSaveData.Load("Old");

		Assert.Equal(3, save.Level);
		Assert.Equal(0, save.Ka);
		List<SDailyMissionState> missions = save.DailyMissionCollection.DailyMissions;
		// Of the two entries for guid 11, the one with CurrentValue 2 is kept and the other is
		// dropped; 12 is untouched.
		Assert.Equal(new[] { 11ul, 12ul }, missions.ConvertAll(mission => mission.Guid.value));
		Assert.Equal(2, missions[0].CurrentValue);
		save.SaveLocal();
		// SaveLocal writes the upgraded save back under the same key, now at the current version.
		Assert.StartsWith("{\"XVersion\":" + XVersion.Current + ",", PlayerPrefs.GetString(PlayerSaveData.getSaveKey("Old")));
	}
}

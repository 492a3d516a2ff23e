using System.Collections.Generic;
using BrisaTec;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Xunit;

// Saved data (job 17): saves of older versions are upgraded through the versioners that GameVersioning registers.
public class SavedDataTests
{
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

	[Fact]
	public void OldDeckSaveIsUpgradedToTheCurrentFormAndReadsBackEqual()
	{
		string v0 = "{\"XVersion\":0,\"name\":\"Fire\",\"flags\":1,\"W\":3,\"cards\":{\"924114967927450839\":{\"cardguid\":\"924114967927450839\",\"count\":2}}}";

		Assert.True(Json.Parse(v0, out Deck deck, out string error, Json.OptionFlags.PerformVersioning), error);

		Assert.Equal("Fire", deck.Name);
		Assert.Equal(DBID.Class.Deck, deck.Dbid.GetClass());
		Assert.Equal(2u, deck.GetCardCount(new GUID(924114967927450839L)));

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
		XDebug.LogErrorOverride = logged.Add;
		try
		{
			// CardInfoVersioner's step to v1 renames "count", which this old card lacks.
			string v0 = "{\"XVersion\":0,\"name\":\"Fire\",\"flags\":1,\"cards\":{\"1\":{\"cardguid\":\"5\"}}}";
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
		Assert.Equal("{\"Muted\":false,\"LastOpened\":null,\"hidden\":7}", Json.Write(new Options()));
		Assert.Equal("{\"Volume\":3,\"Language\":\"de\",\"Muted\":false,\"LastOpened\":null,\"hidden\":7}", Json.Write(new Options { Volume = 3, Language = "de" }));
		Assert.True(Json.Parse("{\"Volume\":3,\"hidden\":9}", out Options read));
		Assert.Equal(3, read.Volume);
		Assert.Equal(9, read.Hidden);
	}

	[Fact]
	public void ChecksumCountsSavedFieldsButNotOmitFromChecksumOnes()
	{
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
		Assert.True(Json.Parse(Json.Write(a), out Rng saved));
		Assert.Equal(a.GenerateUint(1000000u), saved.GenerateUint(1000000u));
	}
}

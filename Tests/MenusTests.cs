using System.Collections.Generic;
using BrisaTec;
using BrisaTec.Ccg;
using UnityEngine;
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
}

using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The main menu's panel of the story missions: a slug for each mission of the story (complete, in progress, or not
	/// yet available), the player's current one first shown; its OK button begins the mission of the current slug, once it
	/// is available, or reads Continue and resumes the story game left in progress of that mission.
	/// </summary>
	public class StoryPanel : XBandPanel<StoryPanel>
	{
		public StorySlug StorySlugPrefab;
		public StorySlugScrollView StorySlugScrollView;
		public ProxyButton OKButton;
		private List<StorySlug> storySlugs = new List<StorySlug>();
		private bool initialized;

		private void init()
		{
			if (!initialized)
			{
				if (XDebug.Verify(StorySlugScrollView != null))
				{
					StorySlugScrollView.AutoSelectOnScroll = false;
					StorySlugScrollView.OnCurrentChanged += onCurrentScrollChanged;
					StorySlugScrollView.Init(storySlugs);
				}
				ProxyButton.VerifySetButtonClickHandler(OKButton, ClickOk);
				initialized = true;
			}
		}

		public override void Show(bool immediate = false, object param = null)
		{
			Interactable = true;
			init();
			initSlugs();
			base.Show(immediate, param);
		}

		private void initSlugs()
		{
			var client = GlobalSingleton<ClientController>.Instance;
			if (!XDebug.Verify(StorySlugScrollView != null) || !client.HasMissionState)
			{
				return;
			}
			StorySlugScrollView.Clear();
			int index = 0;
			foreach (var missionData in MTSingleton<WorldDatabase>.Instance.Missions)
			{
				if (missionData.IsParent && !missionData.Hide && !missionData.DevOnly)
				{
					var slug = StorySlugScrollView.AddSlug(StorySlugPrefab);
					if (XDebug.Verify(slug != null))
					{
						slug.Init(this, index++, missionData, client.MissionState.IsComplete(missionData.Guid), client.MissionState.IsInProgress(missionData.Guid));
					}
				}
			}
			StorySlugScrollView.Show(true);
			MissionData current = client.GetCurrentStoryMission();
			int currentIndex = current != null ? storySlugs.FindIndex(slug => slug.MissionData == current) : storySlugs.FindLastIndex(slug => slug.Available);
			if (currentIndex >= 0)
			{
				StorySlugScrollView.Select(currentIndex);
			}
			onCurrentScrollChanged();
		}

		private void onCurrentScrollChanged()
		{
			var slug = StorySlugScrollView.CurrentSlug;
			if (XDebug.Verify(OKButton != null))
			{
				OKButton.Instance.Interactable = slug != null && slug.Available;
				OKButton.Text = continues(slug) ? "Continue" : "OK";
			}
		}

		// Whether the slug's mission is that of the story game left in progress, which the server keeps to be resumed
		// (stand-alone play has no way back to one).
		private static bool continues(StorySlug slug)
		{
			var client = GlobalSingleton<ClientController>.Instance;
			return slug != null && !client.IsStandAlone && slug.MissionData == client.GetStoryGameInProgress();
		}

		private void ClickOk()
		{
			var slug = StorySlugScrollView.CurrentSlug;
			if (!XDebug.Verify(slug != null && slug.Available))
			{
				return;
			}
			MissionData missionData = slug.MissionData;
			bool resume = continues(slug);
			ShowCoinLimitWarningIfNeeded(missionData.Guid, SceneSingleton<MainMenu2>.Instance.LoadInPanelParent, continueAnyway =>
			{
				if (continueAnyway)
				{
					Interactable = false;
					if (resume)
					{
						GlobalSingleton<ClientController>.Instance.ContinueSavedGame(() => Show());
					}
					else
					{
						GlobalSingleton<ClientController>.Instance.BeginStoryMission(missionData);
					}
				}
			});
		}

		/// <summary>
		/// Warns, before a story mission, when its gold would pass today's coin limit (as a puzzle's does: the mission's
		/// gold rewards); callback(true) goes on with the mission, callback(false) gives it up.
		/// </summary>
		public static void ShowCoinLimitWarningIfNeeded(GUID mission, Transform parent, Action<bool> callback)
		{
			XDebug.Verify(mission != GUID.Invalid, "StoryPanel.ShowCoinLimitWarningIfNeeded: no mission");
			MissionData missionData = MTSingleton<WorldDatabase>.Instance.GetMission(mission);
			CoinLimitWarning.ShowIfNeeded(CoinLimitWarning.CalculateGoldRewardMax(missionData?.Rewards), parent, callback);
		}
	}
}

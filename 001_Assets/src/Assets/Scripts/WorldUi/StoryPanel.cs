using System;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The main menu's panel of the story missions.</summary>
	public class StoryPanel : XBandPanel<StoryPanel>
	{
		/// <summary>
		/// Warns, before a story mission, when the player has reached today's coin limit; callback(true) goes on with the
		/// mission, callback(false) gives it up.
		/// </summary>
		public static void ShowCoinLimitWarningIfNeeded(GUID mission, Transform parent, Action<bool> callback)
		{
			XDebug.Verify(mission != GUID.Invalid, "StoryPanel.ShowCoinLimitWarningIfNeeded: no mission");
			int coinLimit;
			bool gotAnyRewards;
			int gemRewards;
			int emblemRewards;
			int cardRewards;
			BaseGameMode.GetRewardsPreview(StandaloneSettingsHandle.Instance.ServerSettings, MatchType.Story,
				ClientController.Instance.PlayerData,
				false, out coinLimit, out gotAnyRewards, out gemRewards, out emblemRewards, out cardRewards);
			CoinLimitWarning.ShowIfNeeded(coinLimit, parent, callback);
		}
	}
}

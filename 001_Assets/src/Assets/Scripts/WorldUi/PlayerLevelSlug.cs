using UnityEngine;
using UnityEngine.UI;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{

// Because there are so many of these, Player Profile has been modified to reuse slugs instead of creating a ton of game objects.
// PlayerProfile runs the ReconfigureRuntimeRewardSlugs function to reset the slugs when opening the panel.
// When SetData is being ran, it's actually superseding many of the functions from BaseRewardSlug.SetData for a very different purpose.
public class PlayerLevelSlug : BaseRewardSlug
{
	PlayerLevelData levelData;
	public PlayerLevelData LevelData { get { return levelData; } }

	// This won't be called by "true" SetData from the Base in this particular child class.
	// This is only called by PlayerProfile Refresh at the moment.
	public void SetData( PlayerProfileDetailsPanel panel, int index, PlayerLevelData data )
	{
		if( !XDebug.Verify(panel != null && data != null && GlobalSingleton<ClientController>.IsInstantiated) )
			return;

		levelData = data;

		int rewardLevel = data.Level;
		int currentLevel = panel.Level;
		var claimedLevelRewards = GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards;

		UnityEngine.Color backgroundColor = (rewardLevel % 2) == 1 ? panel.PlayerLevelSlugBackground0 : panel.PlayerLevelSlugBackground1;
		UnityEngine.Color rewardBackgroundColor = (rewardLevel % 2) == 1 ? panel.PlayerLevelSlugRewardSocket0 : panel.PlayerLevelSlugRewardSocket1;

		init( panel, index, backgroundColor, data.Rewards, rewardLevel, rewardBackgroundColor,
				currentLevel, claimedLevelRewards );
	}
	protected override void updateProgress( int curLevel )
	{
		PlayerLevelData data = LevelData;

		if( !XDebug.Verify(data != null) )
			return;

		if( curLevel > 0 && RewardLevel == ( curLevel + 1 ) )
		{
			if( XDebug.Verify(ProgressBar != null) && RewardLevel < WorldDatabase.Instance.MaxPlayerLevel )
			{
				ProgressBar.gameObject.SetActive( true );
				int lastLevelXP = WorldDatabase.Instance.GetPlayerLevelData(curLevel).Experience;
				int nextLevelXP = data.Experience;
				int currentXP   = GlobalSingleton<ClientController>.Instance.Experience;

				int maxXP = nextLevelXP - lastLevelXP;
				int curXP = (currentXP - lastLevelXP).Clamp( 0, maxXP );

				ProgressBar.MaximumValue = maxXP;
				ProgressBar.CurrentValue = curXP;
			}
		}
		else if( XDebug.Verify(XP != null) )
		{
			XP.gameObject.SetActive( true );
			XP.text = Localization.GetFormatted( "PlayerLevelSlugXP", Localization.GetFormattedNumber( data.Experience ) );
		}
	}

	protected override void onClickClaim()
	{
		if( !XDebug.Verify(panel != null) )
			return;

		if( !XDebug.Verify(GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards == null || !GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards.Get( RewardLevel )) )
			return;

		panel.Interactable = false;

		int goldMax = 0;
		var playerLevelData = WorldDatabase.Instance.GetPlayerLevelData( RewardLevel );
		if( playerLevelData != null )
		{
			goldMax = CoinLimitWarning.CalculateGoldRewardMax( playerLevelData.Rewards );
		}

		CoinLimitWarning.ShowIfNeeded( goldMax, MainMenu2.Instance?.LoadInPanelParent, (bool continueAnyway) => {
			if ( continueAnyway )
			{
				var htmid = GlobalSingleton<ClientController>.Instance.RegisterMessageHandler( panel, onClaimRewardResponse );
				var request = new LevelUpRewardClaim_ClFe( htmid, RewardLevel );

				GlobalSingleton<ClientController>.Instance.Send( request );
			}
			else
			{
				panel.Interactable = true;
			}
		});
	}

	private void onClaimRewardResponse( NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext )
	{
		var message = untypedMessage as LevelUpRewardClaim_FeCl;

		if( !XDebug.Verify(message != null && message.Rewards != null) )
		{
			panel.Interactable = true;
			return;
		}

		int maxPlayerLevel = WorldDatabase.Instance.MaxPlayerLevel+1;

		if( GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards == null )
			GlobalSingleton<ClientController>.Instance.PlayerData.ClaimedLevelRewards = new BitSet( maxPlayerLevel );
		else
			GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards.Resize( maxPlayerLevel );

		GlobalSingleton<ClientController>.Instance.ClaimedLevelRewards.Set( RewardLevel );

		RewardsController.Instantiate( null, message.Rewards, onShownRewards );
		GlobalSingleton<ClientController>.Instance.ApplyRewards( message.Rewards, MatchType.None, true );

		SceneSingleton<RewardsController>.Instance.Show();
	}
}

} // namespace BrisaTec.Ccg

/*
 * Fills one row of the Maat reward track in the profile panel and handles claiming that row.
 * SetData stores the level's data and passes alternating colors, the rewards, the player's current
 * level and the claimed set to the base init. updateProgress shows either a progress bar toward
 * this level or its Maat threshold. Clicking claim checks the claimed bit, may show a gold limit
 * warning, then sends a claim request. onClaimRewardResponse records the claim locally and shows
 * the rewards.
 */
using BrisaTec.Util;
using BrisaTec.Ccg;
using UnityEngine;
using System;
using ENetMessage = BrisaTec.Ccg.EMessage;

namespace BrisaTec.Ccg
{
	public class MaatRewardSlug : BaseRewardSlug
	{
		public PlayerMaatData Data
		{
			get { return data; }
		}
		public void SetData( PlayerProfileDetailsPanel panel, int index, PlayerMaatData data )
		{
			if( !XDebug.Verify( panel != null && data != null && GlobalSingleton< ClientController >.IsInstantiated ) )
			{
				return;
			}

			this.data = data;

			// Set up various fields
			int rewardLevel = data.Index;
			int currentLevel = GlobalSingleton< ClientController >.Instance.MaatIndex;
			BitSet currentRewards = GlobalSingleton< ClientController >.Instance.ClaimedMaatRewards;
			// Odd levels use the 0 colors and even levels the 1 colors, so neighbouring rows
			// alternate.
			Color background = ( rewardLevel % 2 == 1 ) ? panel.MaatRewardSlugBackground0 : panel.MaatRewardSlugBackground1;
			Color socket = ( rewardLevel % 2 == 1 ) ? panel.MaatRewardSlugRewardSocket0 : panel.MaatRewardSlugRewardSocket1;

			init( panel, index, background, data.Rewards, rewardLevel, socket, currentLevel, currentRewards );
		}
		// --------------------------------------------------------------------------------
		// Private.

		private PlayerMaatData data;

		protected override void updateProgress( int curLevel )
		{
			PlayerMaatData myData = Data;
			if( !XDebug.Verify( myData != null ) )
			{
				return;
			}

			// Only the row for the next level to reach gets a bar, and never while the player is
			// at level 0. Example: a threshold of 100 at the current level and 250 at this one,
			// with 180 Maat, gives a bar of 80 out of 150; with 90 Maat the value clamps to 0.
			if( curLevel > 0 && RewardLevel == curLevel + 1 )
			{
				if( XDebug.Verify( ProgressBar != null ) )
				{
					// The top level shows neither the bar nor the XP text, because this branch has
					// already been taken.
					if( RewardLevel < WorldDatabase.Instance.MaxMaatIndex )
					{
						ProgressBar.gameObject.SetActive( true );
						int prevMaat = WorldDatabase.Instance.GetPlayerMaatData( curLevel ).Maat;
						int nextMaat = myData.Maat;
						int curMaat = GlobalSingleton< ClientController >.Instance.Maat;
						int maxXP = ( nextMaat - prevMaat );
						int curXP = (curMaat - prevMaat);
						curXP = Mathf.Clamp( curXP, 0, maxXP );
						ProgressBar.MaximumValue = maxXP;
						ProgressBar.CurrentValue = curXP;
					}
				}
			}
			else if( XDebug.Verify( XP != null ) )
			{
				XP.gameObject.SetActive( true );
				XP.text = Localization.GetFormatted( "MaatRewardSlugXP", Localization.GetFormattedNumber( myData.Maat ) );
			}
		}

		protected override void onClickClaim()
		{
			if( !XDebug.Verify( panel != null ) )
			{
				return;
			}

			// Check claimed state.
			BitSet claimedRewards = GlobalSingleton< ClientController >.Instance.ClaimedMaatRewards;
			// A null claimed set counts as nothing claimed; a bit that is already set stops the
			// claim.
			if( !XDebug.Verify( claimedRewards == null || (! claimedRewards.Get( RewardLevel ) ) ) )
			{
				return;
			}
			// The panel stays locked while the warning and the server round trip are pending; it
			// is unlocked again on decline, on an error reply or on an unusable reply.
			panel.Interactable = false;

			// Check gold values and prompt user if we would go beyond the limit.
			int goldReward = 0;
			PlayerMaatData maatData = WorldDatabase.Instance.GetPlayerMaatData( RewardLevel );
			if (maatData != null)
            {
				goldReward = CoinLimitWarning.CalculateGoldRewardMax( maatData.Rewards );
            }
			CoinLimitWarning.ShowIfNeeded( goldReward, ( SceneSingleton< MainMenu2 >.Instance?.LoadInPanelParent ), ( bool continueAnyway ) =>
			{
				if( continueAnyway )
				{
					// The handler is registered against the panel, and its id travels with the
					// request so the reply reaches onClaimRewardResponse.
					ulong messageHandlerId = GlobalSingleton< ClientController >.Instance.RegisterMessageHandler( panel, onClaimRewardResponse );
					GlobalSingleton<ClientController>.Instance.Send(new MaatRewardClaim_ClFe(messageHandlerId, RewardLevel));
				}
				else
				{
					panel.Interactable = true;
				}
			});
		}

		private void onClaimRewardResponse( NetMessage untypedMessage, ResponseTable.CallbackContext callbackContext )
		{
			if( untypedMessage.EMessage == ENetMessage.Error )
			{
				ErrorMessage errorMessage = untypedMessage as ErrorMessage;
				XDebug.LogWarning( "onClaimRewardResponse - Error from server " + ( errorMessage != null ? errorMessage.Error : "<not error message type>" ) );
				panel.Interactable = true;
			}
			else
			{
				MaatRewardClaim_FeCl rewardResponseMessage = untypedMessage as MaatRewardClaim_FeCl;
				if( !XDebug.Verify( rewardResponseMessage != null && rewardResponseMessage.Rewards != null ) )
				{
					panel.Interactable = true;
					return;
				}

				// The claimed set is created or resized to hold every index from 0 to MaxMaatIndex
				// before this level's bit is set.
				int numMaatRewards = WorldDatabase.Instance.MaxMaatIndex + 1;
				if( GlobalSingleton< ClientController >.Instance.ClaimedMaatRewards == null )
				{
					GlobalSingleton< ClientController >.Instance.PlayerData.ClaimedMaatRewards = new BitSet( numMaatRewards );
				}
				else
				{
					GlobalSingleton< ClientController >.Instance.PlayerData.ClaimedMaatRewards.Resize( numMaatRewards );
				}
				GlobalSingleton< ClientController >.Instance.ClaimedMaatRewards.Set( RewardLevel );

				// Show the rewards
				RewardsController.Instantiate( null, rewardResponseMessage.Rewards, onShownRewards );
				GlobalSingleton< ClientController >.Instance.ApplyRewards( rewardResponseMessage.Rewards, MatchType.None, fromServer: true );

				SceneSingleton< RewardsController >.Instance.Show();
			}
		}
	}
}

/*
 * Shows a modal warning when a gold gain would push the player's gold above 50000, unless the
 * player has chosen to hide it until a stored time. ShowIfNeeded reads that hide-until time from
 * PlayerPrefs and then either creates the panel (Init, then Show) or calls the callback at once
 * with true. The first button click or modal dismissal saves a new hide-until time if a toggle is
 * on, hides the panel, reports the choice to the callback and clears the modal state. Static
 * helpers estimate the most gold a loot table or a reward set can grant.
 */
namespace BrisaTec.Ccg
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using UnityEngine;
	using UnityEngine.UI;
	using BrisaTec;
	using BrisaTec.Util;
	
	
	public class CoinLimitWarning : XPanel
	{
		#region Fields
		public ProxyToggle HideForDaysToggle;
		public ProxyToggle HideForeverToggle;
		public ProxyButton OkayButton;
		public ProxyButton CancelButton;
		public Text Text;
		
		
		private Action<bool> Callback; // may be null
		private bool IsDismissed;
		
		private const string PlayerPrefsHideKey = "CoinLimitWarningHide";
		#endregion Fields
		
		
		#region PlayerPrefs
		public static void ShowIfNeeded(int goldDelta, Transform parent, Action<bool> callback)
		{
			var currentTimeStr = PlayerPrefs.GetString(PlayerPrefsHideKey);
			var currentTime = DateTime.MinValue;
			long millis;
			
			// A missing or unparsable value leaves currentTime at DateTime.MinValue, so the
			// warning is not suppressed.
			if (currentTimeStr != null) if (long.TryParse(currentTimeStr, out millis))
				currentTime = XTime.TimestampMillisecondsToDateTime(millis);
			
			// For example, with 49000 gold a delta of 2000 gives 51000 and shows the panel, while
			// a delta of 1000 gives exactly 50000 and skips it.
			if (DateTime.UtcNow > currentTime
			 && ClientController.Instance.PlayerData.Gold + goldDelta > 50000) // only if it would exceed the max
			{
				var instance = Instantiate(GameDatabase.Instance.prefabs.CoinLimitWarning, parent);
				instance.Init(callback);
				instance.Show();
			}
			else if (callback != null)
			{
				// Skipping the warning reports true, the same as pressing okay.
				callback(true);
			}
		}
		
		private void Init(Action<bool> callback)
		{
			Callback = callback;
			
			if (XDebug.Verify(Text != null))
			{
				// The player's gold below the cap selects the plain text; gold at or above it
				// selects the Max variant. Both are formatted with the current gold and the cap.
				var key = ClientController.Instance.PlayerData.Gold < 50000
					? "CoinLimitWarningText"
					: "CoinLimitWarningTextMax";
				Text.text = Localization.GetFormatted(key,
					Localization.GetFormattedNumber(ClientController.Instance.PlayerData.Gold),
					Localization.GetFormattedNumber(50000L));
			}
			
			ProxyButton.VerifySetButtonClickHandler(OkayButton, OnOkayClicked);
			ProxyButton.VerifySetButtonClickHandler(CancelButton, OnCancelClicked);
		}
		#endregion PlayerPrefs
		
		
		public override void Show(bool immediate = false)
		{
			base.Show(immediate);
			// OnCancelClicked is passed as the dismiss action, so closing the modal from elsewhere
			// counts as a cancel.
			ModalStates.Instance.Set(ModalState.CointLimitWarning, this, OnCancelClicked);
		}
		
		
		#region Options
		private void OnOkayClicked()
		{
			OnOptionClicked(true);
		}
		
		private void OnCancelClicked()
		{
			OnOptionClicked(false);
		}
		
		private void OnOptionClicked(bool isOkay)
		{
			// Buttons and modal dismissal can both call this, and only the first call takes
			// effect.
			if (!IsDismissed)
			{
				IsDismissed = true;
				// If both toggles are on, the three-day hide wins over the 36500-day one.
				if (HideForDaysToggle.isOn)
				{
					PlayerPrefs.SetString(PlayerPrefsHideKey, XTime.ToTimestampMilliseconds(DateTime.UtcNow + TimeSpan.FromDays(3)).ToString());
				}
				else if (HideForeverToggle.isOn)
				{
					PlayerPrefs.SetString(PlayerPrefsHideKey, XTime.ToTimestampMilliseconds(DateTime.UtcNow + TimeSpan.FromDays(36500)).ToString());
				}
				
				Hide();
				if (Callback != null)
				{
					Callback(isOkay);
				}
				ModalStates.Instance.Clear(ModalState.CointLimitWarning, this);
			}
		}
		#endregion Options
		
		
		#region Utility
		public static void ClearPreferences()
		{
			PlayerPrefs.DeleteKey(PlayerPrefsHideKey);
		}
		
		/// <summary>
		/// Utility to estimate how much gold a loot table might give the player.
		/// </summary>
		public static int CalculateGoldRewardMax(LootTable lootTable)
		{
			return CalculateGoldRewardMax(lootTable, DateTime.UtcNow, new HashSet<LootTable>());
		}
		
		private static int CalculateGoldRewardMax(LootTable lootTable, DateTime now, HashSet<LootTable> seen)
		{
			int coins = 0;
			
			// If the table was already in seen, nothing is counted and 0 is returned.
			if (XDebug.Verify(seen.Add(lootTable)))
			{
				if (lootTable.PickAllEntries != null)
				{
					foreach (var entry in lootTable.PickAllEntries)
					{
						// An entry counts only when now lies strictly inside its date range and
						// its Guid is gold.
						if (now > entry.DateBegin && now < entry.DateEnd
						 && entry.Guid == Item.Gold)
						{
							// Every pick-all entry is granted, so their maxima add up. For
							// example, 100 and 200 give 300.
							coins += entry.QuantityMax;
						}
					}
				}
				
				if (lootTable.PickOneEntries != null)
				{
					var tmp = 0;
					foreach (var entry in lootTable.PickOneEntries)
					{
						if (now > entry.DateBegin && now < entry.DateEnd
						 && entry.Guid == Item.Gold)
						{
							// Only one pick-one entry is granted, so the largest maximum is used.
							// For example, 50 and 80 give 80, which makes the total 380 with the
							// pick-all entries above.
							tmp = XMath.Max(tmp, entry.QuantityMax);
						}
					}
					coins += tmp;
				}
			}
			
			return coins;
		}
		
		public static int CalculateGoldRewardMax(Rewards rewards)
		{
			int coins = 0;
			// Null rewards give 0; otherwise the iValue of every Gold reward is summed.
			if (rewards != null)
			foreach (var reward in rewards.rewards)
			{
				if (reward.type == Rewards.Type.Gold)
				{
					coins += reward.value.iValue;
				}
			}
			return coins;
		}
		#endregion Utility
	}
}

/*
 * Shows the brawl info window. Show enables input, sets the single action button to start or
 * continue a brawl, hides the cancel button and fills the rules text from a rewards preview for
 * the brawl match type. Starting and continuing both pass through ShowCoinLimitWarningIfNeeded,
 * which computes the same preview and hands its coin limit to CoinLimitWarning. The brawl action
 * runs only if the callback reports continueAnyway as true.
 */
using BrisaTec.Util;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Brawl info window with a "PLAY" button. Brawl is single player short game similar to proving grounds.
    /// </summary>
    public class BrawlPanel : XBandPanel<BrawlPanel>
    {
        public ProxyButton OkButton;    // play
        public ProxyButton CancelButton;    // not used
        public Text Rules;

        public override void Show(bool immediate = false, object param = null)
        {
            base.Show(immediate, param);
            Interactable = true;
            initPlayButton();
            CancelButton.SetGameObjectActive(false);    // for now there is only "play" button
            updateRulesText();
        }

        /// <summary>
        /// Sets the Rules text in the info panel.
        /// </summary>
        private void updateRulesText()
        {
            if (XDebug.Verify(Rules != null))
            {
                var gameSettings = StandaloneSettingsHandle.Instance.ServerSettings.GameSettings;

                int coinLimit;
                bool gotAnyRewards;
                int gemRewards;
                int emblemRewards;
                int cardRewards;
                BaseGameMode.GetRewardsPreview(StandaloneSettingsHandle.Instance.ServerSettings, MatchType.Brawl, 
                    ClientController.Instance.PlayerData,
                    true, out coinLimit, out gotAnyRewards, out gemRewards, out emblemRewards, out cardRewards);
                var uiData = GameDatabase.UiData;
                // The coin amount is highlighted when the preview reports any rewards and dimmed
                // otherwise.
                Color32 coinRewardColor = gotAnyRewards ? uiData.UiCostHighlightColor : uiData.UiCostLowlightColor;

                // The emblem line appears only for a positive emblem count.
                string emblemRewardString = emblemRewards > 0
                    ? Localization.GetFormatted("RulesEmblem20", emblemRewards)
                    : "";
                // The card line is dropped only for a negative count, so a count of zero still
                // produces it.
                string singleCardRewardString = cardRewards >= 0
                    ? Localization.GetFormatted("RulesSingleCard20", cardRewards, gameSettings.DailyWinRewards)
                    : "";

                Rules.text = Localization.GetFormatted("Brawl_Description", gemRewards, coinLimit, coinRewardColor.ToHtmlColorString(), emblemRewardString, singleCardRewardString);
            }
        }
        
        /// <summary>
        /// Sets up OK button. When brawl is in progress, it is set to "CONTINUE" text.
        /// </summary>
        private void initPlayButton()
        {
            if (XDebug.Verify(OkButton != null))
            {
                // Label and handler follow whether a brawl is in progress, so each Show picks the
                // matching action.
                if (ClientController.Instance.BrawlGameInProgress)
                {
                    OkButton.SetButtonClickHandler(continueBrawl);
                    OkButton.Text = "Continue";
                }
                else
                {
                    OkButton.SetButtonClickHandler(startBrawl);
                    OkButton.Text = "PLAY";
                }
            }
        }

        private void startBrawl()
        {
            ShowCoinLimitWarningIfNeeded(MainMenu2.Instance.LoadInPanelParent, continueAnyway =>
            {
                if (continueAnyway)
                {
                    // Input is turned off before the brawl begins, so no further clicks reach the
                    // panel while it starts.
                    Interactable = false;
                    ClientController.Instance.BeginSinglePlayerBrawl();
                }
            });
        }

        private void continueBrawl()
        {
            ShowCoinLimitWarningIfNeeded(MainMenu2.Instance.LoadInPanelParent, continueAnyway =>
            {
                if (continueAnyway)
                {
                    Interactable = false;
                    // After the saved game call completes, initPlayButton runs again so the label
                    // and handler match whether a brawl is still in progress.
                    ClientController.Instance.ContinueSavedGame(() => initPlayButton());
                }
            });
        }

        /// <summary>
        /// Recomputes the rewards preview instead of reusing the one from the rules text, and uses
        /// only its coin limit.
        /// </summary>
        public static void ShowCoinLimitWarningIfNeeded(Transform parent, Action<bool> callback)
        {
            int coinLimit;
            bool gotAnyRewards;
            int gemRewards;
            int emblemRewards;
            int cardRewards;
            BaseGameMode.GetRewardsPreview(StandaloneSettingsHandle.Instance.ServerSettings, MatchType.Brawl, 
                ClientController.Instance.PlayerData, 
                true, out coinLimit, out gotAnyRewards, out gemRewards, out emblemRewards, out cardRewards);
            CoinLimitWarning.ShowIfNeeded(coinLimit, parent, callback);
        }
    }
}

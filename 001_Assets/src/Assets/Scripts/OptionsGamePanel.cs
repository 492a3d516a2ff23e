/*
 * Mirrors player settings stored on ClientController.Instance into the panel's toggles each time
 * it is shown, and writes every toggle change straight back to those settings. Show resyncs each
 * toggle from current values, so changes made elsewhere appear the next time the panel opens. The
 * two reset buttons each open a GameDialog. The button stays disabled until a dialog choice
 * completes and re-enables it. Resetting in-progress games calls back into ClientController and
 * shows a short success message.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	// panel to display game difficult and game mode options
	public class OptionsGamePanel : XPanel
	{
		/// <summary>
		/// Each toggle field mirrors one ClientController setting. Every use is guarded by
		/// XDebug.Verify, so an unassigned field skips its row instead of stopping Show.
		/// </summary>
		public ProxyToggle DifficultyToggle;
		public ProxyToggle QModeToggle;
		public ProxyToggle VerticalDeckEditorToggle;
		public ProxyToggle DisplayFeaturedDecksToggle;
		public ProxyToggle SmoothScrollToggle;
		public ProxyToggle ScreenShakeToggle;
		public ProxyToggle LeftToRightHandToggle;
		public ProxyButton ResetGamesButton;
		public ProxyButton ResetWarningsButton;

		// component overrides

		protected override void Awake()
		{
			base.Awake();
		}
		
		// public methods

		public override void Show(bool immediate = false)
		{
			base.Show(immediate);

			// For each toggle the handler is cleared, isOn and interactable are set, and then the
			// handler is registered, so the stored value is not sent back as if the user had
			// changed it.
			if (XDebug.Verify(DifficultyToggle != null))
			{
				DifficultyToggle.SetValueChanged(null);
				// Checked means Hard; any other difficulty shows unchecked.
				DifficultyToggle.isOn = (ClientController.Instance.Difficulty == GameDifficulty.Hard);
				DifficultyToggle.interactable = true;
				DifficultyToggle.SetValueChanged(onDifficultyChanged);
			}
			
			if (XDebug.Verify(QModeToggle != null))
			{				
				bool toggleActive = ClientController.Instance.QModeAvailable;
				bool isOn = ClientController.Instance.QModeEnabled;
				// When QModeAvailable is false the toggle is hidden and left untouched, keeping
				// whatever value and handler it had.
				QModeToggle.gameObject.SetActive(toggleActive);
				if (toggleActive)
				{
					QModeToggle.SetValueChanged(null);
					QModeToggle.isOn = isOn;
					QModeToggle.interactable = true;
					QModeToggle.SetValueChanged(onQModeChanged);
				}
			}

			if (XDebug.Verify(LeftToRightHandToggle != null))
			{
				LeftToRightHandToggle.SetValueChanged(null);
				LeftToRightHandToggle.isOn = ClientController.Instance.AutoArrangeHand;
				LeftToRightHandToggle.interactable = true;
				LeftToRightHandToggle.SetValueChanged(onLeftToRightHandChanged);
			}
			
			if (XDebug.Verify(VerticalDeckEditorToggle != null))
			{
				VerticalDeckEditorToggle.SetValueChanged(null);
				VerticalDeckEditorToggle.isOn = ClientController.Instance.VerticalDeckEditor;
				VerticalDeckEditorToggle.interactable = true;
				VerticalDeckEditorToggle.SetValueChanged(onVerticalDeckEditorChanged);
			}

			if (XDebug.Verify(DisplayFeaturedDecksToggle != null))
			{
				DisplayFeaturedDecksToggle.SetValueChanged(null);
				DisplayFeaturedDecksToggle.isOn = ClientController.Instance.DisplayFeaturedDecks;
				DisplayFeaturedDecksToggle.interactable = true;
				// Written inline; unlike the other handlers it uses the callback value instead of
				// rereading isOn.
				DisplayFeaturedDecksToggle.SetValueChanged((value) =>
					ClientController.Instance.DisplayFeaturedDecks = value);
			}
			
			if (XDebug.Verify(SmoothScrollToggle != null))
			{
				SmoothScrollToggle.SetValueChanged(null);
				SmoothScrollToggle.isOn = ClientController.Instance.SmoothScroll;
				SmoothScrollToggle.interactable = true;
				SmoothScrollToggle.SetValueChanged(onSmoothScrollChanged);
			}
			
			if (XDebug.Verify(ScreenShakeToggle != null))
			{
				ScreenShakeToggle.SetValueChanged(null);
				ScreenShakeToggle.isOn = ClientController.Instance.ScreenShake;
				ScreenShakeToggle.interactable = true;
				ScreenShakeToggle.SetValueChanged(onScreenShakeChanged);
			}

			ProxyButton.VerifySetButtonClickHandler(ResetGamesButton, onClickResetGamesButton);
			ProxyButton.VerifySetButtonClickHandler(ResetWarningsButton, resetWarnings);
			// Resetting games is offered only while a MainMenu2 scene singleton exists; elsewhere
			// the button shows but is disabled.
			ProxyButton.VerifySetButtonInteractable(ResetGamesButton, SceneSingleton<MainMenu2>.IsInstantiated);
		}

		public override void Hide(bool immediate = false)
		{
			applySettings();
			base.Hide(immediate);
		}
		
		// private methods

		private void onDifficultyChanged(bool value)
		{
			if (XDebug.Verify(DifficultyToggle != null))
			{
				// Reads isOn rather than the value argument; checked maps to Hard and unchecked to
				// Normal.
				ClientController.Instance.SetDifficulty(DifficultyToggle.isOn ? GameDifficulty.Hard : GameDifficulty.Normal);
			}
		}

		private void onQModeChanged(bool value)
		{
			if (XDebug.Verify(QModeToggle != null))
			{
				ClientController.Instance.QModeEnabled = QModeToggle.isOn;
			}
		}

		private void onLeftToRightHandChanged(bool value)
		{
			if (XDebug.Verify(LeftToRightHandToggle != null))
			{
				ClientController.Instance.AutoArrangeHand = LeftToRightHandToggle.isOn;

				// During a match the front player's hand is re-laid without animation so the new
				// arrangement shows at once; otherwise only the setting is stored.
				if (SceneSingleton<GameController>.IsInstantiated)
				{
					Player player = SceneSingleton<GameController>.Instance.FrontPlayer;
					if (XDebug.Verify(player != null))
					{
						BaseHand hand = player.Hand;
						if (XDebug.Verify(hand != null))						
							hand.AdjustCardPositions(animate: false);
					}
				}
			}
		}

		private void onVerticalDeckEditorChanged(bool value)
		{
			if (XDebug.Verify(VerticalDeckEditorToggle != null))
			{
				ClientController.Instance.VerticalDeckEditor = VerticalDeckEditorToggle.isOn;
			}
		}
		
		private void onSmoothScrollChanged(bool value)
		{
			if (XDebug.Verify(SmoothScrollToggle != null))
			{
				ClientController.Instance.SmoothScroll = SmoothScrollToggle.isOn;
			}
		}

		private void onScreenShakeChanged(bool value)
		{
			if (XDebug.Verify(ScreenShakeToggle != null))
			{
				ClientController.Instance.ScreenShake = ScreenShakeToggle.isOn;
			}
		}

		private void onClickResetGamesButton()
		{
			// The button stays disabled until OK's reset finishes or Cancel is chosen, so repeated
			// clicks cannot stack dialogs.
			ResetGamesButton.Instance.interactable = false;
			GameDialog.Show(Localization.Get("ResetGamesDialogMessage"), Localization.Get("OK"), (tok) => onClickResetGamesOk(tok), Localization.Get("Cancel"), (tok) => onClickResetGamesCancel(tok));
		}

		private void onClickResetGamesOk(int token)
		{
			// The callback runs when ResetInProgressGames reports back. It shows a success message
			// that dismisses after one second, closes the confirm dialog by its token, and
			// re-enables the button. If the callback never runs, the button stays disabled.
			ClientController.Instance.ResetInProgressGames(this, () =>
			{
				GameDialog.Show(Localization.Get("Success"), fAutoDismissSeconds: 1);
				GameDialog.Hide(token);
				ResetGamesButton.Instance.interactable = true;
			});
		}

		private void onClickResetGamesCancel(int token)
		{
			GameDialog.Hide(token);
			ResetGamesButton.Instance.interactable = true;
		}

		void resetWarnings()
		{
			// Only an OK choice is offered. It closes the dialog, clears CoinLimitWarning
			// preferences and re-enables the button.
			ResetWarningsButton.Instance.interactable = false;
			GameDialog.Show(Localization.Get("Reset"), Localization.Get("OK"), (tok) => {
				GameDialog.Hide(tok);
				CoinLimitWarning.ClearPreferences();
				ResetWarningsButton.Instance.interactable = true;
			});
		}

		private void applySettings()
		{
		}
	}
}

using System;
using BrisaTec.Util;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The main menu's modal panel while the client waits (signing in, registering, linking an account): a text and a
	/// cancel button. Closed is raised when it closes, canceled by the player or popped by the waiting code; its modal
	/// state ends with it.
	/// </summary>
	public class CancelModalPanel : XBandPanel<CancelModalPanel>
	{
		public Text MessageText;
		public Button CancelButton;

		public event EventHandler<CancelModalPanelClosedEventArgs> Closed;

		public override void Show(bool immediate = false, object param = null)
		{
			if (MessageText != null)
			{
				MessageText.text = param as string ?? string.Empty;
			}
			if (CancelButton != null)
			{
				CancelButton.onClick.RemoveListener(cancel);
				CancelButton.onClick.AddListener(cancel);
			}
			base.Show(immediate, param);
		}

		public override void Hide(bool immediate = false)
		{
			bool wasShown = !PanelHidden;
			base.Hide(immediate);
			if (wasShown)
			{
				// the wait is over: its modal state (MainMenu2.ShowCancelModalPanel) ends with the panel
				ModalStates.Instance.Clear(ModalState.CancelModalPanel);
				Closed?.Invoke(this, new CancelModalPanelClosedEventArgs());
			}
		}

		private void cancel()
		{
			SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.CancelModalPanel, true, false);
		}
	}
}

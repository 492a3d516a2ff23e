using System;
using System.Threading;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The panel that the profile's ObvaBex button opens: the email and password of a website account registered for the
	/// player's (guest) account and linked to it (ClientController.LinkRegisterRhinoAccount), while the cancel panel waits.
	/// Once linked, the profile shows again, its button reading as linked; a dialog tells the link or its refusal.
	/// </summary>
	public class LinkRegisterRhinoAccountPanel : XPanel
	{
		public ProxyInputField EmailInputField;
		public ProxyInputField PasswordInputField;
		public ProxyButton LinkButton;

		protected override void Start()
		{
			base.Start();
			ProxyButton.VerifySetButtonClickHandler(LinkButton, onLinkButtonClicked);
		}

		private void onLinkButtonClicked()
		{
			var cancel = new CancellationTokenSource();
			MainMenu2.Instance.ShowCancelModalPanel(Localization.Get("MainMenu_AccountLinking"), true);
			EventHandler<CancelModalPanelClosedEventArgs> onClosed = null;
			onClosed = (sender, args) =>
			{
				CancelModalPanel.Instance.Closed -= onClosed;
				cancel.Cancel();
			};
			CancelModalPanel.Instance.Closed += onClosed;
			ClientController.Instance.LinkRegisterRhinoAccount(EmailInputField.Text, PasswordInputField.Text, cancel.Token, error =>
			{
				if (cancel.IsCancellationRequested)
				{
					return;
				}
				MainMenu2.Instance.PopPanel(EPanel.CancelModalPanel, true, false);
				if (error == null)
				{
					MainMenu2.Instance.PopPanel(EPanel.LinkRegisterRhinoAccountPanel, true, false);
				}
				GameDialog.ShowOk(Localization.Get(error ?? "MainMenu_AccountLinked"));
			});
		}
	}
}

/*
 * Hover control for a guest account that is waiting for email verification. Pointer enter and exit
 * open and close a subpanel through the lerp toggle. The subpanel shows instructions naming the
 * player's email, with buttons to resend the verification email or open the change-email panel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class GuestAccountRegisterPendingButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
	{
		public XButton ResendEmailButton;
		public XButton ChangeEmailButton;

		public LerpToggleBase SubpanelLerpToggle;

		public Text Instructions;

		public RectTransform PointerZone;
		
		private void Start()
		{
			if (XDebug.Verify(ResendEmailButton != null))
			{
				ResendEmailButton.SetClickAction(OnResendEmailButtonClicked);
			}

			if (XDebug.Verify(ChangeEmailButton != null))
			{
				ChangeEmailButton.SetClickAction(OnChangeEmailButtonClicked);
			}

			// The instructions are filled at start. OnEmailUpdated is public so the text can be
			// refreshed after the email changes.
			OnEmailUpdated();
		}

		public void OnEmailUpdated()
		{
			Instructions.text = Localization.GetFormatted("MainMenu_UnverifiedDesc", ClientController.Instance.PlayerData.Email);
		}

		private void OnResendEmailButtonClicked()
		{
			// The button stays disabled until the resend callback runs, so one request is pending
			// at a time.
			ResendEmailButton.interactable = false;

			ClientController.Instance.ResendAccountVerificationEmail(OnAccountVerificationEmailResent);
		}

		private void OnAccountVerificationEmailResent(string error)
		{
			ResendEmailButton.interactable = true;

			// A null error means success. Otherwise the error string is used as the localization
			// key. Closing the message box also closes the subpanel.
			MainMenu2.Instance.MessageBox.Show(Localization.Get(error ?? "MainMenu_VerifyEmailResent"), delegate
			{
				MainMenu2.Instance.MessageBox.Hide(0.25f);
				SubpanelLerpToggle.IsOn = false;
			});
		}

		private void OnChangeEmailButtonClicked()
		{
			MainMenu2.Instance.ChangeEmailPanel.Show();

			SubpanelLerpToggle.IsOn = false;
		}

		private void OnDestroy()
		{

		}

		//IPointerEnterHandler implementation
		public void OnPointerEnter(PointerEventData eventData)
		{
			SubpanelLerpToggle.IsOn = true;
		}

		//IPointerExitHandler implementation
		public void OnPointerExit(PointerEventData eventData)
		{
			SubpanelLerpToggle.IsOn = false;
		}
	}
}

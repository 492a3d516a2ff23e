using System;
using BrisaTec.Util;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>The main menu's message box: a text and one button, whose action the caller gives.</summary>
	public class MessageBoxPanel : XPanel
	{
		public Text MessageText;
		public Button OkButton;

		private Action onOk;

		public void Show(string text, Action onOk)
		{
			this.onOk = onOk;
			if (XDebug.Verify(MessageText != null))
			{
				MessageText.text = text;
			}
			if (OkButton != null)
			{
				OkButton.onClick.RemoveAllListeners();
				OkButton.onClick.AddListener(clickOk);
			}
			gameObject.SetActive(true);
			Show(false);
		}

		private void clickOk()
		{
			Action action = onOk;
			onOk = null;
			action?.Invoke();
		}
	}
}

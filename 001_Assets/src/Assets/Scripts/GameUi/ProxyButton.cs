using System;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Stands in a panel for the game's shared button: the XButton it shows (Instance) is the one found under this
	/// object, or one added to it. The panel sets the label, the click handler, the interactable state and the tooltip
	/// through the proxy; the static Verify* helpers do the same for a button that may be missing.
	/// </summary>
	public class ProxyButton : MonoBehaviour
	{
		/// <summary>When set, Text is a localization key.</summary>
		public bool LocalizeText;

		private XButton instance;
		private string text;

		public XButton Instance
		{
			get
			{
				if (instance == null)
				{
					RefreshProxyInstance();
				}
				return instance;
			}
		}

		public bool IsInstantiated
		{
			get { return instance != null; }
		}

		public string Text
		{
			get { return text; }
			set
			{
				text = value;
				applyText();
			}
		}

		public bool Interactable
		{
			get { return Instance.Interactable; }
			set { Instance.Interactable = value; }
		}

		public string Tooltip
		{
			get { return Instance.Tooltip; }
			set { Instance.Tooltip = value; }
		}

		public XButton.ButtonEvents Events
		{
			get { return Instance.Events; }
		}

		/// <summary>Finds (or adds) the XButton this proxy shows and puts the proxy's label on it.</summary>
		public virtual void RefreshProxyInstance()
		{
			instance = GetComponentInChildren<XButton>(true);
			if (instance == null)
			{
				instance = gameObject.AddComponent<XButton>();
			}
			if (text != null)
			{
				applyText();
			}
		}

		protected virtual void OnEnable()
		{
			if (instance == null)
			{
				RefreshProxyInstance();
			}
		}

		public void SetButtonClickHandler(UnityAction action)
		{
			Instance.SetClickAction(action);
		}

		public void SetGameObjectActive(bool active)
		{
			gameObject.SetActive(active);
		}

		private void applyText()
		{
			Text label = Instance.GetComponentInChildren<Text>(true);
			if (label != null)
			{
				label.text = LocalizeText && !string.IsNullOrEmpty(text) ? Localization.Get(text) : text;
			}
		}

		public static bool VerifySetButtonClickHandler(ProxyButton button, UnityAction action)
		{
			if (!XDebug.Verify(button != null, "ProxyButton.VerifySetButtonClickHandler: no button"))
			{
				return false;
			}
			button.SetButtonClickHandler(action);
			return true;
		}

		public static bool VerifySetButtonInteractable(ProxyButton button, bool interactable)
		{
			if (!XDebug.Verify(button != null, "ProxyButton.VerifySetButtonInteractable: no button"))
			{
				return false;
			}
			button.Interactable = interactable;
			return true;
		}

		public static bool VerifySetButtonActive(ProxyButton button, bool active)
		{
			if (!XDebug.Verify(button != null, "ProxyButton.VerifySetButtonActive: no button"))
			{
				return false;
			}
			button.gameObject.SetActive(active);
			return true;
		}

		/// <summary>Sets the label to the localized text of the key.</summary>
		public static bool VerifySetButtonText(ProxyButton button, string key)
		{
			if (!XDebug.Verify(button != null, "ProxyButton.VerifySetButtonText: no button"))
			{
				return false;
			}
			button.Text = Localization.Get(key);
			return true;
		}

		/// <summary>A click opens the url in the browser.</summary>
		public static bool VerifySetOpenUrl(ProxyButton button, string url)
		{
			return VerifySetOpenUrl(button, () => url);
		}

		/// <summary>A click opens the url that getUrl gives then (nothing if it gives none).</summary>
		public static bool VerifySetOpenUrl(ProxyButton button, Func<string> getUrl)
		{
			return VerifySetButtonClickHandler(button, () =>
			{
				string url = getUrl();
				if (!string.IsNullOrEmpty(url))
				{
					Application.OpenURL(url);
				}
			});
		}
	}
}

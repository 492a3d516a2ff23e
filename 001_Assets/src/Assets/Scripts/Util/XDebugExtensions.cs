using BrisaTec.Ccg;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>
	/// The checked setters of the UI controls as extension methods: each verifies that the control is there (logging
	/// when it is not) and then sets it; VerifyId checks that objects are there.
	/// </summary>
	public static class XDebugExtensions
	{
		/// <summary>Verifies that each object is there (not null nor destroyed), logging the position of each one that is not.</summary>
		public static bool VerifyId(params UnityEngine.Object[] objects)
		{
			bool ok = true;
			for (int i = 0; i < objects.Length; ++i)
			{
				if (objects[i] == null)
				{
					XDebug.Verify(false, "VerifyId: object {0} of {1} is missing", i + 1, objects.Length);
					ok = false;
				}
			}
			return ok;
		}

		public static bool VerifySetText(this Text text, string value)
		{
			if (!XDebug.Verify(text != null, "VerifySetText: no Text for \"{0}\"", value))
			{
				return false;
			}
			text.text = value;
			return true;
		}

		public static bool VerifySetButtonClickHandler(this ProxyButton button, UnityAction action)
		{
			return ProxyButton.VerifySetButtonClickHandler(button, action);
		}

		public static bool VerifySetButtonInteractable(this ProxyButton button, bool interactable)
		{
			return ProxyButton.VerifySetButtonInteractable(button, interactable);
		}

		public static bool VerifySetButtonActive(this ProxyButton button, bool active)
		{
			return ProxyButton.VerifySetButtonActive(button, active);
		}

		public static bool VerifySetButtonText(this ProxyButton button, string key)
		{
			return ProxyButton.VerifySetButtonText(button, key);
		}

		/// <summary>A click opens the url in the browser.</summary>
		public static bool VerifySetOpenUrl(this XButton button, string url)
		{
			return XButton.VerifySetClickAction(button, () => UnityEngine.Application.OpenURL(url));
		}

		public static bool VerifySetActive(this ProxyToggle toggle, bool active)
		{
			if (!XDebug.Verify(toggle != null, "VerifySetActive: no toggle"))
			{
				return false;
			}
			toggle.gameObject.SetActive(active);
			return true;
		}

		public static bool VerifySetInteractable(this ProxyToggle toggle, bool interactable)
		{
			return ProxyToggle.VerifySetInteractable(toggle, interactable);
		}
	}
}

using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Stands in a panel for the game's shared toggle: the XToggle it shows (Instance) is the one found under this
	/// object, or one added to it. The panel reads and sets its value and interactable state and sets its one
	/// value-changed action through the proxy.
	/// </summary>
	public class ProxyToggle : MonoBehaviour
	{
		private XToggle instance;

		public XToggle Instance
		{
			get
			{
				if (instance == null)
				{
					instance = GetComponentInChildren<XToggle>(true);
					if (instance == null)
					{
						instance = gameObject.AddComponent<XToggle>();
					}
				}
				return instance;
			}
		}

		public bool isOn
		{
			get { return Instance.isOn; }
			set { Instance.isOn = value; }
		}

		public bool interactable
		{
			get { return Instance.interactable; }
			set { Instance.interactable = value; }
		}

		/// <summary>Makes the action the toggle's only value-changed listener (none if null).</summary>
		public void SetValueChanged(UnityAction<bool> action)
		{
			Instance.onValueChanged.RemoveAllListeners();
			if (action != null)
			{
				Instance.onValueChanged.AddListener(action);
			}
		}

		public static bool VerifySetValueChangedAction(ProxyToggle toggle, UnityAction<bool> action)
		{
			if (!XDebug.Verify(toggle != null, "ProxyToggle.VerifySetValueChangedAction: no toggle"))
			{
				return false;
			}
			toggle.SetValueChanged(action);
			return true;
		}

		public static bool VerifySetInteractable(ProxyToggle toggle, bool interactable)
		{
			if (!XDebug.Verify(toggle != null, "ProxyToggle.VerifySetInteractable: no toggle"))
			{
				return false;
			}
			toggle.interactable = interactable;
			return true;
		}
	}
}

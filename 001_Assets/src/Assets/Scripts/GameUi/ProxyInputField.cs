using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Stands in a panel for the game's shared input field: the XInputField it shows (Instance) is the one found under
	/// this object, or one added to it.
	/// </summary>
	public class ProxyInputField : MonoBehaviour
	{
		private XInputField instance;

		public XInputField Instance
		{
			get
			{
				if (instance == null)
				{
					instance = GetComponentInChildren<XInputField>(true);
					if (instance == null)
					{
						instance = gameObject.AddComponent<XInputField>();
					}
				}
				return instance;
			}
		}

		public string Text
		{
			get { return Instance.text; }
			set { Instance.text = value; }
		}

		/// <summary>Makes the handler the field's only end-edit listener (none if null).</summary>
		public static bool VerifySetEndEditHandler(ProxyInputField field, UnityAction<string> handler)
		{
			if (!XDebug.Verify(field != null, "ProxyInputField.VerifySetEndEditHandler: no field"))
			{
				return false;
			}
			field.Instance.onEndEdit.RemoveAllListeners();
			if (handler != null)
			{
				field.Instance.onEndEdit.AddListener(handler);
			}
			return true;
		}

		/// <summary>Makes the handler the field's only value-changed listener (none if null).</summary>
		public static bool VerifySetValueChangedHandler(ProxyInputField field, UnityAction<string> handler)
		{
			if (!XDebug.Verify(field != null, "ProxyInputField.VerifySetValueChangedHandler: no field"))
			{
				return false;
			}
			field.Instance.onValueChanged.RemoveAllListeners();
			if (handler != null)
			{
				field.Instance.onValueChanged.AddListener(handler);
			}
			return true;
		}
	}
}

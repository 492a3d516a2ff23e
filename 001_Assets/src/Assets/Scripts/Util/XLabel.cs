using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Util
{
	/// <summary>
	/// The label of an XScrollListItem: sets the text and the font size of the Text under it; MaxFontSize caps the
	/// font size that best-fit may grow to.
	/// </summary>
	public class XLabel : MonoBehaviour
	{
		private int fontSize = 14;
		private int maxFontSize = 14;

		private Text label
		{
			get { return GetComponentInChildren<Text>(true); }
		}

		public string Text
		{
			get { return label != null ? label.text : string.Empty; }
			set
			{
				if (XDebug.Verify(label != null, "XLabel {0}: no Text", name))
				{
					label.text = value;
				}
			}
		}

		public int FontSize
		{
			get { return fontSize; }
			set
			{
				fontSize = value;
				apply();
			}
		}

		public int MaxFontSize
		{
			get { return maxFontSize; }
			set
			{
				maxFontSize = value;
				apply();
			}
		}

		private void apply()
		{
			if (label != null)
			{
				label.fontSize = Mathf.Min(fontSize, maxFontSize);
			}
		}
	}
}

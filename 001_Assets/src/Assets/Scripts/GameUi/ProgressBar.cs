using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>A bar filled to CurrentValue of MaximumValue (the Fill image's fill amount), with "current / maximum" in its Text.</summary>
	public class ProgressBar : MonoBehaviour
	{
		public Image Fill;
		public Text Text;

		private int currentValue;
		private int maximumValue = 1;

		public int CurrentValue
		{
			get { return currentValue; }
			set
			{
				currentValue = value;
				refresh();
			}
		}

		public int MaximumValue
		{
			get { return maximumValue; }
			set
			{
				maximumValue = value;
				refresh();
			}
		}

		private void refresh()
		{
			if (Fill != null)
			{
				Fill.fillAmount = maximumValue > 0 ? (float)currentValue / maximumValue : 0f;
			}
			if (Text != null)
			{
				Text.text = string.Format("{0} / {1}", currentValue, maximumValue);
			}
		}
	}
}

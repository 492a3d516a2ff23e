using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A number in a Text that counts up or down to TargetValue over CountSeconds, frame by frame; setting DisplayValue
	/// shows a number at once.
	/// </summary>
	public class AnimatedNumberCounter : MonoBehaviour
	{
		public Text Text;
		/// <summary>Seconds that counting to a new target takes.</summary>
		public float CountSeconds = 1f;

		private float shown;
		private int targetValue;
		private float speed;

		public int DisplayValue
		{
			get { return Mathf.RoundToInt(shown); }
			set
			{
				shown = value;
				show();
			}
		}

		public int TargetValue
		{
			get { return targetValue; }
			set
			{
				targetValue = value;
				speed = CountSeconds > 0f ? Mathf.Abs(targetValue - shown) / CountSeconds : float.MaxValue;
			}
		}

		private void Update()
		{
			if (shown == targetValue)
			{
				return;
			}
			float step = speed * Time.deltaTime;
			shown = shown < targetValue ? Mathf.Min(shown + step, targetValue) : Mathf.Max(shown - step, targetValue);
			show();
		}

		private void show()
		{
			if (Text == null)
			{
				Text = GetComponentInChildren<Text>(true);
			}
			if (Text != null)
			{
				Text.text = DisplayValue.ToString();
			}
		}
	}
}

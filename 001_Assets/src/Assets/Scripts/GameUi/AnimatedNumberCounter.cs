using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A number in a Text that counts up or down to TargetValue over CountSeconds, frame by frame; setting DisplayValue
	/// shows a number at once. While a DisableAnimation token is held (a reward flying to the counter), the shown
	/// number waits; ReenableAnimation gives the token back.
	/// </summary>
	public class AnimatedNumberCounter : MonoBehaviour
	{
		public Text Text;
		/// <summary>Seconds that counting to a new target takes.</summary>
		public float CountSeconds = 1f;

		private float shown;
		private int targetValue;
		private float speed;
		private readonly HashSet<int> holds = new HashSet<int>();
		private int lastToken;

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

		/// <summary>Holds the shown number until the returned token is given back.</summary>
		public int DisableAnimation()
		{
			holds.Add(++lastToken);
			return lastToken;
		}

		/// <summary>Gives back a token of DisableAnimation (and clears it); counting goes on when none is held.</summary>
		public void ReenableAnimation(ref int token)
		{
			holds.Remove(token);
			token = 0;
		}

		private void Update()
		{
			if (shown == targetValue || holds.Count > 0)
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

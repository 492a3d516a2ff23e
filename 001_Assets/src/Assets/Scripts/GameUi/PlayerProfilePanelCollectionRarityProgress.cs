using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>How much of the cards of one rarity the player owns, on the profile: a filled bar and a percentage.</summary>
	public class PlayerProfilePanelCollectionRarityProgress : MonoBehaviour
	{
		public Image Fill;
		public Text PercentText;

		private float proportionComplete;

		public float ProportionComplete
		{
			get { return proportionComplete; }
			set
			{
				proportionComplete = Mathf.Clamp01(value);
				if (Fill != null)
				{
					Fill.fillAmount = proportionComplete;
				}
				if (PercentText != null)
				{
					PercentText.text = Mathf.RoundToInt(proportionComplete * 100f) + "%";
				}
			}
		}
	}
}

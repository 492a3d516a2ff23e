/*
 * Shows one CDailyMission. Initialize fills the texts and progress bar from the mission's data and
 * then reapplies the claim flag. The two button properties store their flag and push it to their
 * buttons. AnimateIn activates the object and turns its toggle on. AnimateOut turns the toggle off
 * and raises AnimatedOut once that finishes.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The display of one daily mission: its instructions, its progress, its reward, the reroll and claim buttons and a
	/// glowing border; it animates in and out through its LerpToggleBase and tells when it is out (AnimatedOut).
	/// </summary>
	public class DailyMission : MonoBehaviour
	{
		public Text InstructionsText;
		public ProgressBar ProgressBar;
		public Text RewardText;
		public GameObject GlowBorder;
		public ProxyButton RerollButton;
		public ProxyButton ClaimButton;
		public LerpToggleBase LerpToggle;

		public event EventHandler AnimatedOut;

		private bool rerollButtonAvailable = true;
		private bool isClaimEnabled = true;

		private CDailyMission mission;

		public bool RerollButtonAvailable
		{
			get { return rerollButtonAvailable; }
			set
			{
				rerollButtonAvailable = value;
				if (RerollButton != null)
				{
					RerollButton.gameObject.SetActive(value);
				}
			}
		}

		public bool IsClaimEnabled
		{
			get { return isClaimEnabled; }
			set
			{
				isClaimEnabled = value;
				if (ClaimButton != null)
				{
					// The claim button is usable only when enabled and the mission is complete, so
					// an enabled but unfinished mission stays unclickable.
					ClaimButton.Interactable = value && mission != null && mission.IsComplete;
				}
			}
		}

		public void Initialize(CDailyMission mission)
		{
			this.mission = mission;
			// The mission is stored before this check, so a missing mission leaves the claim
			// button state unchanged.
			if (!XDebug.Verify(mission != null && mission.Data != null, "DailyMission.Initialize: no mission"))
			{
				return;
			}
			if (InstructionsText != null)
			{
				InstructionsText.text = Localization.Get(mission.Data.Instructions);
			}
			if (ProgressBar != null)
			{
				ProgressBar.MaximumValue = (int)mission.Data.Threshold;
				// Progress is clamped to the threshold: with a threshold of 3 and a current value
				// of 5, the bar shows 3 of 3.
				ProgressBar.CurrentValue = (int)Math.Min(mission.CurrentValue, mission.Data.Threshold);
			}
			if (RewardText != null)
			{
				RewardText.text = mission.Data.RewardGold.ToString();
			}
			// Reapplies the stored flag now that the mission is set, since a value set before
			// Initialize saw no mission.
			IsClaimEnabled = isClaimEnabled;
		}

		public void SetGlowBorder(bool glow)
		{
			if (GlowBorder != null)
			{
				GlowBorder.SetActive(glow);
			}
		}

		public void AnimateIn()
		{
			gameObject.SetActive(true);
			if (LerpToggle != null)
			{
				LerpToggle.IsOn = true;
			}
		}

		public void AnimateOut()
		{
			// Without a toggle, AnimatedOut is raised at once, inside this call.
			if (LerpToggle == null)
			{
				onAnimatedOut(this, null);
				return;
			}
			LerpToggle.SetIsOnWithComplete(false, onAnimatedOut);
		}

		private void onAnimatedOut(object sender, LerpCompleteArgs args)
		{
			if (AnimatedOut != null)
			{
				AnimatedOut(this, EventArgs.Empty);
			}
		}
	}
}

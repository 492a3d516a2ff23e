using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The daily mission progress reward: the mission's display (made under DailyMissionContainer) with its progress bar
	/// at the new progress.
	/// </summary>
	public class RewardsControllerDailyProgress : MonoBehaviour
	{
		public Transform DailyMissionContainer;
		public ProgressBar ProgressBar;
		public GameObject CompleteMark;

		public void Show(DailyMission mission, int oldProgress, int newProgress, int threshold, bool complete)
		{
			XDebug.Verify(mission != null, "RewardsControllerDailyProgress.Show: no mission");
			gameObject.SetActive(true);
			if (ProgressBar != null)
			{
				ProgressBar.MaximumValue = threshold;
				ProgressBar.CurrentValue = Mathf.Clamp(newProgress, 0, threshold);
			}
			if (CompleteMark != null)
			{
				CompleteMark.SetActive(complete);
			}
		}
	}
}

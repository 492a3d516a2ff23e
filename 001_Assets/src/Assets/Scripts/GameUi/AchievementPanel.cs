using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The player's achievements, shown in the escape menu's boxed submenu in turn with the daily missions.</summary>
	public class AchievementPanel : XPanel
	{
		public static AchievementPanel Instance { get; private set; }

		public static bool IsInstantiated
		{
			get { return Instance != null; }
		}

		/// <summary>Shows the panel under the parent, making it there the first time.</summary>
		public static void Show(Transform parent)
		{
			if (Instance == null)
			{
				var go = new GameObject("AchievementPanel");
				go.transform.SetParent(parent, false);
				Instance = go.AddComponent<AchievementPanel>();
			}
			else if (Instance.transform.parent != parent)
			{
				Instance.transform.SetParent(parent, false);
			}
			Instance.Show(false);
		}

		protected override void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			base.OnDestroy();
		}
	}
}

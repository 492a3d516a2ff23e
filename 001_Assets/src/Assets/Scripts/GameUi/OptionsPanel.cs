using System;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The options panel (audio, graphics, game and dev options) opened from the escape menu: one at a time, made from
	/// its prefab under the menu's submenu parent. Closing is raised when it hides.
	/// </summary>
	public class OptionsPanel : XPanel
	{
		public static OptionsPanel Instance { get; private set; }

		public event EventHandler Closing;

		public static void InstantiateAndShow(OptionsPanel prefab, Transform parent, bool immediate)
		{
			if (Instance == null)
			{
				if (!XDebug.Verify(prefab != null, "OptionsPanel: no prefab"))
				{
					return;
				}
				Instance = Instantiate(prefab, parent, false);
			}
			Instance.Show(immediate);
		}

		public override void Hide(bool immediate = false)
		{
			Closing?.Invoke(this, EventArgs.Empty);
			base.Hide(immediate);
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

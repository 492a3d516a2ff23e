using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The options panel (audio, graphics, game and dev options) opened from the escape menu: one at a time, made from
	/// its prefab under the menu's submenu parent. Its pages (the option panels under it) show with it and hide with it,
	/// which applies and keeps their settings. Closing is raised when it hides.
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

		// The option panels under this one.
		private IEnumerable<XPanel> pages => GetComponentsInChildren<XPanel>(true).Where(page => page != this);

		public override void Show(bool immediate = false)
		{
			base.Show(immediate);
			foreach (XPanel page in pages)
			{
				page.Show(immediate);
			}
		}

		public override void Hide(bool immediate = false)
		{
			foreach (XPanel page in pages)
			{
				page.Hide(immediate);
			}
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

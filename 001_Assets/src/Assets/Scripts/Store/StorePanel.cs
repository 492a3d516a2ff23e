using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The store, shown inside the store band panel; one instance at a time.</summary>
	public class StorePanel : XPanel
	{
		private static StorePanel instance;

		/// <summary>The value the store was last shown with (the page or item to open at).</summary>
		public object PanelParams { get; private set; }

		public static StorePanel Instance
		{
			get { return instance; }
		}

		public static bool IsInstantiated
		{
			get { return instance != null; }
		}

		/// <summary>Makes the store under parent if there is none yet, and shows it.</summary>
		public static bool InstantiateAndShow(Transform parent, bool immediate, object panelParams)
		{
			if (!IsInstantiated)
			{
				if (!XDebug.Verify(parent != null))
				{
					return false;
				}
				instance = Instantiate(GlobalSingleton<GameDatabase>.Instance.prefabs.StorePanel, parent, false);
			}
			instance.PanelParams = panelParams;
			instance.gameObject.SetActive(true);
			instance.Show(immediate);
			return true;
		}

		public void Close(bool immediate)
		{
			Hide(immediate);
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			if (instance == this)
			{
				instance = null;
			}
		}
	}
}

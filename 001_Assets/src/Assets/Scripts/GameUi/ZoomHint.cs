using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The hint (among the in-game hints) that tells how to zoom a card; it goes when a zoom ends.</summary>
	public class ZoomHint : MonoBehaviour
	{
		/// <summary>Whether zooming may show hints: the player keeps hints on.</summary>
		public static bool AllowZoomHint()
		{
			return GlobalSingleton<ClientController>.IsInstantiated && GlobalSingleton<ClientController>.Instance.IsHintsEnabled;
		}

		public void Disable()
		{
			gameObject.SetActive(false);
		}
	}
}

using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The camera drawn over the scene, with the canvas that full-screen panels (rewards, win/lose, match slots) are put under.</summary>
	public class OverlayCamera : SceneSingleton<OverlayCamera>
	{
		public Canvas Canvas;

		public override bool Awake()
		{
			if (Canvas == null)
			{
				Canvas = GetComponentInChildren<Canvas>(true);
			}
			return base.Awake();
		}
	}
}

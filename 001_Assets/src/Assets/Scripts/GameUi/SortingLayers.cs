using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>The ids of the sorting layers the board draws canvases on (by the names the objects use).</summary>
	public static class SortingLayers
	{
		/// <summary>Over the darkening overlay: what stays lit while a modal state darkens the board.</summary>
		public static readonly int AboveOverlay = SortingLayer.NameToID("AboveOverlay");
	}
}

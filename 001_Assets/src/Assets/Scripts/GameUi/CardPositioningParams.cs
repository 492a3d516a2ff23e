using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>How CardPositioning places a card and its tooltips.</summary>
	public class CardPositioningParams
	{
		/// <summary>The card may move up or down to stay on the screen.</summary>
		public bool AllowNudgeY = true;
		/// <summary>From the card's top corner to its tooltips.</summary>
		public Vector3 TooltipOffset = Vector3.zero;
		/// <summary>The room kept free at the screen's top and bottom, in points.</summary>
		public float ViewportPaddingYpt;
		/// <summary>Added to the card's depth (negative: nearer the camera).</summary>
		public float CardZOffset;
	}
}

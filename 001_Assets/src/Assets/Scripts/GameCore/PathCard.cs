using System;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The card of a path or a power (a relic), shown zoomed from its relic object or as a reward.</summary>
	public class PathCard : BaseCard
	{
		public LerpToggleBase LerpToggle;

		/// <summary>A new path card object, with no data yet.</summary>
		public static PathCard Instantiate()
		{
			var obj = new GameObject("PathCard");
			obj.AddComponent<BoxCollider>();
			var card = obj.AddComponent<PathCard>();
			card.Collider = obj.GetComponent<BoxCollider>();
			return card;
		}
	}
}

/*
 * Card border tiers, shared card display elements, and a delegate type for GameObject click
 * callbacks.
 */
namespace BrisaTec.Ccg {
	using BrisaTec;
	using BrisaTec.Ccg;
	using BrisaTec.Util;
	using UnityEngine;

	public enum CardBorder {
		Basic,
		Advanced,
		Master
	}

	public enum SharedCardElem {
		Thumb,
		Lane,
		Full,
		Optimal,
	}

	public delegate void ClickGameObject(GameObject go);
}

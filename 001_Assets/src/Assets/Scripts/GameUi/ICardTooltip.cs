using System;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>One part of a card's tooltip collection, laid out top to bottom at a given width.</summary>
	public interface ICardTooltip
	{
		/// <summary>The height the part needs at this width.</summary>
		float CalculateHeight(float width);
		void SetPositionAndHeight(float ypos, float height);
		void Destroy();
	}
}

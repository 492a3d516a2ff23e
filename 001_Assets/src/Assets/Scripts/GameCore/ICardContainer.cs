using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A place that holds shown cards (hand, library, graveyard, card wheel, creature, ...): the logical list
	/// and the visual placement of its cards.</summary>
	public interface ICardContainer
	{
		// Adds or removes a card in the logical structure; it may have no visual yet.
		void AddLogical(BaseCard card);
		void RemoveLogical(BaseCard card);
		// Adds or removes the visual of a card.
		void AddVisual(BaseCard card, int index);
		void RemoveVisual(BaseCard card);
		int LogicalIndex(BaseCard card);
		int VisualIndex(BaseCard card);
		void Select(BaseCard card, SelectionController selector);
		void Unselect(BaseCard card, SelectionController selector);
		bool SelectNext(int dir);
		// Where a card, or the shadow of one, is put in this container.
		void GetCardPosition(BaseCard card, out Vector3 pos, out Quaternion rot, out Vector3 sca);
		void GetCardPosition(Placeholder placeholder, out Vector3 pos, out Quaternion rot, out Vector3 sca);
		Transform PlaceholderParent { get; }
		Transform transform { get; }
	}
}

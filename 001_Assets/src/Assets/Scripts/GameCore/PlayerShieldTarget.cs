using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The shield in front of a player that a dragged creature attacks the player through, by way of a lane.</summary>
	public class PlayerShieldTarget : MonoBehaviour
	{
		public GameObject TargetingHighlight;
		public GameObject TargetedHighlight;

		/// <summary>The lane the attack on the player goes through; -1 when none.</summary>
		public int AttackViaLaneIndex = -1;

		public Creature DraggedCreature { get; private set; }

		public void Init()
		{
			AttackViaLaneIndex = -1;
			ShowTargetingHighlight(false);
			ShowTargetedHighlight(false);
		}

		public void OnBeginDragCreature(Creature creature)
		{
			DraggedCreature = creature;
		}

		public void OnDragCreature(Creature creature)
		{
			DraggedCreature = creature;
		}

		public void OnEndDragCreature(Creature creature)
		{
			DraggedCreature = null;
			ShowTargetedHighlight(false);
		}

		public void ShowTargetingHighlight(bool show)
		{
			if (TargetingHighlight != null)
			{
				TargetingHighlight.SetActive(show);
			}
		}

		public void ShowTargetedHighlight(bool show)
		{
			if (TargetedHighlight != null)
			{
				TargetedHighlight.SetActive(show);
			}
		}
	}
}

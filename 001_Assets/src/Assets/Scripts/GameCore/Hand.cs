using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A player's hand: the cards fanned along the bottom (or, for a back player, the top) of the hand's rect.</summary>
	public class Hand : BaseHand
	{
		[Tooltip("Degrees between two neighbour cards of the fan.")]
		public float FanAngle = 4f;
		[Tooltip("How far, in card widths, a selected or revealed card is raised.")]
		public float RaiseHeight = 0.5f;
		[Tooltip("How much a selected card is enlarged.")]
		public float SelectedScale = 1.25f;
		[Tooltip("How much smaller the cards of a partner's hand are shown.")]
		public float PartnerScale = 0.6f;

		/// <summary>True for the hand of the front player's partner in a four-player game, shown at the side.</summary>
		public bool IsPartnerHand { get; private set; }

		public void Init(Player player, bool isPartnerHand)
		{
			Init(player);
			IsPartnerHand = isPartnerHand;
		}

		public override void GetPositionInHand(int index, out Vector3 pos, out Quaternion rot, out Vector3 sca, bool selected, bool revealed)
		{
			int count = Mathf.Max(1, getCardFanCount());
			float spacing = Mathf.Min(cardwidth, handRect.width > 0f ? handRect.width / count : cardwidth);
			float offset = index - (count - 1) * 0.5f;
			float side = back ? -1f : 1f;
			float raise = selected || revealed ? RaiseHeight * cardwidth : 0f;

			Vector3 local = new Vector3(handRect.center.x + offset * spacing, handRect.center.y + side * raise, -index * 0.01f);
			pos = transform.TransformPoint(local);
			rot = transform.rotation * Quaternion.Euler(0f, 0f, selected ? 0f : -side * offset * FanAngle);
			sca = selected ? CardScale * SelectedScale : CardScale;
			if (IsPartnerHand)
			{
				sca *= PartnerScale;
			}
		}
	}
}

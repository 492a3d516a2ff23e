using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Places a shown card (a tooltip card, a zoomed slug's card) beside the object it shows, on the screen, and says
	/// where its tooltips go.
	/// </summary>
	public static class CardPositioning
	{
		/// <summary>
		/// Puts the card beside position, offset.x away from it (to the right, or to the left if placeLeft or if the
		/// right has no room), offset.y up, and nudged up or down to stay within the screen's padding. Returns where the
		/// card's tooltips go: its top corner on the far side from the source (the near side if flipTooltips), plus
		/// the params' TooltipOffset. The card's data, abilities, energy and custom tooltips are what those tooltips
		/// show; their place depends only on the card's.
		/// </summary>
		public static Vector3 PositionCard(GameObject cardObject, CardData cardData, SAbilities abilities, int energy,
			bool placeLeft, bool flipTooltips, Vector3 position, Vector3 offset, CardPosition cardPosition,
			Vector3 colliderSize, bool? hasCustomTooltips, CardPositioningParams positioningParams)
		{
			if (positioningParams == null)
			{
				positioningParams = new CardPositioningParams();
			}
			Vector3 half = Vector3.Scale(colliderSize, cardObject.transform.lossyScale) * 0.5f;
			Camera camera = Camera.main;

			Vector3 cardPos = besideSource(position, offset, half, placeLeft, positioningParams.CardZOffset);
			if (!placeLeft && camera != null && camera.WorldToViewportPoint(cardPos + new Vector3(half.x, 0f, 0f)).x > 1f)
			{
				placeLeft = true;
				cardPos = besideSource(position, offset, half, placeLeft, positioningParams.CardZOffset);
			}
			if (positioningParams.AllowNudgeY && camera != null)
			{
				cardPos.y += nudgeY(camera, cardPos, half, positioningParams.ViewportPaddingYpt);
			}
			cardPosition.Position = cardPos;

			bool tooltipsLeft = placeLeft != flipTooltips;
			Vector3 tooltipOffset = positioningParams.TooltipOffset;
			return new Vector3(
				cardPos.x + (tooltipsLeft ? -(half.x + tooltipOffset.x) : half.x + tooltipOffset.x),
				cardPos.y + half.y + tooltipOffset.y,
				cardPos.z + tooltipOffset.z);
		}

		/// <summary>Puts the creature's tooltip card beside the creature, whose collider spans colliderSize.</summary>
		public static void PositionCreatureActionMenuCardAndTooltipsNew(Creature creature, Vector3 colliderSize)
		{
			Card card = creature.card;
			if (!XDebug.Verify(card != null && card.Collider != null))
			{
				return;
			}
			card.TooltipPosition = PositionCard(card.gameObject, card.CardData, card.Abilities, card.Energy, false, false,
				creature.transform.position, colliderSize * 0.5f, new CardPosition(card), card.Collider.size,
				card.HasOrAddCustomTooltips, new CardPositioningParams());
		}

		private static Vector3 besideSource(Vector3 position, Vector3 offset, Vector3 half, bool left, float zOffset)
		{
			float dx = offset.x + half.x;
			return new Vector3(position.x + (left ? -dx : dx), position.y + offset.y, position.z + zOffset);
		}

		// How far up (positive) or down the card must move so that its top and bottom stay within the padding.
		private static float nudgeY(Camera camera, Vector3 cardPos, Vector3 half, float paddingPoints)
		{
			float top = camera.WorldToViewportPoint(cardPos + new Vector3(0f, half.y, 0f)).y;
			float bottom = camera.WorldToViewportPoint(cardPos - new Vector3(0f, half.y, 0f)).y;
			if (top <= bottom)
			{
				return 0f;
			}
			float worldPerViewport = 2f * half.y / (top - bottom);
			float padding = InputNormalizer.PointsToPixels(paddingPoints) / Screen.height;
			if (top > 1f - padding)
			{
				return (1f - padding - top) * worldPerViewport;
			}
			if (bottom < padding)
			{
				return (padding - bottom) * worldPerViewport;
			}
			return 0f;
		}
	}
}

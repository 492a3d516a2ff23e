using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Shows a card inside a tooltip: makes a display-only card, sets it up out of the way, and renders its face into a
	/// RawImage of the tooltip.
	/// </summary>
	public static class CardTooltip
	{
		public static BaseCard instantiateCard(CardData cardData)
		{
			if (cardData.UsePathCard)
				return PathCard.Instantiate();

			return Card.Instantiate(cardData);
		}

		public static void initCard(Transform parent, BaseCard card, CardData cardData)
		{
			if (!XDebug.Verify(card != null && cardData != null))
				return;

			card.gameObject.SetActive(true);
			card.transform.SetParent(parent);
			card.Init(IID.Invalid, cardData, -1, CardFlags.None, false);
			card.SetDisplayOnly(null);
			PositionCardForRender(card);
			card.IsFaceDisabled = true;
			card.UpdateFaceActive();
		}

		/// <summary>Puts the card where it renders its face: at its parent's origin, upright, at its own scale.</summary>
		public static void PositionCardForRender(BaseCard card)
		{
			card.transform.localPosition = Vector3.zero;
			card.transform.localRotation = Quaternion.identity;
			card.transform.localScale = Vector3.one;
		}

		/// <summary>After the card has been laid out for a frame, shows its face in the image and hides the card itself.</summary>
		public static IEnumerator renderCard(RawImage image, BaseCard card, Action onComplete)
		{
			if (!XDebug.Verify(image != null && card != null && card.FaceImposter != null))
				yield break;

			yield return new WaitForEndOfFrame();

			if (card == null || card.gameObject == null)
				yield break;

			card.IsFaceDisabled = false;
			card.EnableFaceImposter(true, BaseCard.ImposterRenderMode.ScreenSpace);

			if (XDebug.Verify(card.FaceImposter.material != null && card.FaceImposter.material.mainTexture != null))
			{
				image.texture = card.FaceImposter.material.mainTexture;
				card.gameObject.SetActive(false);
			}

			if (onComplete != null)
				onComplete();
		}
	}
}

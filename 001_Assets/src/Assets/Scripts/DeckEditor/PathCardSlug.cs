/*
 * Shows a path or power card as a slug in the deck editor, graying its art, symbol and background
 * and switching its name and border colors when the wrapped EditorPathCard is a phantom. Init
 * reads the Phantom flag once, and the Symbol and Background materials it copies per slug are
 * destroyed again in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class PathCardSlug : BaseCardSlug
	{
		public Image Symbol;
		public Image Border;

		public EditorPathCard PathCard
		{
			get { return Card as EditorPathCard; }
		}

		/// <summary>
		/// Power cards use an inverse aspect ratio of 1, a square art crop, while every other type
		/// takes the shared value from the database's UI data.
		/// </summary>
		public override float ArtInverseAspectRatio
		{
			get
			{
				if (CardData.type == CardType.Power)
				{
					return 1;
				}
				return Util.GlobalSingleton<GameDatabase>.Instance.uiData.PathSlugArtInverseAspectRatio;
			}
		}

		public override void Init(BaseEditorCard baseCard)
		{
			base.Init(baseCard);

			var card = baseCard as EditorPathCard;
			if (!XDebug.Verify(card != null, ParamGuard.Explicit)) return;

			// The phantom flag is read once here, so a later change to the card's Phantom state is
			// not reflected until Init runs again.
			var displayPhantom = card.Phantom;

			if (XDebug.Verify(Art != null, ParamGuard.Explicit))
			{
				Art.material.SetFloat("_Grayscale", displayPhantom ? 1.0f : 0);
			}

			if (XDebug.Verify(Symbol != null, ParamGuard.Explicit))
			{
				// Copying the material first keeps the grayscale value set below from changing
				// every other image that shares the same material asset.
				Symbol.material = new Material(Symbol.material);
				Symbol.material.SetFloat("_Grayscale", displayPhantom ? 1.0f : 0);
			}

			if (XDebug.Verify(Background != null, ParamGuard.Explicit))
			{
				Background.material = new Material(Background.material);
				Background.material.SetFloat("_Grayscale", displayPhantom ? 1.0f : 0);
			}

			if (XDebug.Verify(Name != null, ParamGuard.Explicit))
			{
				Name.color = displayPhantom ?
					GameDatabase.UiData.SlugNameColorPhantom :
					GameDatabase.UiData.SlugNameColor;
			}

			if (XDebug.Verify(Border != null, ParamGuard.Explicit))
			{
				Border.color = displayPhantom ?
					GameDatabase.UiData.SlugBorderColorPhantom :
					GameDatabase.UiData.SlugBorderColor;
			}
		}

		/// <summary>
		/// Returns null when the prefab is missing; otherwise the new card is parented under this
		/// slug with worldPositionStays false, so it keeps its prefab local layout.
		/// </summary>
		public override BaseEditorCard InstantiateCard()
		{
			if (!XDebug.Verify(
				Util.GlobalSingleton<GameDatabase>.Instance.prefabs.EditorPathCard != null,
				ParamGuard.Explicit))
			{
				return null;
			}

			return Instantiate(
				Util.GlobalSingleton<GameDatabase>.Instance.prefabs.EditorPathCard,
				transform,
				false);
		}

		/// <summary>
		/// Destroys the material copies made in Init so they do not outlive the slug, then calls
		/// the inherited onDestroy hook.
		/// </summary>
		private void OnDestroy()
		{
			if (Background != null)
			{
				DestroyImmediate(Background.material);
				Background.material = null;
			}
			if (Symbol != null)
			{
				DestroyImmediate(Symbol.material);
				Symbol.material = null;
			}

			onDestroy();
		}
	}
}

/*
 * A deck-editor list entry for one card. Init fills the cost text, rarity bar, burn colour and
 * type emblem from CardData and the GameDatabase UI data, and lays out one mana-gem image per mana
 * point using the static GemPositions table. UpdateCount later switches the art mask between the
 * single and numbered variants and greys the entry out when it is phantom. The art and name fields
 * it touches are not declared here, so they come from BaseCardSlug.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using TMPro;

namespace BrisaTec.Ccg
{
	//--------------------------------------------------------------------------
	//
	public class CardSlug : BaseCardSlug
	{
		/// <summary>
		/// Starting at -1 means the first UpdateCount call with a count of zero or more always
		/// passes the change check and applies the visuals.
		/// </summary>
		private int count = -1;

		//------------------------------------------
		public int Count { get { return count; } }

		public TextMeshProUGUI	CostText;
		public TextMeshProUGUI	CountText;
		public Image			ManaGem;
		public Image			BurnColor;
		public Image			CardType;
		public Image			Rarity;
		public Image			Border;

		public bool Phantom	{ get; set; }
		public EditorCard EditorCard { get { return Card as EditorCard; } }

		//------------------------------------------
		public override float ArtInverseAspectRatio
		{
			get { return GameDatabase.Instance.uiData.SlugArtInverseAspectRatio; }
		}

		//------------------------------------------
		public override BaseEditorCard InstantiateCard()
		{
			if (!XDebug.Verify(GameDatabase.Instance.prefabs.EditorCard != null))
				return null;

			return Instantiate(GameDatabase.Instance.prefabs.EditorCard, transform, false);
		}

		//------------------------------------------
		public override void Init(BaseEditorCard baseCard)
		{
			base.Init(baseCard);

			if (CostText != null)
			{
				// Variable-cost cards show a star instead of their converted cost.
				CostText.text = (CardData.VariableCost) ? "☆" : CardData.ConvertedManaCost.ToString();
			}

			initManaGems();

			if (XDebug.Verify(Rarity != null))
			{
				Rarity.sprite = GameDatabase.Instance.uiData.SlugRarityBar[(int)CardData.rarity];
			}

			if (XDebug.Verify(BurnColor != null))
			{
				BurnColor.color = GameDatabase.Instance.uiData.BurnCircleColor[(int)CardData.burn];
			}

			if (XDebug.Verify(CardType != null))
			{
				Sprite sprite = null;
				// The emblem array may be shorter than the range of card types. A missing or null
				// entry hides the icon instead of indexing past the array.
				if ((int)CardData.type < GameDatabase.Instance.uiData.CardEmblems.Length)
					sprite = GameDatabase.Instance.uiData.CardEmblems[(int)CardData.type];

				if (sprite != null)
				{
					CardType.gameObject.SetActive(true);
					CardType.sprite = GameDatabase.Instance.uiData.CardEmblems[(int)CardData.type];
				}
				else
				{
					CardType.gameObject.SetActive(false);
				}
			}
		}

		//------------------------------------------
		private void initManaGems()
		{
			if (XDebug.Verify(ManaGem != null && Canvas != null))
			{
				// The loop below assumes that the per-type costs of mana types 0 to 5 add up to
				// this total, because it indexes positions by the running gem count.
				int gems = CardData.TotalGemCost;
				if (gems <= 0)
				{
					ManaGem.gameObject.SetActive(false);
					return;
				}
				// Layouts exist only for totals of one to four. A five-gem card fails this check
				// and leaves the single template gem unchanged.
				if (XDebug.Verify(gems < GemPositions.Count))
				{
					List<Vector2> positions = GemPositions[gems];

					if (XDebug.Verify(positions != null && positions.Count == gems))
					{
						Vector2 originalPos = Vector2.zero;
						
						{
							RectTransform rt = ManaGem.GetComponent<RectTransform>();
							if (XDebug.Verify(rt != null))
							{
								// Offsets from the table are added to the template's own anchored
								// position, so the layout stays centred where the prefab put it.
								originalPos = rt.anchoredPosition;
							}
						}

						int gemSpot = 0;
						for (int manaType = 0; manaType < 6; manaType++)
						{
							for (int j = 0; j < CardData.GetCost(manaType); j++)
							{
								Image instance = ManaGem;

								// The first gem reuses the template image and later gems are
								// clones under Canvas. For example, two type-0 points and one
								// type-3 point use the three-gem row: the template goes at +0.2, a
								// type-0 clone at 0, and a type-3 clone at -0.2.
								if (gemSpot > 0)
								{
									instance = Instantiate(ManaGem, Canvas.transform, false);
								}

								{
									RectTransform rt = instance.GetComponent<RectTransform>();
									if (XDebug.Verify(rt != null))
									{
										rt.anchoredPosition = originalPos + positions[gemSpot];
									}
								}

								instance.sprite = GameDatabase.Instance.uiData.manaSymbols[manaType];
								gemSpot++;
							}
						}
					}
				}
			}
		}

		//------------------------------------------
		void OnDestroy()
		{
			onDestroy();
		}

		//------------------------------------------
		public override void OnUnzoomed()
		{
			base.OnUnzoomed();

			if (EditorCard != null)
			{
				EditorCard.HideCount();
			}
		}

		//------------------------------------------
		public void UpdateCount(int newCount, bool phantom = false)
		{
			// Visuals are rebuilt only when the count or the phantom state actually changes.
			if (count != newCount || Phantom != phantom)
			{
				count = newCount;
				Phantom = phantom;
				CountText.text = count.ToString();

				// A count of 1 hides the number and uses the art mask without a cutout for it.
				if (count == 1)
				{
					CountText.gameObject.SetActive(false);
					Art.material.SetTexture("_AlphaTex"	, GameDatabase.Instance.uiData.SlugArtMaskSingle);
				}
				else
				{
					CountText.gameObject.SetActive(true);
					Art.material.SetTexture("_AlphaTex"	, GameDatabase.Instance.uiData.SlugArtMaskNumber);
				}

				// Phantom entries render their art fully grayscale.
				Art.material.SetFloat("_Grayscale", (phantom) ? 1f : 0f);

				if (XDebug.Verify(Name != null))
				{
					Name.color = (phantom) ? GameDatabase.UiData.SlugNameColorPhantom : GameDatabase.UiData.SlugNameColor;
				}

				if (XDebug.Verify(Border != null))
				{
					Border.color = (phantom) ? GameDatabase.UiData.SlugBorderColorPhantom : GameDatabase.UiData.SlugBorderColor;
				}
			}
		}

		//------------------------------------------
		protected override void adjustCardSize(ref Vector3 cardSize)
		{
			// noop
		}

		// Gem offsets per total gem count, indexed by the number of gems
		private static List<List<Vector2>> GemPositions = new List<List<Vector2>>()
		{
			new List<Vector2>(),						// None! None of the positions
			new List<Vector2>() { new Vector2(0,0)},	// Just one gem, right in the middle
			new List<Vector2>() { new Vector2(0,0.14f), new Vector2(0,-0.14f)},	// Two, vertical
			new List<Vector2>() {new Vector2(0,0.2f), new Vector2(0,0), new Vector2(0,-0.2f) },
			new List<Vector2>() {new Vector2(0,0.28f), new Vector2(0,0.093333f), new Vector2(0,-0.093333f), new Vector2(0,-0.28f) },
		};
	}
}

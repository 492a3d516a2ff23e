/*
 * Fills a cost-curve display from a CardList: it looks up each guid's card data and adds its count
 * to the bar for its converted mana cost. The cost is clamped so the last bar takes all higher
 * costs. Every bar is initialised with this curve first. The object hides itself, and InitEntries
 * returns false, when the inputs are missing or no entry has a positive count.
 */
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class CardHistogramCostCurve : MonoBehaviour
	{
		public float BarPadding;
		
		public float MaxValue;

		public CardHistogramCostCurveBar[] Bars = new CardHistogramCostCurveBar[8];
		
		public bool InitEntries(CardList cards)
		{
			if(!XDebug.Verify(Bars != null && cards != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramCostCurve.cs", 24))
			{
				gameObject.SetGameObjectActive(false);
				return false;
			}
			
			bool hasCards = false;

			for(int i = 0; i < Bars.Length; ++i)
			{
				if(XDebug.Verify(Bars[i] != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramCostCurve.cs", 32))
					Bars[i].Init(this);
			}

			foreach(var pair in cards)
			{
				CardData cardData = CardDatabase.Instance.GetCardData(pair.Key, "");
				if(XDebug.Verify(cardData != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\DeckEditor\\CardHistogramCostCurve.cs", 40))
				{
					if(pair.Value.Count > 0)
					{
						// Example with eight bars: costs 0 and 1 both go to bar 0, and cost 12
						// goes to bar 7.
						int index = XMath.Clamp(cardData.ConvertedManaCost-1, 0, Bars.Length - 1);
						Bars[index].Add(cardData, (int)pair.Value.Count);
						hasCards |= true;
					}
				}
			}
			
			if(!hasCards)
				gameObject.SetGameObjectActive(false);
			
			return hasCards;
		}
	}
}

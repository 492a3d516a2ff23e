/*
 * Fixed-width tooltip combining a gem pie and a cost curve. It writes the label, feeds both charts
 * from the bar list and shows the separators if either chart's InitEntries returns true.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class CardHistogramTooltipType : CardHistogramTooltipBase
	{
		public static float Width = 260;

		public CardHistogramPieGems GemsPie;
		public CardHistogramCostCurve CostCurve;
		public GameObject[] Separators;

		public static float CalculateWidth(CardList deck, CardList bar)
		{
			// Width does not depend on either list, so CalculateWidth ignores its arguments.
			return Width;
		}

		public override void Init(CardList deck, CardList bar, string tooltipLabel)
		{
			if (XDebug.Verify(Text != null))
				Text.text = tooltipLabel;

			bool separatorsVisible = false;

			if (XDebug.Verify(GemsPie != null))
			{
				var deckCounts = new SortedList<TooltipKey, int>();
				var barCounts = new SortedList<TooltipKey, int>();
				buildKey(deck, bar, deckCounts, barCounts);
				separatorsVisible |= GemsPie.InitEntries(barCounts);
			}

			if (XDebug.Verify(CostCurve != null))
				separatorsVisible |= CostCurve.InitEntries(bar);

			// All separators are toggled together, and null slots are skipped.
			showSeparators(separatorsVisible);
		}

		private void showSeparators(bool value)
		{
			if (Separators != null)
			{
				foreach (var go in Separators)
				{
					if (go != null)
						go.SetGameObjectActive(value);
				}
			}
		}
	}
}

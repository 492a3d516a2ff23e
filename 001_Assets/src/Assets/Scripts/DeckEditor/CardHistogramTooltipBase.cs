/*
 * Shared base for the histogram tooltips. It turns card lists into counts keyed by gem cost and
 * dispatches width calculation to the matching concrete tooltip type. TooltipKey's ordering both
 * sorts the rows and decides which cards share a row, because SortedList treats keys that compare
 * equal as the same key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public abstract class CardHistogramTooltipBase : UITooltip
	{
		public static float XBias = -5;
		public static float HorizontalMargin = 12;

		public class TooltipKey : IComparable
		{
			public int[] GemCounts = new int[6];

			public TooltipKey(CardData cardData)
			{
				// Copies the first six cost slots, one per gem index.
				for (int gem = 0; gem < 6; gem++)
					GemCounts[gem] = cardData.cost[gem];
			}

			/// <summary>
			/// True when two or more slots are non-zero: {1,0,2,0,0,0} is multicolor, {3,0,0,0,0,0}
			/// is not.
			/// </summary>
			public bool isMulticolor()
			{
				bool gemFound = false;
				for (int gem = 0; gem < GemCounts.Length; gem++)
				{
					if (GemCounts[gem] > 0)
					{
						if (gemFound)
							return true;
						gemFound = true;
					}
				}
				return false;
			}

			/// <summary>
			/// Costs with at most one gem slot sort before multicolor ones, and then costs compare
			/// slot by slot from index 0. Identical costs return 0 and merge into one SortedList
			/// entry.
			/// </summary>
			public int CompareTo(object obj)
			{
				TooltipKey other = obj as TooltipKey;
				if (other == null)
					return 0;

				bool isMulti = isMulticolor();
				bool isMultiOther = other.isMulticolor();
				if (isMulti != isMultiOther)
					return isMulti ? 1 : -1;

				for (int gem = 0; gem < 6; gem++)
				{
					if (GemCounts[gem] > other.GemCounts[gem])
						return 1;
					if (GemCounts[gem] < other.GemCounts[gem])
						return -1;
				}

				return 0;
			}
		}

		public abstract void Init(CardList deck, CardList bar, string tooltipLabel);

		public static float CalculateWidth(CardHistogramTooltipBase prefab, CardList deck, CardList bar)
		{
			if (!XDebug.Verify(prefab != null && deck != null && bar != null))
				return 0;

			// The prefab is tested against each known subclass in turn; an unmatched prefab logs
			// an error and yields 0.
			if (prefab as CardHistogramTooltip != null)
				return HorizontalMargin + CardHistogramTooltip.CalculateWidth(deck, bar);

			if (prefab as CardHistogramTooltipCost != null)
				return HorizontalMargin + CardHistogramTooltipCost.CalculateWidth(deck, bar);

			if (prefab as CardHistogramTooltipType != null)
				return HorizontalMargin + CardHistogramTooltipType.CalculateWidth(deck, bar);

			XDebug.LogError("Unhandled tooltip prefab");
			return 0;
		}

		protected static void addTooltipCount(SortedList<TooltipKey, int> tooltipCounts, CardData cardData, int count)
		{
			var key = new TooltipKey(cardData);
			// A new key is added only with a non-negative count.
			if (!tooltipCounts.ContainsKey(key))
			{
				if (XDebug.Verify(count >= 0))
					tooltipCounts.Add(key, count);
			}
			else
			{
				// A negative count subtracts. A total reaching zero removes the row, so 3 plus -3
				// drops the key, and a negative total is clamped to zero and removed as well.
				int newCount = tooltipCounts[key] + count;
				if (!XDebug.Verify(newCount >= 0))
					newCount = 0;
				if (newCount > 0)
					tooltipCounts[key] = newCount;
				else
					tooltipCounts.Remove(key);
			}
		}

		protected static void buildKey(CardList deck, CardList bar, SortedList<TooltipKey, int> deckCounts, SortedList<TooltipKey, int> barCounts)
		{
			if (XDebug.Verify(deck != null))
			{
				foreach (var info in deck)
					addTooltipCount(deckCounts, MTSingleton<CardDatabase>.Instance.GetCardData(info.Key), (int)info.Value.Count);
			}
			if (XDebug.Verify(bar != null))
			{
				foreach (var info in bar)
					addTooltipCount(barCounts, MTSingleton<CardDatabase>.Instance.GetCardData(info.Key), (int)info.Value.Count);
			}
		}
	}
}

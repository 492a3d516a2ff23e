/*
 * Sizes and fills a two-panel gem-cost histogram tooltip. The deck and bar card lists are grouped
 * by gem cost into sorted counts, and each panel's width comes from its widest cost. Init then
 * lays out one row entry per distinct cost, deck counts on the left and bar counts on the right.
 * The static CalculateWidth repeats Init's width math so a width is known before an instance
 * exists, so the two must change together.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class CardHistogramTooltip : CardHistogramTooltipBase
	{
		public static float TopMargin = 36;
		public static float VerticalMargin = 12;
		public static float Spacing = 30;
		public static float BaseWidth = 78;
		public static float MinWidth = 120;
		public static float GemSpacing = 26;
		public static int MaxWidthInGems = 4;

		public CardHistogramTooltipEntry EntryPrefab;
		public RectTransform LeftPanel;
		public RectTransform RightPanel;
		public Text RightLabel;

		public static float CalculateWidth(CardList deck, CardList bar)
		{
			var deckCounts = new SortedList<TooltipKey, int>();
			var barCounts = new SortedList<TooltipKey, int>();
			buildKey(deck, bar, deckCounts, barCounts);

			float leftWidth = calculateWidth(deckCounts);
			float rightWidth = calculateWidth(barCounts);
			return HorizontalMargin + leftWidth + rightWidth;
		}

		private static float calculateWidth(SortedList<TooltipKey, int> counts)
		{
			// Example: 2 gems give 78 + 52 = 130, while 1 gem gives 104, which is raised to
			// MinWidth 120.
			return XMath.Max(MinWidth, BaseWidth + GemSpacing * getMaxGems(counts));
		}

		public override void Init(CardList deck, CardList bar, string tooltipLabel)
		{
			if (!XDebug.Verify(EntryPrefab != null && deck != null && bar != null && LeftPanel != null && RightPanel != null) )
				return;

			var rect = GetComponent<RectTransform>();
			if (!XDebug.Verify(rect != null))
				return;

			var deckCounts = new SortedList<TooltipKey, int>();
			var barCounts = new SortedList<TooltipKey, int>();
			buildKey(deck, bar, deckCounts, barCounts);

			float leftWidth = calculateWidth(deckCounts);
			float leftHeight = Spacing * deckCounts.Count;

			float rightWidth = calculateWidth(barCounts);
			float rightHeight = Spacing * barCounts.Count;

			float totalWidth = HorizontalMargin + leftWidth + rightWidth;
			// Height follows the taller panel: 3 rows against 5 rows gives 36 + 12 + 150 = 198.
			float totalHeight = TopMargin + VerticalMargin + XMath.Max(leftHeight, rightHeight);

			rect.sizeDelta = new Vector2(totalWidth, totalHeight);
			LeftPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, leftWidth);
			RightPanel.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rightWidth);

			if (XDebug.Verify(RightLabel != null))
				RightLabel.text = tooltipLabel;

			initEntries(LeftPanel, deckCounts);
			initEntries(RightPanel, barCounts);
		}

		private void initEntries(RectTransform panel, SortedList<TooltipKey, int> counts)
		{
			// Existing child rows are reused in order, surplus ones are destroyed and missing ones
			// are instantiated. For example, 3 children and 5 counts re-init 3 rows and create 2.
			var entries = getExistingChildren(panel);
			int i = 0;
			for ( ; i < entries.Count && i < counts.Count; i++)
				entries[i].Init(counts.Keys[i], counts.Values[i], -TopMargin - i * Spacing);
			for ( ; i < entries.Count; i++)
				Destroy(entries[i].gameObject);
			for ( ; i < counts.Count; i++)
				Instantiate(EntryPrefab, panel).Init(counts.Keys[i], counts.Values[i], -TopMargin - i * Spacing);
		}

		/// <summary>
		/// Sums each key's gems over all slots, keeps the largest sum and caps it at
		/// MaxWidthInGems, so costs above four gems don't widen the panel further.
		/// </summary>
		public static int getMaxGems(SortedList<TooltipKey, int> counts)
		{
			int result = 0;
			foreach (var kv in counts)
			{
				int gemCount = 0;
				foreach (int count in kv.Key.GemCounts)
					gemCount += count;
				result = XMath.Max(result, gemCount);
			}
			return XMath.Min(result, MaxWidthInGems);
		}

		private List<CardHistogramTooltipEntry> getExistingChildren(RectTransform panel)
		{
			var children = new List<CardHistogramTooltipEntry>();
			// Only direct children with an entry component are collected; other children are left
			// in place and never destroyed.
			foreach (Transform tr in panel)
			{
				var entry = tr.GetComponent<CardHistogramTooltipEntry>();
				if (entry != null)
					children.Add(entry);
			}
			return children;
		}
	}
}

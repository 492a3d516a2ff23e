/*
 * Displays one histogram row: a gem icon per unit of cost in gem-index order, then the card count,
 * then places itself vertically.
 */
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class CardHistogramTooltipEntry : MonoBehaviour
	{
		public Image[] Gems;
		public Text Count;

		public void Init(CardHistogramTooltipBase.TooltipKey gemCounts, int count, float posy)
		{
			if (!XDebug.Verify(Gems != null && Gems.Length > 0 && Count != null))
				return;

			int gemIndex = 0;
			for (int type = 0; type < gemCounts.GemCounts.Length; type++)
			{
				// Gems fill the image slots in sequence, so cost {2,0,1,0,0,0} sets slots 0 and 1
				// to symbol 0 and slot 2 to symbol 2. Gems beyond the slot count are dropped.
				for (int i = 0; i < gemCounts.GemCounts[type] && gemIndex < Gems.Length; i++, gemIndex++)
				{
					Gems[gemIndex].sprite = GlobalSingleton<GameDatabase>.Instance.uiData.manaSymbols[type];
					Gems[gemIndex].gameObject.SetActive(true);
				}
			}

			// Leftover slots are hidden so that a row reused from an earlier Init keeps no stale
			// icons.
			for ( ; gemIndex < Gems.Length; gemIndex++)
				Gems[gemIndex].gameObject.SetActive(false);

			Count.text = count.ToString();

			var rect = GetComponent<RectTransform>();
			if (rect != null)
				rect.anchoredPosition = new Vector2(0, posy);
		}
	}
}

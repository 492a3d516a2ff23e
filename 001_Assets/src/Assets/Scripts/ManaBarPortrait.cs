/*
 * Extends the base bar to show non-Mental mana as portrait pips. After the base update, it walks
 * the display order forward or backward and fills slots in sequence with each type that has gems
 * or mana. Leftover slots are then hidden. setPip creates a pip from the prefab under a slot only
 * when there is something to show.
 */
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public class ManaBarPortrait : ManaBarBase
	{
		public Transform[] pips;
		public ManaBarPortraitPip pipPrefab;
		public bool LeftToRight;

		public override void UpdateMana(RefreshCause refreshCause, int[] gems, int[] mana, int[] temp)
		{
			// Actually update the mana and burn availability before refreshing our pips.
			base.UpdateMana(refreshCause, gems, mana, temp);
			if (XDebug.Verify(pips != null))
			{
				int index = 0;
				// With an order of length 4 and LeftToRight false, i runs 3, 2, 1, 0, and the loop
				// stops once i leaves the range.
				for (int i = LeftToRight ? 0 : GameDatabase.UiData.ManaDisplayOrder.Length - 1, increment = LeftToRight ? 1 : -1;
					 i >= 0 && i < GameDatabase.UiData.ManaDisplayOrder.Length;
					 i += increment)
				{
					int manaTypeIndex = (int)GameDatabase.UiData.ManaDisplayOrder[i];
					// Only type values below Mental get pips, since the base shows Mental in the
					// bubble.
					if (manaTypeIndex < (int)ManaType.Mental)
					{
						int tem = temp == null ? 0 : temp[manaTypeIndex];
						int g = gems == null ? 0 : gems[manaTypeIndex];
						// The displayed count is mana plus temp; for example mana 2 and temp 1
						// show 3. Gems only make the pip visible.
						int u = (mana == null ? 0 : mana[manaTypeIndex]) + tem;
						if (u > 0 || g > 0)
						{
							setPip(index++, (ManaType)manaTypeIndex, g, u);
						}
					}
				}

				// Clear with zero counts hides any pip already in the remaining slots.
				while (index < pips.Length)
				{
					setPip(index, ManaType.Clear, 0, 0);
					++index;
				}
			}
		}

		/// <summary>
		/// An index past the slots fails the check and does nothing. An empty slot with nothing to
		/// show stays without a pip.
		/// </summary>
		void setPip(int index, ManaType manaType, int gemCount, int unusedCount)
		{
			if (!XDebug.Verify(pips != null && index < pips.Length))
			{
				return;
			}

			ManaBarPortraitPip portraitPip = pips[index].GetComponentInChildren<ManaBarPortraitPip>();

			if (portraitPip == null)
			{
				if (gemCount <= 0 && unusedCount <= 0)
				{
					return;
				}
				if (!XDebug.Verify(pipPrefab != null))
				{
					return;
				}

				portraitPip = Object.Instantiate(pipPrefab, pips[index]);
			}

			if (!XDebug.Verify(portraitPip != null))
			{
				return;
			}

			if (gemCount <= 0 && unusedCount <= 0)
			{
				portraitPip.gameObject.SetActive(false);
				return;
			}
			else
			{
				portraitPip.gameObject.SetActive(true);
			}

			if (XDebug.Verify(portraitPip.Gem != null))
			{
				// Count gets the blank gem. Other types use manaSymbols when in range, else the
				// sprite is left as it was.
				if (manaType == ManaType.Count)
				{
					portraitPip.Gem.sprite = GameDatabase.UiData.BlankManaGem;
				}
				else if ((int) manaType < GameDatabase.UiData.manaSymbols.Length)
				{
					portraitPip.Gem.sprite = GameDatabase.UiData.manaSymbols[(int) manaType];
				}
				portraitPip.Gem.color = GameDatabase.UiData.UnspentManaGemColor;
			}
			if (XDebug.Verify(portraitPip.Count != null))
			{
				portraitPip.Count.Text = unusedCount.ToString();
			}
		}
	}
}

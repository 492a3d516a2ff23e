/*
 * Draws one wedge of the mana-cost pie: an outer color, gem icons and a count label, plus an inner
 * wedge in a second color when color2 is not Color.clear.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{

    public class CardHistogramPieWedgeGems : CardHistogramPieWedgeBase
    {
        public Image InnerWedge;
        public Image[] Gems;

        public void Init(CardHistogramPieGems pie, CardHistogramPieGems.WedgeData wedgeData, float rotation, float arc, List<Rect> labelPositions)
        {
            if (!XDebug.Verify(Wedge != null && InnerWedge != null))
            {
                return;
            }

            Color color1, color2;
            // A numGems of 0, 1, 2 or 3 picks the width at index 0, 1, 2 or 2, halved because the
            // base expects half-sizes.
            CardHistogramPieGems.GetWedgeColors(wedgeData, out color1, out color2);
            var numGems = initGems(wedgeData);
            var LabelWidth = CardHistogramPieGems.LabelWidths[XMath.Clamp(numGems,0,2)] * 0.5f;
            var LabelHeight = CardHistogramPieGems.LabelHeight * 0.5f;
            var text = string.Format("x{0}", wedgeData.count);
            Init(color1, rotation, arc, new UnityEngine.Vector2(LabelWidth, LabelHeight), CardHistogramPieGems.LeftAdj, text, labelPositions);

            // Only single-mana wedges get Color.clear, so two-mana wedges and wedges with mana1
            // past ManaType.Count show the inner wedge, at the same fill as the outer one.
            if (color2 != Color.clear)
            {
                if (!InnerWedge.gameObject.activeSelf)
                {
                    InnerWedge.gameObject.SetActive(true);
                }
                InnerWedge.color = color2;
                InnerWedge.fillAmount = XMath.Clamp(arc, 0, 1);
            }
            else
            {
                if (InnerWedge.gameObject.activeSelf)
                {
                    InnerWedge.gameObject.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Fills the three gem slots, which Gems must have at least, and returns how many are
        /// shown.
        /// </summary>
        private int initGems(CardHistogramPieGems.WedgeData wedgeData)
        {
            if (!XDebug.Verify(Gems != null))
            {
                return 0;
            }

            int numGems = 0;
            for (int i = 0; i < 3; ++i)
            {
                if (XDebug.Verify(Gems[i] != null))
                {
                    var mana = ManaType.Clear;
                    // Single-mana wedges show mana1 in the first gems slots; two-mana wedges show
                    // mana1 then mana2 and hide the third; a mana1 at or past ManaType.Count hides
                    // all. For one type with gems 2, slots 0 and 1 show and 2 is returned.
                    if (wedgeData.mana1 < ManaType.Count)
                    {
                        if (wedgeData.mana2 >= ManaType.Count)
                        {
                            if (i < wedgeData.gems)
                            {
                                mana = wedgeData.mana1;
                            }
                        }
                        else if (i < 2)
                        {
                            mana = (i == 0 ? wedgeData.mana1 : wedgeData.mana2);
                        }
                    }
                    if (mana != ManaType.Clear)
                    {
                        // activeSelf is checked first so unchanged slots are not toggled again.
                        if (!Gems[i].gameObject.activeSelf)
                        {
                            Gems[i].gameObject.SetActive(true);
                        }
                        Gems[i].sprite = GameDatabase.Instance.uiData.manaSymbols[(int)mana];
                        ++numGems;
                    }
                    else
                    {
                        if (Gems[i].gameObject.activeSelf)
                        {
                            Gems[i].gameObject.SetActive(false);
                        }
                    }
                }
            }
            return numGems;
        }
    }

} // namespace BrisaTec.Ccg

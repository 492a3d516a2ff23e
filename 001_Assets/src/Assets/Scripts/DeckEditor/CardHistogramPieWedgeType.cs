/*
 * Draws one wedge of the card-type pie: looks up its color and type icon, then hands the color,
 * angles, a half-size label and an "x" count text to the base wedge code.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
    
    public class CardHistogramPieWedgeType : CardHistogramPieWedgeBase
    {
        public Image Icon;

        public void Init(CardHistogramPieType pie, CardHistogramPieType.WedgeData wedgeData, float rotation, float arc, List<Rect> labelPositions)
        {
            if (!XDebug.Verify(Wedge != null))
            {
                return;
            }

            var color = CardHistogramPieType.GetWedgeColor(wedgeData);
            initIcon(wedgeData);
            var labelWidth = CardHistogramPieType.LabelWidth * 0.5f;
            var labelHeight = CardHistogramPieType.LabelHeight * 0.5f;
            var text = string.Format("x{0}", wedgeData.count);
            Init(color, rotation, arc, new UnityEngine.Vector2(labelWidth, labelHeight), CardHistogramPieType.LeftAdj, text, labelPositions);
        }

        private void initIcon(CardHistogramPieType.WedgeData wedgeData)
        {
            // Any failed check returns early and leaves the Icon's previous sprite in place, which
            // matters when InitEntries reuses this wedge for another type.
            if (!XDebug.Verify(Icon != null && wedgeData != null && wedgeData.type < CardType.Count))
            {
                return;
            }
            var icons = GameDatabase.UiData.CardTypeIcons;
            if (!XDebug.Verify(icons != null && wedgeData.type < (CardType)icons.Length))
            {
                return;
            }
            if (XDebug.Verify(icons[(int)wedgeData.type] != null))
            {
                Icon.sprite = icons[(int)wedgeData.type];
            }
        }
    }

} // namespace BrisaTec.Ccg

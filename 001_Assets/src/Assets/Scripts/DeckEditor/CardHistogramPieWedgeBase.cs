/*
 * Shared drawing for one pie wedge. Init sets the wedge's color, turns it to its start angle and
 * fills its arc. It then places the label out from the wedge's middle angle, stepping outward
 * until the label rectangle clears those of earlier wedges. Subclasses call Init with a list
 * shared across the chart, and each placed label is added to it.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{

    public class CardHistogramPieWedgeBase : MonoBehaviour
    {
        // Pivot should be in lower right corner for the wedge.

        public Image Wedge;

        public RectTransform Label;
        public Text Text;

        protected void Init(Color color, float rotation, float arc, Vector2 labelSize, float leftAdj, string labelText, List<Rect> labelPositions)
        {
            if (Wedge == null)
            {
                XDebug.Verify(Wedge != null);
                return;
            }
            Wedge.color = color;
            // rotation is a fraction of a full turn; 0.25 becomes -90 degrees, a clockwise turn
            // for a z-rotation in Unity.
            var rot = -XMath.Clamp(rotation * 360, 0, 360);
            Wedge.transform.localEulerAngles = new Vector3(0, 0, rot);
            arc = XMath.Clamp(arc, 0, 1);
            Wedge.fillAmount = arc;

            if (!XDebug.Verify(Label != null && Text != null))
            {
                return;
            }
            // Position label inside wedges.  (0, 0) is the pivot of this object.  I don't want to use dynamic anchors because of repositioning.
            var rt = this.GetComponent<RectTransform>();
            if (!XDebug.Verify(rt != null))
            {
                return;
            }

            var radius = Wedge.rectTransform.rect.width * 0.5f;
            // Middle of the wedge, converted from clockwise-from-top to the usual
            // counter-clockwise-from-right angle: rotation 0 with arc 0.5 gives 90 - 90 = 0, which
            // puts the label to the right.
            var angle = (90f - (rotation * 360 + arc * 360 * 0.5f)) * Mathf.Deg2Rad;
            var cos = Mathf.Cos(angle);
            var sin = Mathf.Sin(angle);
            var pos = Vector2.zero;
            Rect rect = Rect.zero;
            // Tries up to 20 radii, each 10 units further out; if every try overlaps, the last
            // position is used and still recorded.
            for (int a = 0; a < 20; ++a)
            {
                var x = cos * radius;
                var y = sin * radius;
                // Points more than 10 units off an axis shift the label outward by its half-size;
                // near an axis the label stays centered in that direction.
                var xAdj = x > 10 ? labelSize.x : x < -10 ? -labelSize.x : 0;
                var yAdj = y > 10 ? labelSize.y : y < -10 ? -labelSize.y : 0;
                if (x < -10)
                {
                    xAdj += leftAdj;
                }
                pos = new Vector2(x + xAdj, y + yAdj);
                // The overlap test uses the label's position in the parent's space, padded by 4
                // units, against the rectangles recorded by earlier wedges.
                rect = new Rect(rt.anchoredPosition + pos, new Vector2(labelSize.x + 4, labelSize.y + 4));
                if (!checkOverlap(rect, labelPositions))
                {
                    break;
                }
                else
                {
                    radius += 10;
                }
            }

            Label.anchoredPosition = pos;
            labelPositions.Add(rect);

            Text.text = labelText;
        }

        private bool checkOverlap(Rect label, List<Rect> labelPositions)
        {
            foreach (var rect in labelPositions)
            {
                if (label.Overlaps(rect))
                {
                    return true;
                }
            }
            return false;
        }
    }

} // namespace BrisaTec.Ccg

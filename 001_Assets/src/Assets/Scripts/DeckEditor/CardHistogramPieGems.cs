/*
 * Builds a pie chart of card counts grouped by mana cost pattern. Each TooltipKey is reduced to a
 * single mana type with up to three gems, a pair of mana types, or neither, and equal patterns are
 * merged into one wedge. InitEntries computes the wedges and their total, then lays them around
 * the circle in list order: it reuses existing wedge children, destroys extras and instantiates
 * the rest from WedgePrefab. The static color table is built by InitEntries and read by
 * GetWedgeColors during each wedge's Init, so InitEntries must run first. A shared list of label
 * rectangles lets later wedges place their labels clear of earlier ones.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{

    public class CardHistogramPieGems : MonoBehaviour
    {
        /// <summary>
        /// Label widths by number of gems shown, indexed 0, 1 and 2; wedges clamp their gem count
        /// into that range and use half the value.
        /// </summary>
        public static float[] LabelWidths = new float[] { 42f, 60f, 81f };
        public static float LabelHeight = 18f;
        public static float LeftAdj = 9f;

        public CardHistogramPieWedgeGems WedgePrefab;

        /// <summary>
        /// Turns a 0xRRGGBB value into an opaque Color by taking the high, middle and low bytes as
        /// red, green and blue.
        /// </summary>
        private static Color mc(uint cc) { return new Color32((byte)((cc >> 0x10) & 0xFF), (byte)((cc >> 8) & 0xFF), (byte)(cc & 0xFF), 0xFF); }
        private static Color[][] ColorLookup = null;

        private static void initColorLookup()
        {
            if (ColorLookup == null)
            {
                // One row per mana type plus an extra last row at index ManaType.Count; each row
                // holds three shades, picked by WedgeData.colorIndex.
                ColorLookup = new Color[(int)ManaType.Count + 1][];

                ColorLookup[0] = new[] { mc(0x40B8EA), mc(0x70C3ED), mc(0x96D1F3) };

                ColorLookup[1] = new[] { mc(0xF4EB20), mc(0xF6ED60), mc(0xF9F18C) };

                ColorLookup[2] = new[] { mc(0xED1E24), mc(0xF15B40), mc(0xF68567) };

                ColorLookup[3] = new[] { mc(0x71C055), mc(0x8EC975), mc(0xABD595) };

                ColorLookup[4] = new[] { mc(0xFBA51A), mc(0xFDB64E), mc(0xFEC679) };

                ColorLookup[5] = new[] { mc(0x5252A3), mc(0x756BB0), mc(0x9087C0) };

                // Colorless
                ColorLookup[6] = new[] { mc(0x91E8EA), mc(0x91E8EA), mc(0x91E8EA) };
            }
        }

        /// <summary>
        /// One wedge: either mana1 alone with gems gems, or mana1 and mana2 with gems 0. colorIndex
        /// picks a shade when neighbouring wedges share the same mana.
        /// </summary>
        public class WedgeData
        {
            public ManaType mana1, mana2;
            public int gems, colorIndex, count;

            public WedgeData(ManaType mana1, ManaType mana2, int gems, int count)
            {
                this.mana1 = mana1;
                this.mana2 = mana2;
                this.gems = gems;
                colorIndex = 0;
                this.count = count;
            }
        }

        public bool InitEntries(SortedList<CardHistogramTooltipBase.TooltipKey, int> counts)
        {
            initColorLookup();

            int total;
            var wedges = computeWedgeData(counts, out total);
            // A zero total hides the whole chart and returns false, as do a missing prefab and
            // null counts.
            if (total <= 0 || !XDebug.Verify(WedgePrefab != null && wedges != null))
            {
                gameObject.SetGameObjectActive(false);
                return false;
            }
            else
            {
                gameObject.SetGameObjectActive(true);
            }

            var children = transform.GetChildrenOfType<CardHistogramPieWedgeGems>();
            int prevTotal = 0;
            int c = 0;
            List<Rect> labelPositions = new List<Rect>();
            // Each wedge starts where the previous ones ended: for counts 3 and 1 (total 4) the
            // first gets rotation 0 and arc 0.75, the second rotation 0.75 and arc 0.25.
            for (; c < children.Count && c < wedges.Count; ++c)
            {
                children[c].Init(this, wedges[c], (float)prevTotal / total, (float)wedges[c].count / total, labelPositions);
                prevTotal += wedges[c].count;
            }
            // Children left from an earlier call with more wedges are removed.
            for (; c < children.Count; ++c)
            {
                Destroy(children[c].gameObject);
            }
            for (; c < wedges.Count; ++c)
            {
                var wedge = Instantiate(WedgePrefab, transform);
                wedge.transform.localPosition = Vector3.zero;
                wedge.Init(this, wedges[c], (float)prevTotal / total, (float)wedges[c].count / total, labelPositions);
                prevTotal += wedges[c].count;
            }

            return true;
        }

        private List<WedgeData> computeWedgeData(SortedList<CardHistogramTooltipBase.TooltipKey, int> counts, out int total)
        {
            total = 0;
            if (!XDebug.Verify(counts != null))
            {
                return null;
            }

            var wedges = new List<WedgeData>(); 
            for (int i = 0; i < counts.Count; ++i)
            {
                var key = counts.Keys[i];
                // Keys are read in SortedList order, so wedges follow that order and a merged
                // pattern keeps the position of its first key.
                total += merge(wedges, key, counts.Values[i]);
            }

            // Consecutive wedges with the same mana pair take successive shades, so a one-gem
            // wedge of a type followed by a two-gem wedge of that type get colorIndex 0 and 1; a
            // non-adjacent repeat restarts at 0.
            for (int i = 1; i < wedges.Count; ++i)
            {
                if (wedges[i].mana1 == wedges[i - 1].mana1 && wedges[i].mana2 == wedges[i - 1].mana2)
                {
                    wedges[i].colorIndex = wedges[i - 1].colorIndex + 1;
                }
            }

            return wedges;
        }

        private int merge(List<WedgeData> results, CardHistogramTooltipBase.TooltipKey tooltipKey, int count)
        {
            ManaType mana1, mana2;
            int gems;

            categorizeWedge(tooltipKey, out mana1, out mana2, out gems);
            foreach (var r in results)
            {
                // The match includes the gem count, so one-gem and two-gem costs of the same type
                // stay separate wedges.
                if (r.mana1 == mana1 && r.mana2 == mana2 && r.gems == gems)
                {
                    r.count += count;
                    // Returns count whether merged or added, so total sums every input count.
                    return count;
                }
            }

            results.Add(new WedgeData(mana1, mana2, gems, count));
            return count;
        }

        private void categorizeWedge(CardHistogramTooltipBase.TooltipKey key, out ManaType mana1, out ManaType mana2, out int gems)
        {
            // Clear marks an unset slot. Scanning types in order, the first with a positive gem
            // count sets mana1 and gems, a second sets mana2 and zeroes gems, and a third resets
            // everything.
            mana1 = mana2 = ManaType.Clear;
            gems = 0;
            for (int i = 0; i < key.GemCounts.Length; ++i)
            {
                if (key.GemCounts[i] > 0)
                {
                    if (mana1 == ManaType.Clear)
                    {
                        mana1 = (ManaType)i;
                        // Gems are capped at 3: five gems of one type give that type with gems 3,
                        // while two of one type and one of another give both types with gems 0.
                        gems = XMath.Min(key.GemCounts[i], 3);
                    }
                    else if (mana2 == ManaType.Clear)
                    {
                        mana2 = (ManaType)i;
                        gems = 0;
                    }
                    else
                    {  // More than two mana types in cost?
                        mana1 = mana2 = ManaType.Clear;
                        gems = 0;
                        return;
                    }
                }
            }
        }

        public static void GetWedgeColors(WedgeData wedge, out Color color1, out Color color2)
        {
            // A mana1 at or past ManaType.Count uses the extra last row for both colors.
            if (wedge.mana1 >= ManaType.Count)
            {
                color1 = ColorLookup[(int)ManaType.Count][0];  // Colorless
                color2 = ColorLookup[(int)ManaType.Count][0];
            }
            else if (wedge.mana2 >= ManaType.Count)
            {
                // Single-mana wedges take the shade chosen by colorIndex, clamped to 0..2, and
                // return Color.clear as color2; the gem wedge uses that to hide its inner wedge.
                color1 = ColorLookup[(int)wedge.mana1][XMath.Clamp(wedge.colorIndex, 0, 2)];
                color2 = Color.clear;  // This shouldn't display anyway, since there's no gem in the wedge.
            }
            else
            {
                // Two-mana wedges use each type's first shade, drawn as the outer and inner wedge.
                color1 = ColorLookup[(int)wedge.mana1][0];
                color2 = ColorLookup[(int)wedge.mana2][0];
            }
        }
    }

} // namespace BrisaTec.Ccg

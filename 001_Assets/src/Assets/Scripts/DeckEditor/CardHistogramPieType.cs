/*
 * Builds a pie chart of how many cards of each CardType a card list holds. InitEntries sums counts
 * per type and drops empty types, then gives each wedge a start and an arc proportional to its
 * share. It reuses existing wedge children, destroys extras and instantiates the rest from
 * WedgePrefab. The static color table is filled by InitEntries and read by GetWedgeColor during
 * each wedge's Init.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{

    public class CardHistogramPieType : MonoBehaviour
    {
        /// <summary>
        /// Full label size; wedges pass half of each value to the base placement code, and LeftAdj
        /// pulls labels on the left side back toward the center.
        /// </summary>
        public static float LabelWidth = 40f;
        public static float LabelHeight = 18f;
        public static float LeftAdj = 2f;

        public CardHistogramPieWedgeType WedgePrefab;

        private static Color mc(uint cc) { return new Color32((byte)((cc >> 0x10) & 0xFF), (byte)((cc >> 8) & 0xFF), (byte)(cc & 0xFF), 0xFF); }
        private static Color[] ColorLookup = null;

        private static void initColorLookup()
        {
            if (ColorLookup == null)
            {
                // Indexed by CardType; entries not set below stay default(Color).
                ColorLookup = new Color[(int)CardType.Count];

                // Terrain
                ColorLookup[(int)CardType.Terrain] = mc(0xFFD8A1);

                // Building
                ColorLookup[(int)CardType.Building] = mc(0xC5ACD3);

                // Creature
                ColorLookup[(int)CardType.Creature] = mc(0xD5E6AF);

                // Spell
                ColorLookup[(int)CardType.Spell] = mc(0xABB7DD);
            }
        }

        public class WedgeData
        {
            public CardType type;
            public int count;

            public WedgeData(CardType type, int count)
            {
                this.type = type;
                this.count = count;
            }
        }

        public bool InitEntries(CardList cards)
        {
            initColorLookup();

            int total;
            var wedges = computeWedgeData(cards, out total);
            // A list with no positive counts, a missing prefab or a null list hides the chart and
            // returns false.
            if (total <= 0 || !XDebug.Verify(WedgePrefab != null && wedges != null))
            {
                gameObject.SetGameObjectActive(false);
                return false;
            }
            else
            {
                gameObject.SetGameObjectActive(true);
            }

            List<Rect> labelPositions = new List<Rect>();
            var children = transform.GetChildrenOfType<CardHistogramPieWedgeType>();
            int prevTotal = 0;
            int c = 0;
            // Wedges follow CardType order; for two types with counts 10 and 30 (total 40), the
            // first gets rotation 0 and arc 0.25, the second rotation 0.25 and arc 0.75.
            for (; c < children.Count && c < wedges.Count; ++c)
            {
                children[c].Init(this, wedges[c], (float)prevTotal / total, (float)wedges[c].count / total, labelPositions);
                prevTotal += wedges[c].count;
            }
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

        private List<WedgeData> computeWedgeData(CardList cards, out int total)
        {
            total = 0;
            if (!XDebug.Verify(cards != null))
            {
                return null;
            }

            var counts = new int[(int)CardType.Count];
            foreach (var kvp in cards)
            {
                // Entries with a zero count are skipped; each remaining card's data is looked up
                // by key and its count added to its type's bucket and to the total.
                if (kvp.Value.Count > 0)
                {
                    var data = MTSingleton<CardDatabase>.Instance.GetCardData(kvp.Key);
                    if (XDebug.Verify(data != null && (int)data.type < (int)CardType.Count))
                    {
                        // Cards with missing data or a type past the table are left out of both
                        // the bucket and the total, so the arcs still add up to one.
                        counts[(int)data.type] += (int)kvp.Value.Count;
                        total += (int)kvp.Value.Count;
                    }
                }
            }

            var wedges = new List<WedgeData>();
            for (int t = 0; t < counts.Length; ++t)
            {
                // Only types with cards get a wedge, so a list of a single type produces one full
                // circle.
                if (counts[t] > 0)
                {
                    wedges.Add(new WedgeData((CardType)t, counts[t]));
                }
            }
            return wedges;
        }

        public static Color GetWedgeColor(WedgeData wedge)
        {
            // Falls back to white if InitEntries has not built the table yet or the type lies past
            // its end.
            if (!XDebug.Verify(ColorLookup != null && wedge.type < (CardType)ColorLookup.Length))
                return Color.white;
            return ColorLookup[(int)wedge.type];
        }
    }

} // namespace BrisaTec.Ccg

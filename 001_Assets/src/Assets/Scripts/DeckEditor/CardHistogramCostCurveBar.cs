/*
 * Draws one bar of a cost-curve histogram as a stack of colored segments, one per mana type, each
 * sized against the owning curve's MaxValue. Init binds the curve and empties the bar. Add then
 * raises the card count and splits it among the card's mana types through increment, which creates
 * segments from prefabs on first use, and UpdatePositions restacks them. OnMaxValueChanged and
 * layout changes rerun the sizing. While Curve is null, increment and UpdatePositions do nothing,
 * so Init must come before any Add.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{

    public class CardHistogramCostCurveBar : MonoBehaviour
    {
        public RectTransform Background;
        public Text CountText;

        /// <summary>
        /// Holds at most one segment per mana type; Clear destroys their objects and empties the
        /// map.
        /// </summary>
        private Dictionary<ManaType, ColorSegment> manaTypeToSegment = new Dictionary<ManaType, ColorSegment>();

        public CardHistogramCostCurve Curve { get; private set; }

        /// <summary>
        /// Number of cards in the bar, kept at zero or above by Add; the segments hold fractional
        /// shares of it.
        /// </summary>
        public int Count { get; private set; }

        public void Init(CardHistogramCostCurve curve)
        {
            XDebug.Verify(curve != null);

            Curve = curve;
            // Clear also hides CountText, so a fresh bar shows no number until Add makes Count
            // positive.
            Clear();
        }

        #region MonoBehaviour

        private void Start()
        {
            // An empty bar starts with its number hidden; Add shows it once Count rises above
            // zero.
            if (Count <= 0)
            {
                if (XDebug.Verify(CountText != null))
                {
                    CountText.gameObject.SetActive(false);
                }
            }
        }

        #endregion

        public void Clear()
        {
            foreach (var colorSegment in manaTypeToSegment)
            {
                if (XDebug.Verify(colorSegment.Value != null && colorSegment.Value.Segment != null)) 
                {
                    Destroy(colorSegment.Value.Segment.gameObject);
                }
            }
            manaTypeToSegment.Clear();

            Count = 0;
            CountText.gameObject.SetActive(false);
        }

        public void Add(CardData cardData, int count)
        {
            // Removing more than the bar holds is clamped: with Count 2 and count -5, count
            // becomes -2 and the bar empties; with Count already 0 the call returns with nothing
            // changed.
            if (!XDebug.Verify(Count + count >= 0))
            {
                count = -Count;  // Clear this entire bar.
                if (count == 0)
                    return;
            }

            Count += count;
            if (XDebug.Verify(CountText != null))
            {
                CountText.gameObject.SetActive(Count > 0);
                CountText.text = Count.ToString();
            }

            // Counts the mana types with a positive cost so the card's count can be split evenly;
            // one copy of a card costing in two types adds 0.5 to each segment. A card with no
            // positive cost changes Count and the text but no segment.
            int manaTypes = 0;
            for (int i = 0; i < (int)ManaType.Count; ++i)
            {
                if (cardData.GetCost(i) > 0)
                {
                    ++manaTypes;
                }
            }

            for (int i = 0; i < (int)ManaType.Count; ++i)
            {
                if (cardData.GetCost(i) > 0)
                {
                    increment((ManaType)i, (manaTypes > 0 ? 1f/manaTypes : 1f) * count);
                }
            }

            // Restacking after every Add keeps the segments contiguous as their heights change.
            UpdatePositions();
        }

        private void increment(ManaType manaType, float count)
        {
            if (Curve == null)  // OnDestroy
                return;

            ColorSegment colorSegment;
            // The first card of a mana type creates its segment from the prefab at that type's
            // index, parented to Background without keeping world position.
            if (!manaTypeToSegment.TryGetValue(manaType, out colorSegment))
            {
                var colorSegments = GameDatabase.Instance.prefabs.CardHistogramColorSegments;
                if (XDebug.Verify(colorSegments.IsValidIdx((int)manaType)))
                {
                    var segment = Instantiate(colorSegments[(int)manaType], Background, false);
                    if (manaType == ManaType.Clear)
                    {
                        segment.SetAsFirstSibling();  // Set the dust slightly behind other gems. 
                    }

                    colorSegment = new ColorSegment(segment);
                    manaTypeToSegment[manaType] = colorSegment;
                }
            }

            // Count can fall to or below zero as cards are removed; the height clamp below keeps
            // the segment between empty and full.
            colorSegment.Count += count;

            var divisor = Background.rect.width;
            // Full height is Background height less the count label's width. For Count 3, MaxValue
            // 6, height 200 and label width 20 the segment is 0.5 * 180 = 90 tall; its width is
            // Background width minus Curve.BarPadding.
            var multiplier = Background.rect.height - (CountText != null ? CountText.GetComponent<RectTransform>().rect.width : 0);
            colorSegment.Segment.sizeDelta = new Vector2(divisor - Curve.BarPadding, XMath.Clamp(colorSegment.Count / Curve.MaxValue, 0, 1) * multiplier);
        }
        
        /// <summary>
        /// Resizes every segment against the curve's current MaxValue, using the full Background
        /// height, and restacks them.
        /// </summary>
        public void OnMaxValueChanged(float newMaxValue)
        {
            var divisor = Background.rect.width;  // Background width should be constant, but I don't know how to make Start run after Init.
            var multiplier = Background.rect.height;
            foreach (var colorSegment in manaTypeToSegment.Values)
            {
                colorSegment.Segment.sizeDelta = new Vector2(divisor - Curve.BarPadding, XMath.Clamp(colorSegment.Count / Curve.MaxValue, 0, 1) * multiplier);
            }

            UpdatePositions();
        }

        private void UpdatePositions()
        {
            if (Curve == null)
                return;

            var divisor = Background.rect.width;  // Background width should be constant, but I don't know how to make Start run after Init.
            var multiplier = Background.rect.height;
            // Running total of stacked height, so each segment sits on the ones before it: with
            // heights 30 and 50 the second starts at 30 and the Clear segment at 80.
            var height = 0f;
            for (int i = 0; i < (int)ManaType.Count; ++i)
            {
                ColorSegment segment;
                // Non-Clear types stack first in enum order; Clear is placed after the loop so it
                // always ends up on top.
                if ((ManaType)i != ManaType.Clear && manaTypeToSegment.TryGetValue((ManaType)i, out segment))
                {
                    segment.Segment.anchoredPosition = new Vector2(0f, height);
                    segment.Segment.sizeDelta = new Vector2(divisor - Curve.BarPadding, XMath.Clamp(segment.Count / Curve.MaxValue, 0, 1) * multiplier);
                    height += segment.Segment.sizeDelta.y;
                }
            }
            
            ColorSegment clear;
            if (manaTypeToSegment.TryGetValue(ManaType.Clear, out clear))
            {
                clear.Segment.anchoredPosition = new Vector2(0f, height);
                clear.Segment.sizeDelta = new Vector2(divisor - Curve.BarPadding, XMath.Clamp(clear.Count / Curve.MaxValue, 0, 1) * multiplier);
                height += clear.Segment.sizeDelta.y;
            }
        }

        /// <summary>
        /// Unity calls this when the rect's size changes; segment sizes depend on Background's
        /// rect, so they are recomputed.
        /// </summary>
        public void OnRectTransformDimensionsChange()
        {
            if (Curve != null) // Don't repeatedly call when the object is being created/destroyed.  Not sure if this is necessary.
            {
                UpdatePositions();
            }
        }

        /// <summary>
        /// Pairs a segment's RectTransform with its fractional card count; Count is a float because
        /// a multi-type card adds a share to each type.
        /// </summary>
        private class ColorSegment
        {
            public RectTransform Segment;
            public float Count;

            public ColorSegment(RectTransform segment)
            {
                Segment = segment;
            }
        }
    }

} // namespace BrisaTec.Ccg

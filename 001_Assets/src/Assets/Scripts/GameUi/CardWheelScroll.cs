/*
 * Scroll view that lays the CardWheel's cards out in a row and curls cards past the visible edges
 * back in depth. Init binds the wheel and hooks scroll changes. Each change, or a call to
 * Rearrange, animates every card that is not zoom-locked to the slot GetCardPosition computes from
 * its index and the horizontal scroll position. Layout settings are read from the wheel and fall
 * back to fixed defaults while none is bound. SetSize sizes the content from the card count, and
 * GetCardPosition reads that width back.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class CardWheelScroll : ScrollRect
    {
        public CardWheel CardWheel;

        public float Interval { get { return CardWheel ? CardWheel.Interval : 100; } }
        public Vector3 CardScale { get { return CardWheel ? CardWheel.CardScale : Vector3.one; } }
        public float Side { get { return CardWheel ? CardWheel.Side : 1; } }
        public float RMult { get { return CardWheel ? CardWheel.RMult : 1; } }
        public float XSplay { get { return CardWheel ? CardWheel.XSplay : 1; } }
        public float ZSplay { get { return CardWheel ? CardWheel.ZSplay : 1; } }
        public List<Card> Cards
        {
            get
            {
                if (!XDebug.Verify(CardWheel != null && CardWheel.cards != null))
                {
                    return null;
                }

                return CardWheel.cards;
            }
        }
        public int Count
        {
            get
            {
                if (!XDebug.Verify(CardWheel != null && CardWheel.cards != null))
                {
                    return 0;
                }

                return CardWheel.cards.Count;
            }
        }

        internal void Init(CardWheel cardWheel)
        {
            CardWheel = cardWheel;

            onValueChanged.AddListener(onScroll);
        }

        public void SetSize()
        {
            if (XDebug.Verify(content != null) && CardWheel != null)
            {
                float viewportWidth = viewport != null ? viewport.rect.width : 0;
                // Content is one Interval per card; when that overflows the viewport, half a
                // viewport of extra width is added. For example, 5 cards at Interval 100 in a
                // 300-wide viewport give 500 + 150 = 650.
                float targetWidth = Count * Interval;
                if (targetWidth > viewportWidth)
                {
                    targetWidth += viewportWidth * 0.5f;
                }

                content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
            }
        }

        /// <summary>
        /// The listener's argument is the normalized scroll position and is not used; positions are
        /// recomputed from horizontalNormalizedPosition.
        /// </summary>
        private void onScroll(Vector2 scrollDelta)
        {
            onScroll(scrollDelta, false);
        }

        internal void RepositionCard(Card card, int index, float animationTime, bool isInitialAnimation, Action action)
        {
            Vector3 pos; Quaternion rot; Vector3 sca;
            bool visible = GetCardPosition(index, out pos, out rot, out sca);

            card.SetActive(true, true);

            if (isInitialAnimation)
            {
                card.BeginAnimating();
            }

            // Face visibility is applied only when the animation completes, so a card moving to a
            // hidden edge slot stays visible while it travels.
            AnimPath.Animate(card.gameObject, pos, rot, animationTime, () =>
            {
                card.IsFaceDisabled = !visible;
                card.UpdateFaceActive();

                if (action != null) action();
            });
        }

        public void Rearrange()
        {
            if (CardWheel != null && CardWheel.cards != null)
            {
                onScroll(Vector2.zero);
            }
        }

        protected void onScroll(Vector2 scrollDelta, bool immediate)
        {
            if (!XDebug.Verify(CardWheel != null && CardWheel.cards != null))
            {
                return;
            }

            // Cards use the rearrange duration once the wheel is active and the animate-in
            // duration before that.
            float animTime = CardWheel.Active ? CardWheel.RearrangeTime : CardWheel.AnimateInTime;

            for (int i = 0; i < CardWheel.cards.Count; ++i)
            {
                Card card = CardWheel.cards[i];
                if (card != null && !card.ZoomLocked)
                {
                    RepositionCard(card, i, animTime, false, null);
                }
            }
        }

        public bool GetCardPosition(int index, out Vector3 pos, out Quaternion rot, out Vector3 sca)
        {
            int numCards = Count;
            float totalWidth = XMath.Max(Interval * numCards, content.rect.width);

            float viewportWidth = viewport.rect.width;
            float visibleWidth = viewportWidth * 0.5f;

            // Offset of the view centre from the content centre: zero at normalized position 0.5,
            // and spanning the width that overflows the viewport as the position goes from 0 to 1.
            float contentOffset = XMath.Max(totalWidth - viewportWidth, 0) * (horizontalNormalizedPosition - 0.5f);

            // side is the curl radius at each edge, capped at a quarter of the viewport and forced
            // to zero when all content fits.
            float side = XMath.Min(Interval * Side, viewportWidth / 4);
            if (totalWidth <= viewportWidth) side = 0;

            float leftBoundary = contentOffset - visibleWidth + side;
            float rightBoundary = contentOffset + visibleWidth - side;
            float x = Interval * (index - (numCards - 1) * 0.5f);
            float z = 0;

            bool visible = true;

            // Cards beyond a boundary, with a 2-unit tolerance, bend around a quarter circle of
            // radius side: sin(theta) sets both the x pull-back and the z depth, and past 90
            // degrees the card is pinned and reported hidden. Continuing the 650-wide example at
            // scroll 0.5 with Side, RMult and both splays at 1: side is 75 and the boundaries are
            // ±75. Index 1 sits at x -100, so theta is 25/75 ≈ 0.33, giving x ≈ -99.5 and z ≈
            // 24.5. Index 0 at -200 gives theta ≈ 1.67, which is clamped, so x is -150, z is 75
            // and the card is hidden.
            if (x < leftBoundary - 2f)
            {
                float pushX = (leftBoundary - x) * RMult;
                float r = side;
                float theta = pushX / r;

                if (theta > Math.PI / 2)
                {
                    theta = (float)Math.PI / 2;
                    visible = false;
                }

                x = leftBoundary - r * Mathf.Sin(theta) * XSplay;
                z = r * Mathf.Sin(theta) * ZSplay;
            }
            else if (x > rightBoundary + 2f)
            {
                float pushX = (x - rightBoundary) * RMult;
                float r = side;
                float theta = pushX / r;

                if (theta > Math.PI / 2)
                {
                    theta = (float)Math.PI / 2;
                    visible = false;
                }

                x = rightBoundary + r * Mathf.Sin(theta) * XSplay;
                z = r * Mathf.Sin(theta) * ZSplay;
            }

            // Local content coordinates are converted to world space; rotation follows the scroll
            // rect, and sca is the wheel's card scale.
            pos = content.TransformPoint(new Vector3(x, 0, z));
            sca = CardScale;
            rot = transform.rotation;

            return visible;
        }
    }
}

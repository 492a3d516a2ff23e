/*
 * Builds a 30-day tournament schedule strip that starts today, and keeps its month labels and
 * scroll buttons in step with horizontal scrolling. Awake calls init, which wires the two scroll
 * buttons and sizes the content to fit both edge buttons plus 30 day columns. init then splits the
 * range into one or two month bands and instantiates a subtitle and two track cells for each day.
 * OnScroll recomputes which scroll buttons show and slides each month label so it stays visible
 * inside its band. The scroll buttons add a fling velocity scaled by viewport height, and
 * TournamentScheduleEvent is the component on the event prefab placed on each track.
 */
using BrisaTec.Util;
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;

namespace BrisaTec.Ccg
{
    public class TournamentSchedulePanel : XBandPanel<TournamentSchedulePanel>
    {
        public ScrollRect ScrollRect;
        public LerpToggleBase ScrollLeftButtonLerpToggle;
        public LerpToggleBase ScrollRightButtonLerpToggle;
        public RectTransform ButtonLeft, ButtonRight;
        public LayoutElement MonthYear1, MonthYear2;
        public TMP_Text MonthYearText1, MonthYearText2;
        public HorizontalLayoutGroup SubTitle, TrackA, TrackB;
        public GameObject DaySubTitlePrefab, DayPrefab;
        public TournamentScheduleEvent EventPrefab;

        /// <summary>
        /// How far, in pixels, the content must be scrolled away from an edge before that side's
        /// scroll button turns on.
        /// </summary>
        public float ScrollButtonFadeThreshold = 30;
        /// <summary>
        /// Base button fling speed for a viewport 500 units tall; pageScrollVelocity scales it.
        /// </summary>
        public float PageScrollVelocity = 2000;
        public float MaxPageScrollVelocity = 10000;
        /// <summary>
        /// Width of one day column; the month bands and the content width are multiples of it.
        /// </summary>
        public float DayWidth = 200;
        /// <summary>
        /// Number of days shown, counted from today.
        /// </summary>
        public const int Period = 30;

        protected RectTransform Content
        {
            get { return ScrollRect.content; }
        }
        /// <summary>
        /// Copied from ButtonLeft's preferred width in init; it stays 0 if that layout element is
        /// absent.
        /// </summary>
        protected float ButtonLeftRightWidth { get; set; }
        protected int Month1Days { get; set; }
        protected int Month2Days { get; set; }
        protected float Month1Width { get; set; }
        protected float Month2Width { get; set; }

        protected override void Awake()
        {
            base.Awake();
            init();
        }
        protected void init()
        {
            if (XDebug.Verify(ScrollLeftButtonLerpToggle != null && ScrollRightButtonLerpToggle != null))
            {
                Button buttonLeft = ScrollLeftButtonLerpToggle.GetComponentInChildren<Button>(), buttonRight = ScrollRightButtonLerpToggle.GetComponentInChildren<Button>();

                if (XDebug.Verify(buttonLeft != null && buttonRight != null))
                {
                    // Existing listeners are removed first, so calling init again does not stack
                    // duplicate handlers.
                    buttonLeft.onClick.RemoveAllListeners();
                    // The left button passes +1, a positive velocity that moves the content right
                    // and reveals earlier days; the right button passes -1.
                    buttonLeft.onClick.AddListener(delegate () { onClickScrollButton(1); } );
                    buttonRight.onClick.RemoveAllListeners();
                    buttonRight.onClick.AddListener(delegate () { onClickScrollButton(-1); });
                }
            }

            if (XDebug.Verify(ButtonLeft != null && ButtonRight != null))
            {
                var layout = ButtonLeft.GetComponent<LayoutElement>();
                if (XDebug.Verify(layout != null))
                {
                    // Both edge buttons get the left one's preferred width and no flexible width,
                    // so the layout cannot resize them and the content width set below stays
                    // exact.
                    ButtonLeftRightWidth = layout.preferredWidth;
                    layout.minWidth = ButtonLeftRightWidth;
                    layout.flexibleWidth = 0;
                }
                layout = ButtonRight.GetComponent<LayoutElement>();
                if (XDebug.Verify(layout != null))
                {
                    layout.preferredWidth = ButtonLeftRightWidth;
                    layout.minWidth = ButtonLeftRightWidth;
                    layout.flexibleWidth = 0;
                }
            }

            if (XDebug.Verify(ScrollRect != null && ScrollRect.viewport != null && ScrollRect.content != null))
            {
                // Buttons 100 wide and days 200 wide give 2 * 100 + 30 * 200 = 6200.
                ScrollRect.content.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, ButtonLeftRightWidth * 2 + Period * DayWidth);
            }

            var day = DateTime.Now;
            if (XDebug.Verify(MonthYear1 != null && MonthYear2 != null))
            {
                // Counts today through the month's last day inclusive; on the 20th of a 31-day
                // month this is 31 - 20 + 1 = 12 days, 2400 wide.
                Month1Days = DateTime.DaysInMonth(day.Year, day.Month) - day.Day + 1;
                MonthYear1.preferredWidth = MonthYear1.minWidth = Month1Width = Month1Days * DayWidth;
                if (XDebug.Verify(MonthYearText1 != null))
                {
                    MonthYearText1.text = day.ToString("MMMM yyyy");
                }
                // The second band fills the rest of the period, for example 30 - 12 = 18 days,
                // labelled with the month that starts Month1Days after today. When the current
                // month alone covers 30 or more days, the second band is hidden and its width is
                // 0.
                if (Month1Days < Period)
                {
                    MonoBehaviourUtil.SetGameObjectActive(MonthYear2, true);
                    Month2Days = Period - Month1Days;
                    MonthYear2.preferredWidth = MonthYear2.minWidth = Month2Width = Month2Days * DayWidth;
                    if (XDebug.Verify(MonthYearText2 != null))
                    {
                        MonthYearText2.text = day.AddDays(Month1Days).ToString("MMMM yyyy");
                    }
                }
                else
                {
                    Month2Days = 0;
                    Month2Width = 0;
                    MonoBehaviourUtil.SetGameObjectActive(MonthYear2, false);
                }
            }

            if (XDebug.Verify(SubTitle != null && DaySubTitlePrefab != null && TrackA != null && TrackB != null && DayPrefab != null))
            {
                // Each pass adds one subtitle showing the abbreviated weekday and day number, plus
                // one cell on each track, then advances day; after the loop, day is 30 days after
                // today.
                for (var i = 0; i < Period; ++i)
                {
                    var title = Instantiate(DaySubTitlePrefab, SubTitle.transform).GetComponentInChildren<TMP_Text>();
                    if (XDebug.Verify(title != null))
                    {
                        title.text = day.ToString("ddd d");
                    }
                    Instantiate(DayPrefab, TrackA.transform);
                    Instantiate(DayPrefab, TrackB.transform);
                    day = day.AddDays(1);
                }

                if (XDebug.Verify(EventPrefab != null))
                {
                    // One event is placed on each track at a fixed local x offset, after the day
                    // cells.
                    var _ = Instantiate(EventPrefab, TrackA.transform).GetComponent<RectTransform>();
                    if (XDebug.Verify(_ != null))
                    {
                        _.localPosition = new Vector2(400, 0);
                    }
                    _ = Instantiate(EventPrefab, TrackB.transform).GetComponent<RectTransform>();
                    if (XDebug.Verify(_ != null))
                    {
                        _.localPosition = new Vector2(500, 0);
                    }
                }
            }
        }

        /// <summary>
        /// delta is ignored and everything is recomputed from the ScrollRect's current state, so
        /// this can run on any scroll change.
        /// </summary>
        public virtual void OnScroll(Vector2 delta)
        {
            updateScrollButtonVisibility();
            positionMonthYearText();
        }

        private void positionMonthYearText()
        {
            if (!XDebug.Verify(ScrollRect != null && ScrollRect.viewport != null && ScrollRect.content != null))
            {
                return;
            }
            if (ScrollRect.viewport.rect.width <= 0)
            {
                return;
            }
            // Month bands begin after the left button only while it is active; all positions here
            // are in content coordinates.
            var startPos = ButtonLeft != null && ButtonLeft.gameObject.activeSelf ? ButtonLeftRightWidth : 0;
            var textCenter = positionMonthYearText(startPos, startPos + Month1Width);
            if (XDebug.Verify(MonthYearText1 != null))
            {
                // The label is offset from its band's centre, because textCenter is in content
                // coordinates.
                MonthYearText1.transform.localPosition = new Vector2(textCenter - (startPos + Month1Width / 2), MonthYearText1.transform.localPosition.y);
            }
            textCenter = positionMonthYearText(startPos + Month1Width, startPos + Month1Width + Month2Width);
            if (XDebug.Verify(MonthYearText2 != null))
            {
                MonthYearText2.transform.localPosition = new Vector2(textCenter - (startPos + Month1Width + Month2Width / 2), MonthYearText2.transform.localPosition.y);
            }
        }

        /// <summary>
        /// Returns where to centre a label for the band from left to right, given the visible
        /// window. With a viewport 1000 wide at viewLeft 500 and a band from 0 to 1200, the band
        /// starts off-screen left, so centre = max(500 + 100, 1200 - 1000 / 2) = 700, which lies
        /// inside the clamp range 100 to 1100 for 200-wide days.
        /// </summary>
        private float positionMonthYearText(float left, float right)
        {
            var viewWidth = ScrollRect.viewport.rect.width;
            // Content moved left by x means the visible window starts at -x in content
            // coordinates.
            var viewLeft = -ScrollRect.content.localPosition.x;
            var viewRight = viewLeft + viewWidth;
            float textCenter;
            // A band that covers the whole window centres its label on the window.
            if (left <= viewLeft && right >= viewRight)
            {
                textCenter = viewLeft + viewWidth / 2;
            }
            else if (left >= viewLeft && right <= viewRight)
            {
                textCenter = left + (right - left) / 2;
            }
            else if (left < viewLeft)
            {
                textCenter = XMath.Max(viewLeft + DayWidth / 2, right - XMath.Min(viewWidth, right - left) / 2);
            }
            else
            {
                textCenter = XMath.Min(viewRight - DayWidth / 2, left + XMath.Min(viewWidth, right - left) / 2);
            }
            // Clamping keeps the label at least half a day inside its own band, so it never
            // crosses into the neighbouring month.
            return XMath.Clamp(textCenter, left + DayWidth / 2, right - DayWidth / 2);
        }

        private void updateScrollButtonVisibility()
        {
            // Button visibility is left unchanged while the CardZoom modal state is active.
            if (!ModalStates.Instance.IsActive(ModalState.CardZoom))
            {
                if (ScrollLeftButtonLerpToggle != null && ScrollRightButtonLerpToggle != null)
                {
                    // The left button turns on once the content is moved further left than the
                    // threshold, for example x = -31 with a threshold of 30. The right button
                    // stays on while the content's right edge lies more than the threshold past
                    // the viewport.
                    ScrollLeftButtonLerpToggle.IsOn = Content.localPosition.x < -ScrollButtonFadeThreshold;
                    ScrollRightButtonLerpToggle.IsOn = Content.localPosition.x + Content.rect.width > ScrollRect.viewport.rect.width + ScrollButtonFadeThreshold;
                }
            }
        }

        private float pageScrollVelocity
        {
            // Scales with viewport height: 2000 at 500 tall and 4000 at 1000 tall.
            get { return PageScrollVelocity * ScrollRect.viewport.rect.height / 500; }
        }

        private void setScrollRectVelocity(float velocity)
        {
            if (XDebug.Verify(ScrollRect != null))
            {
                // The normalized position is pulled just inside 0 and 1 before the velocity is
                // set, so the fling starts from within the scroll range and not exactly on an end.
                ScrollRect.horizontalNormalizedPosition = Mathf.Clamp(ScrollRect.horizontalNormalizedPosition, 0.001f, 0.999f);
                ScrollRect.velocity = new Vector2(velocity, 0);
            }
        }

        private void onClickScrollButton(float direction)
        {
            // Any leftward current velocity is dropped to 0 before one page is added, and the sum
            // is then clamped; for example, 9000 + 2000 = 11000 is clamped to 10000.
            float scrollVelocity = XMath.Clamp(XMath.Max(0, ScrollRect.velocity.x) + pageScrollVelocity * direction, -MaxPageScrollVelocity, MaxPageScrollVelocity);
            setScrollRectVelocity(scrollVelocity);
        }
    }

    public class TournamentScheduleEvent : MonoBehaviour, IPointerDownHandler, IEventSystemHandler, IPointerUpHandler, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
    {
        public void OnPointerDown(PointerEventData eventData)
        {
        }

        public void OnPointerUp(PointerEventData eventData)
        {
        }

        public void OnPointerClick(PointerEventData eventData)
        {
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }
    }
}

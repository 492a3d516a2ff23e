/*
 * Fills one row of the ranked ladder from a ladder entry: alternating background, a border on the
 * local player's row, an up, even or down arrow from the RP change, and the rank, RP, peak,
 * record, streak and last-online texts. SetData must run first, because it stores the owning
 * RankedPanel, which supplies the sprites and colors and later receives the player click. Name and
 * portrait clicks come back through onClickPlayer, which forwards only context-button clicks while
 * MainMenu2 exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class RankedLadderEntry : XPanel
    {
        public Image Background;
        public Image Border;
        public Image Movement; // arrow up or down
        public Text Num;
        public RawImage Portrait;
        public Text Name;
        public Text Guild;
        public Text Rank;
        public Text RP;
        public Text Peak;
        public Text WinLoss;
        public Text Streak; // play streak
        public Text Last; // last online

        /// <summary>
        /// Set by SetData and read later by onClickPlayer, so clicks before the first SetData reach
        /// no panel.
        /// </summary>
        RankedPanel panel;

        public void SetData(RankedPanel panel, int index, RankTier tier, LeagueInfo.LadderEntry data)
        {
            this.panel = panel;

            // Set background, border, and movements
            if (XDebug.Verify(Background != null))
            {
                // Only odd indexes show the background, so rows 2, 4, 6 and so on are striped.
                Background.enabled = index % 2 == 1;
                Background.color = panel.BackgroundNormal;
            }

            if (XDebug.Verify(Border != null))
            {
                // The border marks the row of the logged-in account.
                bool meMe = data.Id == ClientController.Instance.AccountId;
                Border.gameObject.SetActive(meMe);
            }

            // The color comes from the tier passed in, not from this entry's own RP, and is reused
            // for the name and the rank code.
            Color textColor = Ranking.GetRankColor(tier);

            if (XDebug.Verify(panel != null && Movement != null))
            {
                int startRP = data.PrevRP;
                // Integer division truncates toward zero and drops the last digit, so any change
                // from -9 to +9 counts as even: 1507 after 1500 gives 7/10*10 = 0, while 1485
                // after 1500 gives -15/10*10 = -10, which is down.
                int change = (data.RP - startRP)/10*10;
                if (change < 0)
                {
                    // Down
                    if (XDebug.Verify(panel.MovementUp != null))
                    {
                        // The down arrow reuses the up sprite and flips it vertically with a y
                        // scale of -1.
                        Movement.sprite = panel.MovementUp;
                        Movement.color = panel.ColorDown;
                        RectTransform rect = Movement.GetComponent<RectTransform>();
                        if (XDebug.Verify(rect != null))
                        {
                            rect.localScale = new Vector3(1, -1, 1);
                        }
                    }
                }
                else if (change == 0)
                {
                    // Even
                    if (XDebug.Verify(panel.MovementEven != null))
                    {
                        Movement.sprite = panel.MovementEven;
                        Movement.color = panel.ColorEven;
                    }
                }
                else
                {
                    // Up
                    if (XDebug.Verify(panel.MovementUp != null))
                    {
                        Movement.sprite = panel.MovementUp;
                        Movement.color = panel.ColorUp;
                        RectTransform rect = Movement.GetComponent<RectTransform>();
                        if (XDebug.Verify(rect != null))
                        {
                            // Puts the scale back to 1, so a flip from an earlier SetData call on
                            // this row does not remain.
                            rect.localScale = new Vector3(1, 1, 1);
                        }
                    }
                }
            }

            // Set other text
            if (XDebug.Verify(Num != null))
            {
                // Rows are shown 1-based, so index 0 displays as 1.
                Num.text = (index + 1).ToString();
                Num.color = panel.GrayText;
            }

            PlayerEntryContext pec = new PlayerEntryContext(data);
            MatchHistoryEntry.SetPlayerName(Name, pec, onClickPlayer, textColor, textColor);
            MatchHistoryEntry.SetPlayerPortrait(Portrait, pec, onClickPlayer);

            if (XDebug.Verify(Guild != null))
            {
                Guild.text = "";
                Guild.color = panel.GrayText;
            }

            if (XDebug.Verify(Rank != null))
            {
                // The rank code is worked out from this entry's RP, while its color is the passed
                // tier's color.
                Rank.text = Ranking.GetRankCode(Ranking.GetRankTierFromRP(data.RP), Ranking.GetRankLevelFromRP(data.RP));
                Rank.color = textColor;
            }

            if (XDebug.Verify(RP != null))
            {
                // In multi seasons the ladder list will include RP over 10000
                int rp = XMath.Clamp(data.RP - ((int)tier - 1)*10000, 0, 9999);
                // Show the decimal for progression towards next level
                RP.text = string.Format("{0:00}.{1}", (rp % 1000) / 10, (rp % 1000) % 10);
                // Within the tier, the thousands digit is dropped and the rest shown with one
                // decimal. For example, with RP 12345 and a tier whose int value is 2: 12345 -
                // 10000 = 2345, 2345 % 1000 = 345, which shows as "34.5"; an rp of 5 shows as
                // "00.5".
                RP.color = panel.GrayText;
            }

            if (XDebug.Verify(Peak != null))
            {
                // Taking the max means a stored peak below the current RP still shows the current
                // rank.
                int peakRP = XMath.Max(data.Peak, data.RP);
                RankTier peakTier = Ranking.GetRankTierFromRP(peakRP);
                Peak.text = Ranking.GetRankCode(peakTier, Ranking.GetRankLevelFromRP(peakRP));
                Peak.color = Ranking.GetRankColor(peakTier);
            }

            if (XDebug.Verify(WinLoss != null))
            {
                // Shown as wins-losses-ties.
                WinLoss.text = string.Format("{0}-{1}-{2}", data.W, data.L, data.T);
                WinLoss.color = panel.GrayText;
            }

            if (XDebug.Verify(Streak != null))
            {
                if (data.S > 0)
                {
                    Streak.text = string.Format("+{0}", data.S);
                    Streak.color = Color.green;
                }
                else if (data.S < 0)
                {
                    // A negative streak already carries its minus sign, so no prefix is added.
                    Streak.text = data.S.ToString();
                    Streak.color = Color.red;
                }
                else
                {
                    // A zero streak shows a dash in gray.
                    Streak.text = "-";
                    Streak.color = panel.GrayText;
                }
            }

            if (XDebug.Verify(Last != null))
            {
                Last.text = RankedPanel.getAgeString(data.Last, "online");
                Last.color = panel.GrayText;
            }
        }

        void onClickPlayer(PlayerEntryContext playerEntry, RectTransform clickedTransform, PointerEventData data)
        {
            // Only context-button clicks, and only while MainMenu2 is instantiated, are passed to
            // the panel.
            if (InputNormalizer.IsContextButtonClicked(data) && MainMenu2.IsInstantiated)
            {
                if (XDebug.Verify(panel != null))
                {
                    panel.OnClickPlayer(playerEntry, clickedTransform, data);
                }
            }
        }
    }
}

/*
 * Fills one row of the ranked match list: both players' names, portraits and rank codes, a border
 * when the local account played, the result with a winner marker, the match age, and a Watch
 * button that asks the owning RankedPanel to replay the game. SetData stores the panel and GameId,
 * which the Watch listener and the pointer and click handlers use later. Pointer enter and exit
 * are passed to the panel together with this row. RankedPanelParams is a separate plain holder for
 * the panel's tab, tier, league, scroll position and profile-panel state.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;


using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class RankedMatchEntry : XPanel, IPointerEnterHandler, IPointerExitHandler
    {
        public Image Background;
        public Image Border;
        public Button Watch;
        public RawImage Portrait1;
        public Text Player1;
        public Text Guild1;
        public Text Rank1;
        public Text Result;
        public Image P1Wins;
        public Image P2Wins;
        public RawImage Portrait2;
        public Text Player2;
        public Text Guild2;
        public Text Rank2;
        public Text Age;

        RankedPanel panel;

        /// <summary>
        /// Kept so the Watch listener can read it and other code can tell which game this row
        /// shows.
        /// </summary>
        public DBID GameId { get; private set; }

        public void SetData(RankedPanel panel, int index, RankTier tier, RnkMatchEntry data)
        {
            this.panel = panel;
            GameId = data.GameId;
            // The watch point of view defaults to the first player, or to DBID.Invalid when there
            // are no players. The border loop below may replace it.
            DBID pov = (data.Players != null && data.Players.Length > 0) ? data.Players[0].Id : DBID.Invalid;

            if (XDebug.Verify(Background != null))
            {
                Color resolvedColor = panel.BackgroundNormal;
                // Rows are striped by alpha instead of by enabling: odd indexes are opaque, even
                // ones fully transparent.
                resolvedColor.a = index % 2 == 1 ? 1.0f : 0.0f;
                Background.color = resolvedColor;
            }

            if (XDebug.Verify(Border != null))
            {
                bool meMe = false;
                foreach (BaseMatchEntry.Player player in data.Players)
                {
                    if (player.Id == ClientController.Instance.AccountId)
                    {
                        meMe = true;
                        pov = player.Id; // I want to watch from the point of view of the account in the match I belong to
                        break;
                    }
                }

                Border.gameObject.SetActive(meMe);
            }

            if (XDebug.Verify(data.Players != null && data.Players.Length >= 2))
            {
                // Player slots 0 and 1 fill the left and right sides; this runs only when at least
                // two players exist.
                setPlayer(Player1, Portrait1, Guild1, Rank1, data, 0);
                setPlayer(Player2, Portrait2, Guild2, Rank2, data, 1);
            }

            if (XDebug.Verify(Result != null && Age != null && P1Wins != null && P2Wins != null))
            {
                // int.MinValue marks a match without a result, so it shows pending and in-progress
                // texts and hides both win markers.
                if (data.Result == int.MinValue)
                {
                    Result.text = Localization.Get("resultPending");
                    Result.color = Color.yellow;

                    Age.text = Localization.Get("inprogress");
                    Age.color = panel.GrayText;

                    P1Wins.gameObject.SetActive(false);
                    P2Wins.gameObject.SetActive(false);
                }
                else
                {
                    // Results of 10000 or more in size show as "0". The win markers below still
                    // follow the sign.
                    if (data.Result <= -10000 || data.Result >= 10000)
                    {
                        Result.text = "0";
                        Result.color = Color.yellow;
                    }
                    else if (data.Result == 0)
                    {
                        Result.text = Localization.Get("tieResult");
                        Result.color = panel.GrayText;
                    }
                    else
                    {
                        // The result is shown in tenths and without its sign, so 57 and -57 both
                        // become "5.7". The side that won is shown only by the markers below.
                        Result.text = string.Format("{0}.{1}", XMath.Abs(data.Result / 10), XMath.Abs(data.Result % 10));
                        Result.color = Color.yellow;
                    }

                    // A positive result marks player 1 as the winner and a negative one marks
                    // player 2; a tie shows neither.
                    P1Wins.gameObject.SetActive((data.Result > 0));
                    P2Wins.gameObject.SetActive((data.Result < 0));

                    Age.text = RankedPanel.getAgeString(data.Time);
                    Age.color = panel.GrayText;
                }
            }

            if (XDebug.Verify(Watch != null))
            {
                // Watching needs a login and a valid game id. When disabled, the button shows the
                // gray disabled color.
                bool interactable = ClientController.Instance.IsLoggedIn && GameId != DBID.Invalid;

                ColorBlock buttonColors = Watch.colors;
                buttonColors.normalColor = Color.yellow;
                buttonColors.disabledColor = panel.GrayText;
                Watch.colors = buttonColors;

                Watch.interactable = interactable;
                // Clearing the listeners first stops repeated SetData calls on a reused row from
                // stacking several watch handlers.
                Watch.onClick.RemoveAllListeners();
                Watch.onClick.AddListener(() => {
                    // The button disables itself on click, so later clicks do nothing until
                    // SetData runs again.
                    Watch.interactable = false;
                    if (XDebug.Verify(panel != null))
                    {
                        panel.WatchMatch(new MatchEntryContext(MatchType.Versus, GameId, data.Result, data.Time), pov);
                    }
                });
            }
        }

        void setPlayer(Text nameText, RawImage portrait, Text guildText, Text rankText, RnkMatchEntry data, int playerIndex)
        {
            // Any missing text, data or out-of-range slot makes this return and leave the slot as
            // it was.
            if (!XDebug.Verify(nameText != null && data != null && data.Players != null && playerIndex >= 0 && playerIndex < data.Players.Length))
            {
                return;
            }

            Color rankColor = Color.gray;
            string rankString = "";
            // A negative RP leaves the rank color gray and the rank code empty.
            if (data.Players[playerIndex].RP >= 0)
            {
                RankTier tier = Ranking.GetRankTierFromRP(data.Players[playerIndex].RP);
                int level = Ranking.GetRankLevelFromRP(data.Players[playerIndex].RP);

                rankColor = Ranking.GetRankColor(tier);
                rankString = data.Players[0].IsMob ? "" : Ranking.GetRankCode(tier, level);
            }

            // The name color is the rank color brightened by 20% and capped at 1 per channel: r
            // 0.9 becomes 1.08, which is clamped to 1.0.
            Color nameColor = new Color(XMath.Clamp(rankColor.r*1.2f, 0.0f, 1.0f), XMath.Clamp(rankColor.g*1.2f, 0.0f, 1.0f), XMath.Clamp(rankColor.b*1.2f, 0.0f, 1.0f), 1.0f);

            PlayerEntryContext pec = new PlayerEntryContext(MatchType.Versus, data.GameId, data.Result, data.Time, data.Players[playerIndex]);
            MatchHistoryEntry.SetPlayerName(nameText, pec, onClickPlayer, rankColor, nameColor);
            MatchHistoryEntry.SetPlayerPortrait(portrait, pec, onClickPlayer);
            // The text color is set back to the plain rank color after SetPlayerName has run.
            nameText.color = rankColor;

            if (XDebug.Verify(guildText != null))
            {
                guildText.text = "";
                guildText.color = panel.GrayText;
            }

            if (XDebug.Verify(rankText != null))
            {
                rankText.text = rankString;
                rankText.color = rankColor;
            }
        }

        void onClickPlayer(PlayerEntryContext playerEntry, RectTransform clickedTransform, PointerEventData data)
        {
            // As on ladder rows, only context-button clicks while MainMenu2 exists reach the
            // panel.
            if (InputNormalizer.IsContextButtonClicked(data) && MainMenu2.IsInstantiated)
            {
                if (XDebug.Verify(panel != null))
                {
                    panel.OnClickPlayer(playerEntry, clickedTransform, data);
                }
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (XDebug.Verify(panel != null))
            {
                // The panel receives this row, so it can tell which match the pointer is over.
                panel.OnPointerEnter(this, eventData);
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (XDebug.Verify(panel != null))
            {
                panel.OnPointerExit(this, eventData);
            }
        }
    }

    /// <summary>
    /// Holds enough state to rebuild the ranked panel: the selected tab, tier, league, list scroll
    /// position and the open player-profile parameters.
    /// </summary>
    public class RankedPanelParams
    {
        // public constructor so it can be serialized to json
        public RankedPanelParams(int tab, RankTier tier, DBID league, float scrollPos, ShowPlayerProfileParams playerProfilePanelParams)
        {
            Tab = tab;
            Tier = tier;
            League = league;
            ScrollPos = scrollPos;
            PlayerProfilePanelParams = playerProfilePanelParams;
        }

        public int Tab;
        public RankTier Tier;
        public DBID League;
        public float ScrollPos;
        public ShowPlayerProfileParams PlayerProfilePanelParams;
    }
}

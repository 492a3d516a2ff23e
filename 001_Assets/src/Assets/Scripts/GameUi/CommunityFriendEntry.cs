/*
 * Fills one friend row of the community list from a ClientSocialFriend: name, portrait, an empty
 * guild text, a status line and an optional favorite button. The status line picks a localized
 * string, and a pending challenge takes priority over the in-game, spectating, online or offline
 * state. Clicking the favorite button disables it and asks ClientSocialManager to favorite or
 * unfavorite the account, depending on IsFavorite.
 */
namespace BrisaTec.Ccg
{
    using System;
    using System.Linq;
    using BrisaTec;
    using BrisaTec.Util;
    using UnityEngine;
    using UnityEngine.UI;

public class CommunityFriendEntry : CommunityRelationEntry {
    public RawImage Portrait;
    public Text Guild;
    public Text Status;
    public Button Favorite;
    public bool IsFavorite { get; set; }
    public void SetData(ClientSocialFriend csf, bool canFav) {
        // onClickFavorite later looks up the name and picture by this AccountId.
        this.AccountId = csf.AccountId;
        if (XDebug.Verify(this.Name != null)) {
            this.Name.text = csf.Name != null ? csf.Name : "";
        }
        if (XDebug.Verify(this.Portrait != null)) {
            // The portrait changes only for a valid Pic with a loaded texture; otherwise the
            // previous texture stays.
            if (csf.Pic != GUID.Invalid) {
                Texture2D texture = CardUtil.LoadTexture(csf.Pic, ArtTextureQuality.Default);
                if (XDebug.Verify(texture != null)) {
                    this.Portrait.texture = texture;
                }
            }
        }
        if (XDebug.Verify(Guild != null)) {
            this.Guild.text = "";
        }
        if (XDebug.Verify(this.Status != null)) {
            this.Status.text = getStatus(csf);
        }
        if (XDebug.Verify(this.Favorite != null)) {
            this.Favorite.gameObject.SetActive(canFav);
            if (canFav) {
                if (XDebug.Verify(CommunityPanel.Instance != null && CommunityPanel.Instance.FavoriteOn != null && CommunityPanel.Instance.FavoriteOff != null)) {
                    this.IsFavorite = (csf.Flags & SocialFlags.Favorite) != 0;
                    setFavoriteIcon(this.IsFavorite);
                    // Listeners are cleared first so that repeated SetData calls don't stack click
                    // handlers, and interactable is restored because onClickFavorite turns it off.
                    this.Favorite.onClick.RemoveAllListeners();
                    this.Favorite.interactable = true;
                    this.Favorite.onClick.AddListener(() => { onClickFavorite(); });
                }
            }
        }
        setContextMenu();
    }
    private string getStatus(ClientSocialFriend csf) {
        string status = "";
        MatchType matchType;
        bool isChallengingAlly, isAccepted;
        if (ClientSocialManager.Instance.TryGetChallengeInfo(csf.AccountId, out matchType, out isChallengingAlly, out isAccepted)) {
            // Accepted takes priority over challenging an ally, then plain challenging, with a 2v2
            // suffix for TwoHG matches. A missing key falls through to the presence status below.
            if (Localization.TryGet(isAccepted ? "SocialStatus_Accepted" : (isChallengingAlly ? "SocialStatus_ChallengingAlly" : "SocialStatus_Challenging"), out status)) {
                if (matchType == MatchType.TwoHG) {
                    status += Localization.Get("SocialStatus_2v2");
                }
                return status;
            }
        }
        // DateTime.MaxValue marks a friend as online. A valid GameId means in a game: a real
        // MatchType gives the match-specific in-game string, and None gives spectating. A missing
        // key falls back to Online.
        if (csf.LastOnline == DateTime.MaxValue) {
            // Online
            if (csf.GameId != DBID.Invalid) {
                // In-game
                if (csf.MatchType != MatchType.None) {
                    if (Localization.TryGet(SocialNotification.GetMatchTypeFormatString("SocialStatus_InGame", csf.MatchType), out status)) {
                        return status;
                    }
                } else {
                    if (Localization.TryGet("SocialStatus_Spectating", out status)) {
                        return status;
                    }
                }
            }
            Localization.TryGet("SocialStatus_Online", out status);
            return status;

        } else if (csf.LastOnline >= DateTime.MinValue) {
            // Offline
            Localization.TryGet("SocialStatus_Offline", out status);
            return status;
        }
        return status;
    }
    private void setFavoriteIcon(bool isFavorite) {
        Image im = this.Favorite.image;
        if (im != null) {
            im.sprite = isFavorite ? CommunityPanel.Instance.FavoriteOn : CommunityPanel.Instance.FavoriteOff;
        }
    }
    private void onClickFavorite() {
        // Does nothing in stand-alone mode.
        if (!XDebug.Verify(!ClientController.Instance.IsStandAlone)) {
            return;
        }
        // The button stays disabled until SetData runs again, which blocks repeated requests.
        this.Favorite.interactable = false;
        string name;
        GUID pic;
        long titleId;
        ClientSocialManager.Instance.Lookup(this.AccountId, out name, out pic, out titleId);
        // IsFavorite and the icon are not changed here; they update only through SetData.
        var action = this.IsFavorite ? SocialAction.Unfavorite : SocialAction.Favorite;
        ClientSocialManager.Instance.PerformSocialAction(action, name, this.AccountId, pic, DateTime.UtcNow);
    }

}
}

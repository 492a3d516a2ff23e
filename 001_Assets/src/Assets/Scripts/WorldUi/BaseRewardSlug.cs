/*
 * Builds one reward card for a level row. init records the row's panel, index, rewards and level,
 * and hides every optional section. It then shows a claim button, a completed state, or upcoming
 * rewards with progress, depending on how the row's level compares with the player's current
 * level. setRewards packs the usable entries of the reward bundle into consecutive slots of the
 * Rewards slot array and hides the slots left over. onClickClaim and updateProgress are virtual
 * hooks with empty bodies here. onShownRewards hides the reward display, refreshes both scroll
 * views of the owning panel and makes it interactable again.
 */
using JetBrains.Annotations;
using System;
using UnityEngine;
using UnityEngine.UI;
using BrisaTec.Util;
using System.Diagnostics.CodeAnalysis;

namespace BrisaTec.Ccg
{
    /// <summary>
    /// Base class for level and maat reward scroll reward view. Basically, it's a UI card.
    /// </summary>
    public class BaseRewardSlug : XPanel
    {
        [Header("Refs")]
        public Image Background;
        public Text Title;
        public GameObject RewardsPanel;
        /// <summary>
        /// Slot views that setRewards fills from index 0 upward; slots left over after filling are
        /// deactivated.
        /// </summary>
        public PlayerLevelSlugReward[] Rewards;
        public ProgressBar ProgressBar;
        public GameObject ClaimPanel;
        public ProxyButton ClaimButton;
        public GameObject CompletePanel;
        public Text ClaimedText;
        public Text XP;

        // state
        protected PlayerProfileDetailsPanel panel;
        protected Rewards rewards;
        private int index;
        private int rewardLevel;

        public PlayerProfileDetailsPanel Panel { get { return panel; } }
        public int Index { get { return index; } }
        public int RewardLevel { get { return rewardLevel; } }
        public Rewards LevelRewards { get { return rewards; } }

        /// <summary>
        /// Initializes the card. Spends some time to load icons and estimate progress.
        /// Called from PlayerLevelScrollView and MaatScrollView .
        /// </summary>
        protected void init(PlayerProfileDetailsPanel panel, int index, Color backgroundColor, Rewards rewards,
                            int rewardLevel, Color rewardSocketColor, int curLevel, [CanBeNull] BitSet claimedRewards)
        {
            this.panel = panel;
            this.index = index;
            this.rewards = rewards;
            this.rewardLevel = rewardLevel;

            // Every section is first reset to hidden, so nothing stays visible from the card's
            // earlier state; each step is skipped when its reference check fails.
            if (XDebug.Verify(Background != null))
                Background.color = backgroundColor;
            if (XDebug.Verify(Title != null))
                Title.text = RewardLevel.ToString();
            if (XDebug.Verify(RewardsPanel != null))
                RewardsPanel.SetActive(false);
            if (XDebug.Verify(CompletePanel != null))
                CompletePanel.SetActive(false);
            if (XDebug.Verify(ClaimPanel != null))
                ClaimPanel.SetActive(false);
            if (XDebug.Verify(ProgressBar != null))
                ProgressBar.gameObject.SetActive(false);
            if (XDebug.Verify(XP != null))
                XP.gameObject.SetActive(false);

            // A null or empty bundle counts as no rewards; the card still shows its level but
            // offers no claim.
            bool hasRewards = rewards != null && rewards.Count > 0;

            // Reached levels (rewardLevel at or below curLevel) are either claimable or complete;
            // e.g. rewardLevel 5 with curLevel 7 takes this branch, while rewardLevel 8 goes to
            // the else branch.
            if (rewardLevel <= curLevel)
            {
                // Claim state is one bit per reward level; a null set means the row is treated as
                // unclaimed.
                bool rewardClaimed = claimedRewards != null && claimedRewards.Get(rewardLevel);
                // Starts as hasRewards so that, when RewardsPanel is missing and setRewards is
                // skipped, a non-empty bundle still counts as valid.
                bool hasValidRewards = hasRewards;
                if (XDebug.Verify(RewardsPanel != null) && hasRewards)
                    hasValidRewards = setRewards(panel, rewards, rewardSocketColor, rewardClaimed);

                // claim?
                if (XDebug.Verify(ClaimPanel != null) && !rewardClaimed && hasRewards && hasValidRewards)
                {
                    // Claim is offered only when this level's bit is unset and setRewards filled
                    // at least one slot; e.g. bit 5 unset with a gold reward of 100 shows the
                    // claim button for level 5.
                    ClaimPanel.SetActive(true);
                    ClaimButton.SetButtonClickHandler(onClickClaim);
                }
                else if (XDebug.Verify(CompletePanel != null))
                {
                    // Reached both by claimed rows and by rows with nothing valid to claim;
                    // ClaimedText shows only for a non-empty bundle, so an empty level shows the
                    // complete panel without the claimed label.
                    CompletePanel.SetActive(true);
                    if (XDebug.Verify(ClaimedText != null))
                        ClaimedText.gameObject.SetActive(hasRewards);
                }
            }
            else // showPlayerRewards && other reward, neither claimed nor unclaimed
            {
                // Unreached levels show their rewards as unclaimed and leave the progress display
                // to updateProgress.
                if (XDebug.Verify(RewardsPanel != null) && hasRewards)
                    setRewards(panel, rewards, rewardSocketColor, false);
                updateProgress(curLevel);
            }
        }

        /// <summary>
        /// Handles button click in the reward row to claim reward at the row.
        /// </summary>
        protected virtual void onClickClaim()
        {
        }

        /// <summary>
        /// Empty here; init calls it with the player's current level only for rows not yet reached.
        /// </summary>
        protected virtual void updateProgress(int curLevel)
        {
        }

        /// <summary>
        /// Restores the panel after rewards were shown: hides the reward controller, refreshes both
        /// scroll views so changed icons are redrawn, and re-enables input.
        /// </summary>
        protected void onShownRewards()
        {
            RewardsController.Instance.Hide();

            // refresh the scroll views since we may have auto claimed the rewards, whose icons have slightly changed here
            panel.RefreshPlayerLevelScroll();
            panel.RefreshMaatRewardScroll();

            panel.Interactable = true;
        }

        /// <summary>
        /// Sets maat or player level bundle rewards at the reward slug row.
        /// </summary>
        // ReSharper disable once CyclomaticComplexity
        [SuppressMessage("ReSharper", "CyclomaticComplexity")]
        protected bool setRewards(PlayerProfileDetailsPanel panel, Rewards rewards, Color rewardSocketColor, bool claimed)
        {
            // Returns false without touching any slot when the bundle is null.
            if (XDebug.Verify(rewards != null) == false)
                return false;
            // i is the next free slot and advances only when a slot is actually filled, so skipped
            // entries leave no gaps. E.g. gold 0, essence 50, then an item with a sprite: gold is
            // skipped, essence takes slot 0, the item takes slot 1, and slots from 2 on are
            // hidden.
            int i = 0;
            foreach (Rewards.Reward reward in rewards)
            {
                switch (reward.type)
                {
                    case BrisaTec.Ccg.Rewards.Type.Gold:
                        // Amounts of zero or less are skipped without using a slot.
                        if (reward.value.iValue > 0)
                        {
                            if (XDebug.Verify(Rewards[i] != null && Rewards[i].SetReward(this, i, panel.RewardCoin, reward.value.iValue, rewardSocketColor, claimed)))
                                i++;
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.Essence:
                        if (reward.value.iValue > 0)
                        {
                            if (XDebug.Verify(Rewards[i] != null && Rewards[i].SetReward(this, i, panel.RewardEssence, reward.value.iValue, rewardSocketColor, claimed)))
                                i++;
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.Item:
                        // The item's icon is looked up from its GUID; the entry is skipped if no
                        // sprite is found or the amount is not positive.
                        var iGuid = new GUID(reward.value.ulValue);
                        var itemSprite = GameDatabase.Instance.GetSpriteFromItemGuid(iGuid);
                        if (reward.value.iValue > 0)                        
                        {
                            if (XDebug.Verify(Rewards[i] != null && itemSprite != null && Rewards[i].SetReward(this, i, itemSprite, reward.value.iValue, rewardSocketColor, claimed)))                                                                                                                  
                                i++;                            
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.PlayerModifier:
                        var mGuid = new GUID(reward.value.ulValue);
                        if (XDebug.Verify(mGuid != GUID.Invalid && Rewards[i] != null))
                        {
                            // Modifiers, portraits and cardbacks show an unlocked state instead of
                            // an amount; they count as unlocked when the row is claimed or the
                            // player already owns that GUID.
                            bool unlocked = claimed
                                            || ClientController.Instance.UnlockedRelics.Contains(mGuid);
                            var modifierSprite = PathIcon.LoadIcon(mGuid, "_normal");
                            if (XDebug.Verify(modifierSprite != null && Rewards[i].SetReward(this, i, modifierSprite, unlocked)))
                                i++;
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.Portrait:
                        var pGuid = new GUID(reward.value.ulValue);
                        if (XDebug.Verify(pGuid != GUID.Invalid && Rewards[i] != null))
                        {
                            bool unlocked = claimed
                                            || ClientController.Instance.PlayerData.UnlockedPlayerPortraits.Contains(pGuid);
                            // Portraits are set from the GUID itself rather than from a loaded
                            // sprite.
                            if (Rewards[i].SetPortraitReward(this, i, pGuid, unlocked))
                                i++;
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.Cardback:
                        var cbGuid = new GUID(reward.value.ulValue);
                        if (XDebug.Verify(cbGuid != GUID.Invalid && Rewards[i] != null))
                        {
                            bool unlocked = claimed
                                            || ClientController.Instance.PlayerData.UnlockedCardbacks.Contains(cbGuid);
                            // Every cardback uses the panel's shared RewardCardback sprite rather
                            // than a per-GUID icon.
                            if (Rewards[i].SetReward(this, i, panel.RewardCardback, unlocked))
                                i++;
                        }
                        break;

                    case BrisaTec.Ccg.Rewards.Type.ScheduledWildCard:
                        CardSet set;
                        CardRarity rarity;
                        int goldValue;
                        int value = reward.value.iValue;
                        // The packed reward is unpacked into a card set and rarity, which pick the
                        // wild card icon; the slot then shows the reward's integer value as its
                        // amount.
                        if (XDebug.Verify(BrisaTec.Ccg.Rewards.UnpackScheduledWildCard(reward, out set, out rarity, out goldValue)))
                        {
                            var s = GameDatabase.Instance.GetWildCardIcon(set, rarity);

                            if (reward.value.iValue > 0)
                            {
                                if (XDebug.Verify(Rewards[i] != null && s != null && Rewards[i].SetReward(this, i, s, value, rewardSocketColor, claimed)))
                                    i++;
                            }
                        }
                        break;
                }
            }

            // Captured before the loop below advances i to the end of the array.
            bool hasValidRewardSlot = i > 0;

            // Deactivates every slot from the first unused one to the end.
            for (; i < Rewards.Length; i++)
                if (XDebug.Verify(Rewards[i] != null))
                    Rewards[i].gameObject.SetActive(false);

            // RewardsPanel stays hidden when no slot was filled, and the same result tells init
            // whether a claim can be offered.
            RewardsPanel.SetActive(hasValidRewardSlot);
            return hasValidRewardSlot;
        }
    }
}

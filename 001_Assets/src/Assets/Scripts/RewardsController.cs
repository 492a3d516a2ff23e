/*
 * Shows a queue of rewards one at a time on the overlay canvas, then reports back through a
 * completion callback once the queue is empty. Instantiate builds the controller from a prefab and
 * counts the currency and booster rewards whose top bar counters must stop animating. Show merges
 * and sorts the list and then calls showInternal. showInternal pops rewards until one can be
 * displayed, and each displayed reward arms a delayed click or auto-advance through ModalStates.
 * When that modal state ends, HideEffects animates the current visuals out and calls showInternal
 * again, so the Rewards list, showingReward and levelupState carry the progress between steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Ccg;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Scene singleton placed under the overlay canvas; pointer clicks on it are passed on to the
	/// full-screen overlay.
	/// </summary>
	public class RewardsController : SceneSingleton<RewardsController>, IPointerClickHandler
	{
		/// <summary>
		/// Timing values in seconds: Delay, RewardDelay and RewardAutoDelay feed WaitForSeconds,
		/// and the three hide lengths are how long HideEffects waits for the matching animator to
		/// finish.
		/// </summary>
		public float GoldHideAnimationLength = 0.5f;
		public float AnimTime = (float)0.6;
		public float Delay = (float)1.5;
		public float RewardDelay = (float)0.2;
		public float RewardAutoDelay = (float)2.0;
		public float EmblemHideAnimationLength = (float)1.0;
		public float PortraitHideAnimationLength = (float)0.5;
		public float CardbackHideAnimationLength = (float)0.5;
		public TypogenicText CardCount;
		public TypogenicText AddedToDeck;
		public LerpToggleBase RewardPanel;
		public TypogenicText RewardText;
		public GameObject Fireworks;
		public GameObject CardVfx;
		public Animator EmblemAnimator;
		public Animator PortraitAnimator;
		public Animator CardbackAnimator;
		public RewardsControllerRankLevel RankLevelControllerPrefab;
		public RectTransform RewardTarget;
		public Transform CardTarget;
		public Transform CardPackTarget;
		public TypogenicText CardPackText;
		public LerpToggleBase CardPackTextLerpToggle;
		public Transform GoldSpawnTarget;
		public LerpToggleCanvasGroup LerpToggleCanvasGroup;
		public RewardsControllerDailyProgress DailyProgressController;
		public RewardsControllerMiscProgress XpProgressControllerPrefab;
		/// <summary>
		/// Invoked by showInternal once no displayable reward remains.
		/// </summary>
		private Action OnRewardsComplete;
		private Rewards Rewards;
		/// <summary>
		/// Localization key shown when there are no rewards; set to null after its one showing.
		/// </summary>
		private string NoRewardsText;
		/// <summary>
		/// Count of gold rewards still to be displayed, set by Initialize; when a display ends and
		/// this count reaches zero, the top bar gold counter animates again.
		/// </summary>
		private int pendingRewardsGold;
		private int pendingRewardsEssence;
		private int pendingRewardsPremium;
		private int pendingRewardsBoosters;
		/// <summary>
		/// The reward currently on screen; HideEffects reads its type to settle the pending
		/// counters and then clears it.
		/// </summary>
		private Rewards.Reward showingReward;
		private bool initialized;
		private RewardGold rewardGoldFx;
		private RewardEssence rewardEssenceFx;
		/// <summary>
		/// Tokens returned by the top bar counters when their animation is disabled; each is passed
		/// back by ref to reenable that counter.
		/// </summary>
		private int goldCounterToken;
		private int essenceCounterToken;
		private int premiumCounterToken;
		private int boosterCounterToken;
		private RewardsControllerRankLevel rankLevelController;
		private RewardsControllerMiscProgress miscProgressController;
		/// <summary>
		/// Daily mission displays made by instanceDailyMission; HideEffects animates them out and
		/// resets the list to null.
		/// </summary>
		public List<DailyMission> DailyMissions { get; set; }
		/// <summary>
		/// When set, HideEffects hands the mission list to this delegate instead of animating each
		/// mission out, and does not wait for them.
		/// </summary>
		public Action<List<DailyMission>> DailyMissionAnimateOutOverride { get; set; }
		/// <summary>
		/// Tracks how far a LevelUp reward has been shown, so the same reward can be requeued and
		/// show one line per step.
		/// </summary>
		private RewardsController.LevelupState levelupState;
		private static readonly int AnimatorParamEmblemCount = Animator.StringToHash("EmblemCount");
		private static readonly int AnimatorParamEnabled = Animator.StringToHash("Enabled");
		private Card card;
		private PathCard pathcard;
		private CardPack cardPack;

		/// <summary>
		/// Declaration order matters: showInternal compares these values with &lt; and &lt;=, so
		/// each step is shown only after the earlier ones.
		/// </summary>
		private enum LevelupState
		{
			None,
			Level,
			Hp,
			MinDeck,
			ArtifactSlots,
			RelicSlots,
			PuzzleModeUnlocked,
			GauntletModeUnlocked,
			TwoVsTwoModeUnlocked,
			RankedModeUnlocked,
			ArenaModeUnlocked,
		}

		/// <summary>
		/// Creates the controller only when none exists and the overlay camera and its canvas are
		/// present; otherwise it returns the current Instance, which may be null.
		/// </summary>
		public static RewardsController Instantiate(string noRewardsText, Rewards rewards, Action onRewardsComplete)
		{
			if (XDebug.Verify(!RewardsController.IsInstantiated))
			{
				if (XDebug.Verify(OverlayCamera.IsInstantiated))
				{
					if (XDebug.Verify(OverlayCamera.Instance.Canvas != null))
					{
						Transform parent = OverlayCamera.Instance.Canvas.transform;
						// The prefab is parented to the overlay canvas without keeping world
						// position, so it takes the canvas layout.
						SetInstance(GameObject.Instantiate(GameDatabase.Instance.prefabs.RewardsController, parent, false));
						RewardsController.Instance.Initialize(noRewardsText, rewards, onRewardsComplete);
					}
				}
			}
			return RewardsController.Instance;
		}

		/// <summary>
		/// Builds the controller and starts the first reward display right away.
		/// </summary>
		public static void InstantiateAndShow(string noRewardsText, Rewards rewards, Action onRewardsComplete)
		{
			Instantiate(noRewardsText, rewards, onRewardsComplete);
			if (RewardsController.Instance != null)
			{
				RewardsController.Instance.Show();
			}
			else
			{
				Destroy(RewardsController.Instance.gameObject);
			}
		}

		/// <summary>
		/// Runs once per controller; a second call fails the verify and changes nothing.
		/// </summary>
		private void Initialize(string noRewardsText, Rewards rewards, Action onRewardsComplete)
		{
			if (XDebug.Verify(!this.initialized))
			{
				this.Rewards = rewards;
				this.OnRewardsComplete = onRewardsComplete;
				this.NoRewardsText = noRewardsText;
				// Counts only positive gold, essence and premium rewards and positive booster
				// items, and disables the matching top bar animation for each, so the counters do
				// not tick up before the reward is shown. Without a top bar nothing is counted.
				if (this.Rewards != null && TopBar.IsInstantiated)
				{
					foreach (var reward in this.Rewards)
					{
						switch (reward.type)
						{
						case Rewards.Type.Gold:
							if (reward.value.iValue > 0)
							{
								goldCounterToken = TopBar.Instance.GoldCounter.DisableAnimation();
								++this.pendingRewardsGold;
							}
							break;
						case Rewards.Type.Essence:
							if (reward.value.iValue > 0)
							{
								essenceCounterToken = TopBar.Instance.EssenceCounter.DisableAnimation();
								++this.pendingRewardsEssence;
							}
							break;
						case Rewards.Type.Premium:
							if (reward.value.iValue > 0)
							{
								premiumCounterToken = TopBar.Instance.PremiumCounter.DisableAnimation();
								++this.pendingRewardsPremium;
							}
							break;
						case Rewards.Type.Item:
							if (reward.value.iValue > 0 && Item.IsBooster(new GUID(reward.value.ulValue)))
							{
								boosterCounterToken = TopBar.Instance.BoosterCounter.DisableAnimation();
								++this.pendingRewardsBoosters;
							}
							break;
						}
					}
				}
				this.initialized = true;
			}
		}

		/// <summary>
		/// Gives the four top bar counters their animation back whenever the controller is disabled
		/// or destroyed, even if rewards are still pending.
		/// </summary>
		private void OnDisable()
		{
			if (TopBar.Instance != null)
			{
				TopBar.Instance.GoldCounter.ReenableAnimation(ref this.goldCounterToken);
				TopBar.Instance.EssenceCounter.ReenableAnimation(ref this.essenceCounterToken);
				TopBar.Instance.PremiumCounter.ReenableAnimation(ref this.premiumCounterToken);
				TopBar.Instance.BoosterCounter.ReenableAnimation(ref this.boosterCounterToken);
			}
		}

		/// <summary>
		/// Sort key is the numeric value of the reward type, so display order follows the
		/// Rewards.Type enum order.
		/// </summary>
		private int rewardSortOrder(Rewards.Reward reward)
		{
			return (int)reward.type;
		}

		/// <summary>
		/// Prepares the reward list and shows the first reward; an uninitialized controller
		/// destroys itself instead.
		/// </summary>
		public void Show()
		{
			if (!this.initialized)
			{
				Destroy(this.gameObject);
				return;
			}
			// Drops any click or auto-advance timer left from an earlier display.
			StopAllCoroutines();

			bool displayFireworks = true;
			// With nothing to show, fireworks stay off; a Nothing flag is queued only when a
			// no-rewards text was given, otherwise showInternal finds no reward and completes at
			// once.
			if (this.Rewards == null || this.Rewards.Empty)
			{
				displayFireworks = false;
				if (this.NoRewardsText != null)
				{
					if (this.Rewards == null)
					{
						this.Rewards = new Rewards();
					}
					this.Rewards.AddFlag(Rewards.Type.Nothing);
				}
			}
			else
			{
				// Consolidate booster rewards by booster ID
				var boosters = new Dictionary<GUID, Rewards.Reward>();
				var consolidate = new List<Rewards.Reward>();
				// Merges booster items with the same GUID into the first one seen: two rewards for
				// one booster with counts 2 and 3 leave a single reward with count 5. The extra
				// entries are collected first and removed after the loop, because removing them
				// while iterating would break the foreach.
				foreach (var reward in this.Rewards.rewards)
				{
					if (reward.type == Rewards.Type.Item)
					{
						var item = new GUID(reward.value.ulValue);
						if (Item.IsBooster(item))
						{
							Rewards.Reward originalReward;
							if (boosters.TryGetValue(item, out originalReward))
							{
								originalReward.value.iValue += reward.value.iValue;
								consolidate.Add(reward);
							}
							else
							{
								boosters[item] = reward;
							}
						}
					}
				}
				foreach (var reward in consolidate)
				{
					this.Rewards.rewards.Remove(reward);
				}

				// When LevelUp sits strictly inside the list, the rewards before it and after it
				// are sorted separately so it keeps its place. For example, [Cards, Gold, LevelUp,
				// Item, Experience] sorts each side by type and LevelUp stays third. When LevelUp
				// is first, last or missing, the whole list is sorted and LevelUp may move.
				int levelUpIndex = this.Rewards.rewards.FindIndex((ii) => ii.type == Rewards.Type.LevelUp);
				if (levelUpIndex > 0 && levelUpIndex < this.Rewards.rewards.Count - 1)
				{
					var before = this.Rewards.rewards.GetRange(0, levelUpIndex);
					var levelUp = this.Rewards.rewards[levelUpIndex];
					var after = this.Rewards.rewards.GetRange(levelUpIndex + 1, this.Rewards.rewards.Count - levelUpIndex - 1);
					if (XDebug.Verify(before != null && after != null))
					{
						// List.Sort is not stable, so rewards of the same type may change their
						// relative order.
						before.Sort((a, b) => rewardSortOrder(a).CompareTo(rewardSortOrder(b)));
						after.Sort((a, b) => rewardSortOrder(a).CompareTo(rewardSortOrder(b)));
						this.Rewards.rewards = before;
						this.Rewards.rewards.Add(levelUp);
						this.Rewards.rewards.AddRange(after);
					}
				}
				else
				{
					this.Rewards.rewards.Sort((a, b) => rewardSortOrder(a).CompareTo(rewardSortOrder(b)));
				}
			}
			if (XDebug.Verify(null != Fireworks))
			{
				Fireworks.gameObject.SetActive(displayFireworks);
			}
			showInternal();
		}

		/// <summary>
		/// Takes rewards from the front of the list until one can be displayed. Each case either
		/// shows its reward, arms the click timer and returns to wait for the next HideEffects
		/// pass, or breaks to skip a reward with nothing to show.
		/// </summary>
		private void showInternal()
		{
			if (this.Rewards != null)
			{
				while (!this.Rewards.Empty)
				{
					var reward = this.Rewards.rewards[0];
					// The reward is removed before it is handled; cases that need more steps put
					// it back at the front.
					this.Rewards.rewards.RemoveAt(0);
					switch (reward.type)
					{
					case Rewards.Type.Nothing:
						// Shown at most once; a second Nothing reward fails the verify and is
						// skipped.
						if (XDebug.Verify(this.NoRewardsText != null))
						{
							showRewardText(reward, Localization.Get(this.NoRewardsText));
							this.NoRewardsText = null; // don't show more than once, just in case
							return;
						}
						break;
					case Rewards.Type.GauntletLevel:
						// The value is zero-based: a value of 0 looks up "GauntletLevel_Name1".
						// Values at or above the level count are skipped.
						if (XDebug.Verify(reward.value.iValue < WorldDatabase.Instance.gauntletdb.GetNumLevels()))
						{
							int level = reward.value.iValue + 1;
							string gauntletLevelName = Localization.Get(string.Format("GauntletLevel_Name{0}", level));
							showRewardText(reward, Localization.GetFormatted("GainedGauntletLevel", gauntletLevelName));
							return;
						}
						break;
					case Rewards.Type.Experience:
						// Zero or negative experience is skipped.
						if (reward.value.iValue > 0 && this.showNumericReward(reward, ref reward.value.iValue, "GainedXP"))
						{
							return;
						}
						break;
					// The old level comes from ulValue and the new level from iValue. Each pass
					// shows one line, moves levelupState forward and requeues the reward, until no
					// step is left; then the state resets to None and the reward is dropped.
					case Rewards.Type.LevelUp:
						{
							var oldLevel = (int)reward.value.ulValue;
							var level = reward.value.iValue;
							// Levels must satisfy 1 <= old < new <= MaxPlayerLevel, otherwise the
							// reward is skipped without any level-up text.
							if (XDebug.Verify(
								    oldLevel >= 1 && oldLevel < WorldDatabase.Instance.MaxPlayerLevel && level > oldLevel && level <= WorldDatabase.Instance.MaxPlayerLevel))
							{
								var playerLevelData = WorldDatabase.Instance.GetPlayerLevelData(oldLevel);
								var levelUpPlayerLevelData = WorldDatabase.Instance.GetPlayerLevelData(level);
								if (XDebug.Verify(playerLevelData != null && levelUpPlayerLevelData != null))
								{
									if (this.levelupState == LevelupState.None)
									{
										this.levelupState = LevelupState.Level;
										showRewardText(reward, Localization.Get("GainedLevel"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									// Stat steps use <= so a step is skipped when its value did
									// not grow. For example, going from 1 to 2 with hit points 20
									// to 25 shows "GainedLevel", then "GainedHP" with 5, then any
									// other increases.
									if (this.levelupState <= LevelupState.Level && levelUpPlayerLevelData.HitPoints > playerLevelData.HitPoints)
									{
										this.levelupState = LevelupState.Hp;
										showRewardText(reward, Localization.GetFormatted("GainedHP", levelUpPlayerLevelData.HitPoints - playerLevelData.HitPoints));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState <= LevelupState.Hp && levelUpPlayerLevelData.MinDeck > playerLevelData.MinDeck)
									{
										this.levelupState = LevelupState.MinDeck;
										showRewardText(reward, Localization.GetFormatted("MinDeckSizeIncreased", levelUpPlayerLevelData.MinDeck));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState <= LevelupState.MinDeck && levelUpPlayerLevelData.ArtifactSlots > playerLevelData.ArtifactSlots)
									{
										this.levelupState = LevelupState.ArtifactSlots;
										// The slot message gets the new total and then the gain.
										showRewardText(reward, Localization.GetFormatted("GainedArtifactSlot", levelUpPlayerLevelData.ArtifactSlots, (levelUpPlayerLevelData.ArtifactSlots - playerLevelData.ArtifactSlots)));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState <= LevelupState.ArtifactSlots && levelUpPlayerLevelData.RelicSlots > playerLevelData.RelicSlots)
									{
										this.levelupState = LevelupState.RelicSlots;
										showRewardText(reward, Localization.GetFormatted("GainedRelicSlot", levelUpPlayerLevelData.RelicSlots, (levelUpPlayerLevelData.RelicSlots - playerLevelData.RelicSlots)));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									// Mode unlocks test only the new level, so a jump from level 1
									// to 3 shows the gauntlet unlock but not the puzzle unlock.
									if (this.levelupState < LevelupState.PuzzleModeUnlocked && level == 2)
									{
										this.levelupState = LevelupState.PuzzleModeUnlocked;
										showRewardText(reward, Localization.Get("PuzzleModeUnlocked"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState < LevelupState.GauntletModeUnlocked && level == 3)
									{
										this.levelupState = LevelupState.GauntletModeUnlocked;
										showRewardText(reward, Localization.Get("GauntletModeUnlocked"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState < LevelupState.TwoVsTwoModeUnlocked && level == 4)
									{
										this.levelupState = LevelupState.TwoVsTwoModeUnlocked;
										showRewardText(reward, Localization.Get("TwoVsTwoModeUnlocked"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState < LevelupState.RankedModeUnlocked && level == 5)
									{
										this.levelupState = LevelupState.RankedModeUnlocked;
										showRewardText(reward, Localization.Get("RankedModeUnlocked"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
									if (this.levelupState < LevelupState.ArenaModeUnlocked && level == 6)
									{
										this.levelupState = LevelupState.ArenaModeUnlocked;
										showRewardText(reward, Localization.Get("ArenaModeUnlocked"));
										this.Rewards.rewards.Insert(0, reward); // Come back here for more rewards.
										return;
									}
								}
							}
							// Reached when no step is left or a check failed; the reset lets a
							// later LevelUp reward start from the first step.
							this.levelupState = LevelupState.None;
						}
						break;
					case Rewards.Type.Maat:
						// Maat is shown only when positive, because no minus text is passed.
						if (this.showNumericReward(reward, ref reward.value.iValue, "GainedMaat"))
						{
							return;
						}
						break;
					case Rewards.Type.Emblem:
						if (reward.value.iValue > 0)
						{
							// The emblem animator gets the count, and the auto-advance adds one
							// second to the usual delay.
							this.EmblemAnimator.SetInteger(RewardsController.AnimatorParamEmblemCount, reward.value.iValue);
							this.EmblemAnimator.SetBool(RewardsController.AnimatorParamEnabled, true);
							this.EnableClickAfterDelay(1f + this.RewardAutoDelay);
							this.showingReward = reward;
							reward.value.iValue = 0;
							return;
						}
						break;
					case Rewards.Type.Gold:
						if (reward.value.iValue > 0)
						{
							// The gold effect is spawned under GoldSpawnTarget, and the
							// auto-advance waits for its show animation plus RewardAutoDelay.
							this.rewardGoldFx = Instantiate(GameDatabase.Instance.prefabs.RewardGoldFx, this.GoldSpawnTarget);
							this.rewardGoldFx.Initialize(reward.value.iValue);
							this.showingReward = reward;
							this.EnableClickAfterDelay(this.rewardGoldFx.ShowAnimationLength + this.RewardAutoDelay);
							return;
						}
						break;
					case Rewards.Type.MaxTrickleGoldPerDayReached:
						// These two informational rewards carry no value and are always shown.
						showRewardText(reward, Localization.Get("MaxTrickleGoldPerDayReached"));
						return;
					case Rewards.Type.DailyMissionsUnlocked:
						showRewardText(reward, Localization.Get("DailyMissionsUnlocked"));
						return;
					case Rewards.Type.Essence:
						if (reward.value.iValue > 0)
						{
							this.rewardEssenceFx = Instantiate(GameDatabase.Instance.prefabs.RewardEssenceFx, this.GoldSpawnTarget);
							this.rewardEssenceFx.Initialize(reward.value.iValue);
							this.showingReward = reward;
							this.EnableClickAfterDelay(this.rewardEssenceFx.ShowAnimationLength + this.RewardAutoDelay);
							return;
						}
						break;
					case Rewards.Type.Premium:
						if (this.showNumericReward(reward, ref reward.value.iValue, "RewardPremium"))
						{
							return;
						}
						break;
					case Rewards.Type.RP:
						// RP is shown in tenths: 25 becomes (2, 5) under "RewardPlusRP", and -25
						// becomes (2, 5) under "RewardMinusRP". Zero is shown with the plus text,
						// because a minus text is given.
						if (this.showNumericReward(reward, ref reward.value.iValue, "RewardPlusRP", "RewardMinusRP", 10))
						{
							return;
						}
						break;
					case Rewards.Type.RankUp:
						// The old rank comes from ulValue and the new rank from iValue; a rank
						// controller that already exists is not replaced.
						if (reward.value.iValue > 0)
						{
							var oldRank = (int)reward.value.ulValue;
							var rank = reward.value.iValue;
							if (XDebug.Verify(RankLevelControllerPrefab != null))
							{
								if (XDebug.Verify(this.RewardTarget != null))
								{
									if (XDebug.Verify(rankLevelController == null))
									{
										rankLevelController = Instantiate(RankLevelControllerPrefab, RewardTarget);
										rankLevelController.Show(oldRank, rank);
									}
								}
							}
							// A delay of 0 turns off auto-advance, so the rank display waits for a
							// click.
							this.EnableClickAfterDelay(0);
							this.showingReward = reward;
							reward.value.iValue = 0;
							return;
						}
						break;
					case Rewards.Type.Cards:
						{
							var id = new GUID(reward.value.ulValue);
							// Only the low 7 bits are read: iValue holds the card count and jValue
							// is a flag for being added to the deck. For example, iValue 3 shows
							// "RewardCardCount" with 3, and a count of 1 hides the count text.
							var numCards = (uint)(reward.value.iValue & 0x7F);
							var isAddedToDeck = ((reward.value.jValue & 0x7F) != 0);
							var cardData = CardDatabase.Instance.GetCardData(id);
							if (XDebug.Verify(id != GUID.Invalid && cardData != null))
							{
								if (XDebug.Verify(CardCount != null))
								{
									if (numCards == 1u)
									{
										CardCount.gameObject.SetActive(false);
									}
									else
									{
										CardCount.gameObject.SetActive(true);
										CardCount.Text = Localization.GetFormatted("RewardCardCount", numCards);
									}
								}
								if (XDebug.Verify(AddedToDeck != null))
								{
									AddedToDeck.gameObject.SetActive(isAddedToDeck);
									AddedToDeck.Text = Localization.Get("Added to deck");
								}
								if (XDebug.Verify(CardTarget != null))
								{
									// Any previous card is destroyed first, and a new one is built
									// when the field is null, so each card reward gets a fresh
									// card object.
									GameObjectUtil.SafeDestroy(ref card);
									if (card == null)
									{
										card = Card.Instantiate(cardData);
										card.transform.position = CardTarget.position;
										card.transform.rotation = CardTarget.rotation;
										card.transform.SetParent(CardTarget);
										// Need to match scale of CardTarget.  Card is built at a different scale
										// because it was already created in a different context for the player's
										// card collection and created a new card for the rewards screen.
										card.transform.localScale = new Vector3(
											card.transform.localScale.x * CardTarget.localScale.x,
											card.transform.localScale.y * CardTarget.localScale.y,
											card.transform.localScale.z * CardTarget.localScale.z);
									}
									// The card is set up as a display-only card with uint.MaxValue
									// for both of those values and no instance id.
									uint inf = uint.MaxValue;
									card.Init(IID.Invalid, cardData, BurnState.Available, 0, CardFlags.None, inf, inf, false, false);
									card.SetDisplayOnly(null);
									card.ShowCard(0);
									card.ShowCard(1f);
									if (CardVfx != null)
									{
										CardVfx.SetActive(true);
									}
								}
								this.showingReward = reward;
								this.EnableClickAfterDelay(0);
								return;
							}
							break;
						}
					case Rewards.Type.DailyMissionGuidAdd:
						{
							var dailyMissionGuid = new GUID(reward.value.ulValue);
							// Checks that the mission exists in the client collection and flags it
							// if not; display still goes through instanceDailyMission, which does
							// its own check.
							if (XDebug.Verify(ClientController.IsInstantiated && ClientController.Instance.DailyMissionCollection != null))
							{
								if (ClientController.Instance.DailyMissionCollection.Get(dailyMissionGuid) == null)
								{
									XDebug.Verify(false);
								}
							}
							if (XDebug.Verify(this.instanceDailyMission(dailyMissionGuid) != null))
							{
								this.showingReward = reward;
								this.EnableClickAfterDelay(0);
								return;
							}
							break;
						}
					case Rewards.Type.DailyMissionProgress:
						{
							// Old and new progress come from iValue and jValue, the completion
							// flag from kValue and the mission id from ulValue; the bar's maximum
							// is the mission's Threshold.
							var oldProgress = reward.value.iValue;
							var newProgress = reward.value.jValue;
							var complete = (reward.value.kValue != 0);
							var id = new GUID(reward.value.ulValue);
							var missionData = DailyMissionDatabase.Instance.Get(id);
							// Unknown missions are logged and skipped rather than verified, so a
							// stale id only warns.
							if (missionData == null)
							{
								XDebug.LogWarning("Failed to find daily mission: {0}", id);
								break;
							}
							if (!XDebug.Verify(DailyProgressController != null))
							{
								break;
							}
							var progressionTop = this.instanceDailyMission(id);
							if (XDebug.Verify(progressionTop != null))
							{
								DailyProgressController.Show(progressionTop, oldProgress, newProgress, (int)missionData.Threshold, complete);
								this.showingReward = reward;
								this.EnableClickAfterDelay(0);
								return;
							}
							break;
						}
					case Rewards.Type.Portrait:
						if (reward.value.iValue > 0)
						{
							var id = new GUID(reward.value.ulValue);
							// The portrait component has to sit on the same object as
							// PortraitAnimator; without it the animator is still enabled but no
							// portrait is set.
							var portraitController = this.PortraitAnimator.gameObject.GetComponent<RewardsControllerPortrait>();
							if (XDebug.Verify(portraitController != null))
							{
								portraitController.SetPortrait(id);
							}
							this.PortraitAnimator.SetBool(RewardsController.AnimatorParamEnabled, true);
							this.EnableClickAfterDelay(0);
							this.showingReward = reward;
							reward.value.iValue = 0;
							return;
						}
						break;
					case Rewards.Type.Cardback:
						if (reward.value.iValue > 0)
						{
							var cardbackController = this.CardbackAnimator.gameObject.GetComponent<RewardsControllerCardback>();
							if (XDebug.Verify(cardbackController != null))
							{
								var id = new GUID(reward.value.ulValue);
								cardbackController.SetCardback(id);
							}
							this.CardbackAnimator.SetBool(RewardsController.AnimatorParamEnabled, true);
							this.EnableClickAfterDelay(0);
							this.showingReward = reward;
							reward.value.iValue = 0;
							return;
						}
						break;
					case Rewards.Type.PlayerModifier:
						if (reward.value.iValue > 0)
						{
							var id = new GUID(reward.value.ulValue);
							// Only ulValue greater than 1 is treated as a card id; smaller values
							// are skipped.
							if (reward.value.ulValue > 1)
							{
								var cardData = CardDatabase.Instance.GetCardData(id);
								if (XDebug.Verify(id != GUID.Invalid && cardData != null))
								{
									if (XDebug.Verify(CardTarget != null))
									{
										// Unlike the card field, the path card is built once and
										// reused by later modifier rewards, and it is destroyed
										// only when the queue runs out.
										if (pathcard == null)
										{
											pathcard = PathCard.Instantiate();
											pathcard.transform.position = CardTarget.position;
											pathcard.transform.rotation = CardTarget.rotation;
											pathcard.transform.SetParent(CardTarget);
											// Need to match scale of CardTarget.  Card is built at a different scale
											// because it was already created in a different context for the player's
											// card collection and created a new card for the rewards screen.
											pathcard.transform.localScale = new Vector3(
												pathcard.transform.localScale.x * CardTarget.localScale.x,
												pathcard.transform.localScale.y * CardTarget.localScale.y,
												pathcard.transform.localScale.z * CardTarget.localScale.z);
										}
										pathcard.Init(IID.Invalid, cardData, 0, CardFlags.None, false);
										pathcard.Setup(null);
										pathcard.SetDisplayOnly(null);
										pathcard.ShowCard(0);
										pathcard.ShowCard(1f);
									}
									this.showingReward = reward;
									this.EnableClickAfterDelay(0);
									reward.value.iValue = 0;
									return;
								}
							}
						}
						break;
					case Rewards.Type.Item:
						{
							var id = new GUID(reward.value.ulValue);
							var numItems = reward.value.iValue;
							// Only boosters with a positive count are shown; other items are
							// skipped with nothing displayed.
							if (Item.IsBooster(id) && numItems > 0)
							{
								cardPack = Instantiate(GameDatabase.Instance.prefabs.CardPack, CardPackTarget, false);
								cardPack.Initialize(new GUID(reward.value.ulValue));
								// The pack takes this controller's layer so the overlay camera
								// renders it.
								CcgUtil.SetLayerRecursively(cardPack.gameObject, this.gameObject.layer);
								cardPack.AnimateShow();
								CardPackText.Text = Localization.GetFormattedCount("RewardPackCore", reward.value.iValue);
								if (CardPackTextLerpToggle != null)
								{
									CardPackTextLerpToggle.IsOn = true;
								}
								
								this.EnableClickAfterDelay(0);
								this.showingReward = reward;
								reward.value.iValue = 0;
								return;
							}
							break;
						}
					}
				}
			}
			// nothing left to show
			GameObjectUtil.SafeDestroy(ref card);
			GameObjectUtil.SafeDestroy(ref pathcard);
			if (OnRewardsComplete != null)
			{
				OnRewardsComplete();
			}
		}

		/// <summary>
		/// Starts every hide animation that applies and calls the callback once all of them have
		/// finished. Each flag is a local captured by the closures; a delayed action or event
		/// clears its flag and retries the check. The final check at the end runs the callback
		/// right away when nothing needed hiding.
		/// </summary>
		private void HideEffects(Action callback)
		{
			var isEmblemHiding = false;
			var isPortraitHiding = false;
			var isCardbackHiding = false;
			var isCardPackHiding = false;
			var isCardPackTextHiding =false;
			var isRewardGoldFxHiding = false;
			var isRewardEssenceFxHiding = false;
			// A counter rather than a flag, because several mission displays can be animating out
			// at once.
			var isDailyMissionsHiding = 0;
			var isCardHiding = false;
			var isPathCardHiding = false;
			var isRankLevelHiding = false;
			var isMiscProgressHiding = false;

			Action tryCallCallbackIfAllHidden = () =>
			{
				if (!isEmblemHiding
					&& !isPortraitHiding
					&& !isCardbackHiding
					&& !isCardPackHiding
					&& !isCardPackTextHiding
					&& isDailyMissionsHiding == 0
					&& !isCardHiding
					&& !isPathCardHiding
					&& !isRankLevelHiding
					&& !isRewardGoldFxHiding
					&& !isRewardEssenceFxHiding
					&& !isMiscProgressHiding
					&& callback != null)
				{
					callback();
				}
			};

			// Only animators whose Enabled flag is set are hidden and waited on.
			if (this.EmblemAnimator.GetBool(RewardsController.AnimatorParamEnabled))
			{
				isEmblemHiding = true;
				this.DoAfterDelay(this.EmblemHideAnimationLength, () =>
				{
					isEmblemHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.EmblemAnimator.SetBool(RewardsController.AnimatorParamEnabled, false);
			}

			if (this.PortraitAnimator.GetBool(RewardsController.AnimatorParamEnabled))
			{
				isPortraitHiding = true;
				this.DoAfterDelay(this.PortraitHideAnimationLength, () =>
				{
					isPortraitHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.PortraitAnimator.SetBool(RewardsController.AnimatorParamEnabled, false);
			}

			if (this.CardbackAnimator.GetBool((RewardsController.AnimatorParamEnabled)))
			{
				isCardbackHiding = true;
				this.DoAfterDelay(this.CardbackHideAnimationLength, () =>
				{
					isCardbackHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.CardbackAnimator.SetBool(RewardsController.AnimatorParamEnabled, false);
			}

			if (this.RewardPanel != null)
			{
				this.RewardPanel.IsOn = false;
			}
			if (this.CardVfx != null)
			{
				this.CardVfx.SetActive(false);
			}
			// Text and effect objects that are simply turned off are not waited on.
			RewardsController.SafeSetActive(this.CardCount, false);
			RewardsController.SafeSetActive(this.AddedToDeck, false);

			if (this.rewardGoldFx != null)
			{
				isRewardGoldFxHiding = true;
				this.rewardGoldFx.Hide();
				// Adds one to the pending count and takes it away after the gold effect hides, so
				// the top bar counter starts again only once the effect is gone. For example,
				// starting from 1 it goes to 2, the switch near the end brings it to 1, and the
				// delayed action brings it to 0 and reenables the counter.
				if (showingReward != null && showingReward.type == Rewards.Type.Gold && TopBar.IsInstantiated)
				{
					++this.pendingRewardsGold;
					this.DoAfterDelay(this.rewardGoldFx.HideAnimationLength, () =>
					{
						if (--this.pendingRewardsGold == 0)
						{
							TopBar.Instance.GoldCounter.ReenableAnimation(ref this.goldCounterToken);
						}
					});
				}
				this.DoAfterDelay(this.rewardGoldFx.HideAnimationLength, () =>
				{
					isRewardGoldFxHiding = false;
					tryCallCallbackIfAllHidden();
				});
				// Cleared at once; the delayed actions read the effect's hide length before this
				// line, so they do not need the field.
				this.rewardGoldFx = null;
			}

			if (this.rewardEssenceFx != null)
			{
				isRewardEssenceFxHiding = true;
				this.rewardEssenceFx.Hide();
				if (showingReward != null && showingReward.type == Rewards.Type.Essence && TopBar.IsInstantiated)
				{
					++this.pendingRewardsEssence;
					this.DoAfterDelay(this.rewardEssenceFx.HideAnimationLength, () =>
					{
						if (--this.pendingRewardsEssence == 0)
						{
							TopBar.Instance.EssenceCounter.ReenableAnimation(ref this.essenceCounterToken);
						}
					});
				}
				this.DoAfterDelay(this.rewardEssenceFx.HideAnimationLength, () =>
				{
					isRewardEssenceFxHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.rewardEssenceFx = null;
			}

			if (this.card != null)
			{
				// The card waits for its own LerpToggle transition time, and ShowCard(0, true)
				// plays its hide.
				if (XDebug.Verify(this.card.gameObject != null))
				{
					isCardHiding = true;
					this.DoAfterDelay(this.card.LerpToggle.TransitionSec, () =>
					{
						isCardHiding = false;
						tryCallCallbackIfAllHidden();
					});
					this.card.ShowCard(0, true);
				}
			}

			if (this.pathcard != null)
			{
				if (XDebug.Verify(this.pathcard.gameObject != null))
				{
					isPathCardHiding = true;
					this.DoAfterDelay(this.pathcard.LerpToggle.TransitionSec, () =>
					{
						isPathCardHiding = false;
						tryCallCallbackIfAllHidden();
					});
					this.pathcard.ShowCard(0, true);
				}
			}

			// The rank controller is told to hide and released; completion waits for its
			// HideDelay.
			if (this.rankLevelController != null)
			{
				isRankLevelHiding = true;
				this.DoAfterDelay(this.rankLevelController.HideDelay, () =>
				{
					isRankLevelHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.rankLevelController.Hide();
				this.rankLevelController = null;
			}

			if (this.DailyMissions != null)
			{
				if (this.DailyMissionAnimateOutOverride != null)
				{
					this.DailyMissionAnimateOutOverride(this.DailyMissions);
				}
				else
				{
					// Each mission raises the counter, and its AnimatedOut handler removes itself,
					// lowers the counter and retries the callback. The handler is declared before
					// it is assigned so that the lambda can unsubscribe itself.
					Action<DailyMission> hideDailyMission = (dailyMission) =>
					{
						++isDailyMissionsHiding;
						EventHandler onAnimatedOut = null;
						onAnimatedOut = new EventHandler((object sender, EventArgs args) =>
						{
							dailyMission.AnimatedOut -= onAnimatedOut;
							--isDailyMissionsHiding;
							tryCallCallbackIfAllHidden();
						});
						dailyMission.AnimatedOut += onAnimatedOut;
						dailyMission.AnimateOut();
					};
					foreach (var dailyMission in this.DailyMissions)
					{
						hideDailyMission(dailyMission);
					}
				}
				this.DailyMissions = null;
			}

			if (this.cardPack != null)
			{
				isCardPackHiding = true;
				EventHandler onCardPackHidden = null;
				// A local copy is kept because the field is cleared below while the handler still
				// needs the pack, to unsubscribe and destroy it.
				CardPack cardPackLocal = this.cardPack;
				onCardPackHidden = new EventHandler((object sender, EventArgs args) =>
				{
					cardPackLocal.AnimatedHidden -= onCardPackHidden;
					Destroy(cardPackLocal.gameObject);
					isCardPackHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.cardPack.AnimatedHidden += onCardPackHidden;
				this.cardPack.AnimateHide();
				this.cardPack = null;
			}

			if (this.CardPackTextLerpToggle != null && this.CardPackTextLerpToggle.IsOn)
			{
				isCardPackTextHiding = true;
				EventHandler<LerpCompleteArgs> onCardPackTextLerpComplete = null;
				onCardPackTextLerpComplete = new EventHandler<LerpCompleteArgs>((object sender, LerpCompleteArgs args) =>
				{
					// Only the lerp that ends in the off state counts as hidden.
					if (!args.IsOn)
					{
						this.CardPackTextLerpToggle.OnLerpComplete -= onCardPackTextLerpComplete;
						isCardPackTextHiding = false;
						tryCallCallbackIfAllHidden();
					}
				});
				this.CardPackTextLerpToggle.SetIsOnWithComplete(false, onCardPackTextLerpComplete);
			}

			if (this.miscProgressController != null)
			{
				isMiscProgressHiding = true;
				this.DoAfterDelay(this.miscProgressController.HideDelay, () =>
				{
					isMiscProgressHiding = false;
					tryCallCallbackIfAllHidden();
				});
				this.miscProgressController.Hide();
				this.miscProgressController = null;
			}

			// Ends the pending count for the reward just shown; when a type's count reaches zero,
			// its top bar counter animates again.
			if (this.showingReward != null && TopBar.IsInstantiated)
			{
				switch (this.showingReward.type)
				{
				case Rewards.Type.Gold:
					if (--this.pendingRewardsGold == 0)
					{
						TopBar.Instance.GoldCounter.ReenableAnimation(ref this.goldCounterToken);
					}
					break;
				case Rewards.Type.Essence:
					if (--this.pendingRewardsEssence == 0)
					{
						TopBar.Instance.EssenceCounter.ReenableAnimation(ref this.essenceCounterToken);
					}
					break;
				case Rewards.Type.Premium:
					if (--this.pendingRewardsPremium == 0)
					{
						TopBar.Instance.PremiumCounter.ReenableAnimation(ref this.premiumCounterToken);
					}
					break;
				case Rewards.Type.Item:
					if (Item.IsBooster(new GUID(this.showingReward.value.ulValue)))
					{
						if (--this.pendingRewardsBoosters == 0)
						{
							TopBar.Instance.BoosterCounter.ReenableAnimation(ref this.boosterCounterToken);
						}
					}
					break;
				}
			}

			// Cleared before the final check, so a callback that shows the next reward starts with
			// no current reward.
			this.showingReward = null;
			tryCallCallbackIfAllHidden();
		}

		/// <summary>
		/// Handler for a mission's AnimatedOut event: unsubscribes itself and destroys the mission
		/// object. Any other sender fails the verify and is left alone.
		/// </summary>
		private void DailyMissionAnimatedOut(object untypedDailyMission, EventArgs unused)
		{
			var dailyMission = untypedDailyMission as DailyMission;
			if (XDebug.Verify(dailyMission != null))
			{
				dailyMission.AnimatedOut -= DailyMissionAnimatedOut;
				Destroy(dailyMission.gameObject);
			}
		}

		/// <summary>
		/// Hides everything and then destroys the controller once all hide animations are done.
		/// </summary>
		public void Hide()
		{
			this.HideEffects(() => Destroy(this.gameObject));
		}

		private static void SafeSetActive<T>(T monoBehaviour, bool active) where T : MonoBehaviour
		{
			if (monoBehaviour != null)
			{
				monoBehaviour.gameObject.SetActive(active);
			}
		}

		/// <summary>
		/// Returns false, showing nothing, for a zero or negative value when no minus text is
		/// given. Otherwise it formats the value as value / basis and value % basis; for example,
		/// 37 with basis 10 gives (3, 7). Negative values use the minus text with the absolute
		/// value.
		/// </summary>
		private bool showNumericReward(Rewards.Reward reward, ref int value, string formatString, string minusFormatString = null, int basis = 1)
		{
			if (value <= 0 && minusFormatString == null)
			{
				return false;
			}
			// A non-positive basis is replaced by 1, which avoids a division by zero.
			if (!XDebug.Verify((basis > 0)))
			{
				basis = 1;
			}
			string text;
			if (minusFormatString == null || value >= 0)
			{
				text = Localization.GetFormatted(formatString, value / basis, value % basis);
			}
			else
			{
				int absValue = XMath.Abs(value);
				text = Localization.GetFormatted(minusFormatString, absValue / basis, absValue % basis);
			}
			showRewardText(reward, text);
			return true;
		}

		/// <summary>
		/// Turns the reward panel on and sets its text; both references must be set, and the text
		/// is skipped when RewardText is missing.
		/// </summary>
		private void setRewardText(string text)
		{
			if (XDebug.Verify(this.RewardText != null))
			{
				if (XDebug.Verify(this.RewardPanel != null))
				{
					this.RewardPanel.IsOn = true;
				}
				this.RewardText.Text = text;
			}
		}

		/// <summary>
		/// Text rewards auto-advance after RewardAutoDelay.
		/// </summary>
		private void showRewardText(Rewards.Reward reward, string text)
		{
			setRewardText(text);
			this.showingReward = reward;
			this.EnableClickAfterDelay(this.RewardAutoDelay);
		}

		/// <summary>
		/// Creates an instance of the daily mission prefab which can animate
		/// the progress to and from complete; remember to clean it up in your
		/// HideEffects method.
		/// </summary>
		/// <param name="dailyMissionGuid">The mission to be visualized</param>
		private DailyMission instanceDailyMission(GUID dailyMissionGuid)
		{
			// Expects ClientController to exist, because it is used without an instance check.
			var missions = ClientController.Instance.DailyMissionCollection;
			if (!XDebug.Verify(missions != null))
			{
				return null;
			}
			var dailyMission = missions.Get(dailyMissionGuid);
			// We have to verify that it exists... we're assuming that you have
			// the correct guid to ask for.
			if (!XDebug.Verify(dailyMission != null))
			{
				return null;
			}
			// Downside of this algorithm: if you failed to set the progress
			// target, it's always going to just commandeer somewhere on the
			// flyout near the rewards icon; it may be easier to track down, but
			// it's never going to be pretty.
			Transform instantiateParent;
			// Falls back to this controller's transform when the progress container is not set.
			if (XDebug.Verify(this.DailyProgressController != null && this.DailyProgressController.DailyMissionContainer != null))
			{
				instantiateParent = this.DailyProgressController.DailyMissionContainer;
			}
			else
			{
				instantiateParent = this.transform;
			}
			var dailyMissionDisplay = Instantiate<DailyMission>(GameDatabase.Instance.prefabs.DailyMission, instantiateParent);
			if (XDebug.Verify(dailyMissionDisplay != null))
			{
				if (this.DailyMissions == null)
				{
					this.DailyMissions = new List<DailyMission>();
				}
				// Added to DailyMissions so that HideEffects animates the display out on the next
				// step.
				this.DailyMissions.Add(dailyMissionDisplay);
				dailyMissionDisplay.Initialize(dailyMission);
				dailyMissionDisplay.SetGlowBorder((true));
				dailyMissionDisplay.RerollButtonAvailable = false;
				dailyMissionDisplay.IsClaimEnabled = false;
				dailyMissionDisplay.AnimateIn();
			}
			return dailyMissionDisplay;
		}

		/// <summary>
		/// A new timer replaces any running one. While rewards remain or a level-up is in progress,
		/// the short RewardDelay is used with the requested auto-advance. On the last reward, Delay
		/// is used and the auto-advance is ignored, so the final reward always waits for a click.
		/// </summary>
		private void EnableClickAfterDelay(float autoadvance)
		{
			this.StopAllCoroutines();
			// && binds tighter than ||, so a level-up in progress counts as more to show even when
			// the list is empty.
			if (this.Rewards != null && !this.Rewards.Empty || levelupState != LevelupState.None)
			{
		   		this.StartCoroutine(this.enableClickAfterDelay(this.RewardDelay, autoadvance));
			}
			else
			{
				this.StartCoroutine(this.enableClickAfterDelay(this.Delay, 0));
			}
		}

		private IEnumerator enableClickAfterDelay(float delay, float autoClickDelay = (float)0.0)
		{
			// The modal state is set at once, but clicks are accepted only after the delay, which
			// stops a click meant for the previous reward from skipping this one.
			ModalStates.Instance.Set(ModalState.DisplayReward);
			yield return new WaitForSeconds(delay);
			// When the modal state ends, the timers are stopped and the current visuals are
			// hidden, and then showInternal shows the next reward.
			ModalStates.Instance.SetEndFunction(ModalState.DisplayReward, () =>
			{
				this.StopAllCoroutines();
				this.HideEffects(this.showInternal);
			});
			ModalStates.Instance.EnableClickToClear(ModalState.DisplayReward);
			// A value of 0 means the state stays until it is clicked; otherwise it is cleared
			// without a click after the extra wait.
			if (autoClickDelay > 0.0f)
			{
				yield return new WaitForSeconds(autoClickDelay);
				ModalStates.Instance.Clear(ModalState.DisplayReward, null);
			}
		}

		/// <summary>
		/// Forwards the click to the full-screen overlay only while that overlay accepts clicks.
		/// </summary>
		public void OnPointerClick(PointerEventData eventData)
		{
			if (XDebug.Verify(FullScreenOverlay.IsInstantiated))
			{
				if (FullScreenOverlay.Instance.IsClickEnabled)
				{
					FullScreenOverlay.Instance.OnPointerClick(eventData);
				}
			}
		}
	}
}

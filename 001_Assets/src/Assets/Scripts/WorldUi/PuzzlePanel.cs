/*
 * Lists every puzzle, shows the rules and gold reward of the hovered or selected puzzle, and
 * starts a puzzle from the OK button or a double click. Show rebuilds the list with one item per
 * unique puzzle GUID. It plays a completion effect on puzzles in the client's PuzzleCompleted set
 * and picks an initial selection. Hover (Highlighted) and selection (Selected) are tracked
 * separately. Each slug's state reflects both, and the description follows the highlight, falling
 * back to the selection. Starting a puzzle first goes through the coin limit warning. When the
 * player continues, the panel is disabled, PuzzleCompleted is cleared and the game begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using BrisaTec.Util;
using XDebug = BrisaTec.XDebug;
using UnityEngine.Events;
using UnityEngine.UI;

namespace BrisaTec.Ccg
{
	public class PuzzlePanel : XBandPanel<PuzzlePanel>
	{
		public Color32 DefaultSlugColor = new Color32(0, 0, 0, 255);
		public Color32 SelectedSlugColor = new Color32(45, 45, 45, 255);
		public Color32 LockedSlugColor = new Color32(0, 0, 0, 255);
		public PuzzleSlug Selected { get; private set; }
		public PuzzleSlug Highlighted { get; private set; }
		public XScrollList ScrollList;
		public float ScrollVelocity = 0.05f;
		public Text DescriptionText;
		public Image RewardImage;
		public Image ClaimCheck;
		public Text RewardText;
		public ProxyButton OKButton;
		public ProxyButton BackButton;
		public Material ArtMaterial;
		public Material InvalidArtMaterial;
		public Sprite LockImage;
		public Sprite CheckImage;
		public FxRoot CompleteFx;
		public Color RewardTextColorClaimed;
		public Color RewardTextColorUnclaimed;
		private bool initialized;
		/// <summary>
		/// Time and slug of the previous click, which onClick compares against to detect a double
		/// click.
		/// </summary>
		private float lastClickTime;
		private PuzzleSlug lastClickSlug;
		private Coroutine completeFxCoroutine;


		private void init()
		{
			if (!initialized)
			{
				if (XDebug.Verify(DescriptionText != null))
				{
					DescriptionText.text = Localization.Get("PuzzleRules");
				}
				if (XDebug.Verify(ScrollList != null && ScrollList.Content != null))
				{
					ScrollList.OnClick = onClick;
				}
				ProxyButton.VerifySetButtonClickHandler(OKButton, ClickOk);
				// The back button is hidden, so ClickBack is not reachable from it.
				ProxyButton.VerifySetButtonActive(BackButton, false);
				initialized = true;
			}
		}


		public override void Show(bool immediate = false, object param = null)
		{
			// Hide disables the list, so Show turns it back on.
			ScrollList.Interactable = true;
			init();
			initSlugs(param);
			base.Show(immediate, param);
		}


		public override void Hide(bool immediate = false)
		{
			ScrollList.Interactable = false;
			base.Hide(immediate);
		}

		private void Update()
		{

		}


		private void popPanel()
		{
			if (SceneSingleton<MainMenu2>.IsInstantiated)
			{
				SceneSingleton<MainMenu2>.Instance.PopPanel(EPanel.Puzzle);
			}
		}


		private void initSlugs(object param)
		{
			if (!XDebug.Verify(ScrollList != null && ScrollList.Content != null))
			{
				return;
			}
			ScrollList.ClearItems();
			var guidSet = new HashSet<GUID>();
			PuzzleSlug puzzleSlugToSelect = null;
			PuzzleSlug lastPuzzleSlug = null;
			var defaultGuid = GUID.Invalid;
			// The optional param is a puzzle GUID to preselect. A non-GUID param fails the check
			// and is treated as absent.
			if (param != null)
			{
				if (XDebug.Verify(param is GUID))
				{
					defaultGuid = (GUID)param;
				}
			}

			// Incremented only for puzzles not seen before, so item positions stay contiguous when
			// the database repeats a GUID.
			var index = 0; //zero is first
			foreach (var puzzleData in WorldDatabase.PuzzleDatabase.Data)
			{
				if (!guidSet.Contains(puzzleData.guid))
				{
					guidSet.Add(puzzleData.guid);
					var puzzleSlug = ScrollList.AddItem(puzzleData.name, index, true) as PuzzleSlug;
					if (XDebug.Verify(puzzleSlug != null))
					{
						var isUnlocked = Puzzle.IsUnlocked(GlobalSingleton<ClientController>.Instance.PuzzleProgress, puzzleData.guid);
						var isCompleted = Puzzle.IsCompleted(GlobalSingleton<ClientController>.Instance.PuzzleProgress, puzzleData.guid);
						puzzleSlug.Init(this, puzzleData, isUnlocked, isCompleted);
						if (GlobalSingleton<ClientController>.Instance.PuzzleCompleted.Contains(puzzleData.guid))
						{
							if (XDebug.Verify(CompleteFx != null))
							{
								MonoBehaviourUtil.SafeStartCoroutine(this, ref completeFxCoroutine, completeFx(puzzleSlug));
							}
						}
						// Selection rule: with a requested GUID, pick the slug matching it;
						// otherwise pick the first puzzle that is unlocked and not completed. If
						// neither is found, fall back to the last slug. For P1 completed, P2
						// unlocked and open, P3 locked, with no param, P2 is chosen.
						if (defaultGuid != GUID.Invalid)
						{
							if (defaultGuid == puzzleData.guid) // find selected slug from param
							{
								puzzleSlugToSelect = puzzleSlug;
							}
						}
						else if (isUnlocked && !isCompleted && puzzleSlugToSelect == null)
						{
							puzzleSlugToSelect = puzzleSlug;
						}
						lastPuzzleSlug = puzzleSlug;
					}
					++index;
				}
			}
			// Clears any hover left over from before the list was rebuilt.
			highlight(null);
			// select ignores locked slugs, so if the fallback last slug is locked the selection is
			// not changed and the scroll below may be skipped.
			select(puzzleSlugToSelect != null ? puzzleSlugToSelect : lastPuzzleSlug);
			if (Selected != null)
			{
				ScrollList.ScrollIntoView(Selected, ScrollVelocity);
			}
		}


		private void updateDescription(PuzzleSlug slug)
		{
			if (!XDebug.Verify(slug != null && slug.Data != null))
			{
				return;
			}
			if (XDebug.Verify(DescriptionText != null))
			{
				var title = Localization.Get(slug.Data.name);
				// The rules text comes from the key formed by the puzzle name plus "desc",
				// formatted with the localized title.
				var rulesText = Localization.GetFormatted(slug.Data.name + "desc", title);
				DescriptionText.text = rulesText;
			}
			if (XDebug.Verify(RewardImage != null && RewardText != null))
			{
				var rewardShown = false;
				if (slug.Data.Rewards != null)
				{
					// Only Gold rewards are summed. For Gold 50, Gold 25 and one non-gold reward,
					// the text shows 75.
					var goldReward = 0;
					foreach (var reward in slug.Data.Rewards)
					{
						if (reward.type == Rewards.Type.Gold)
						{
							goldReward += reward.value.iValue;
						}
					}
					if (goldReward >= 0)
					{
						RewardImage.gameObject.SetActive(true);
						// A completed puzzle shows its reward as already claimed: grey icon,
						// claimed text colour and the check mark.
						RewardImage.color = slug.IsComplete ? Color.gray : Color.white;
						RewardText.gameObject.SetActive(true);
						RewardText.text = goldReward.ToString();
						RewardText.color = slug.IsComplete ? RewardTextColorClaimed : RewardTextColorUnclaimed;
						if (XDebug.Verify(ClaimCheck != null))
						{
							ClaimCheck.gameObject.SetActive(slug.IsComplete);
						}
						rewardShown = true;
					}
				}
				// Puzzles with no reward list hide the reward icon and text.
				if (!rewardShown)
				{
					RewardImage.gameObject.SetActive(false);
					RewardText.gameObject.SetActive(false);
				}
			}
		}


		private void highlight(PuzzleSlug slug)
		{
			// Re-highlighting the same slug and hovering a locked slug change nothing.
			if (Highlighted == slug ||
			(slug != null && slug.IsLocked))
			{
				return;
			}
			if (Highlighted != null)
			{
				// The previous highlighted slug goes back to Selected if it is the selection,
				// otherwise to Normal.
				Highlighted.State = Highlighted == Selected ? SlugState.Selected : SlugState.Normal;
			}
			Highlighted = slug;
			if (Highlighted != null)
			{
				Highlighted.State = SlugState.Highlighted;
				updateDescription(Highlighted);
			}
			else if (Selected != null)
			{
				// With the hover cleared, the description returns to the selected puzzle.
				updateDescription(Selected);
			}
		}

		public void OnPointerEnter(PuzzleSlug slug)
		{
			highlight(slug);
		}

		public void OnPointerExit(PuzzleSlug slug)
		{
			// Clears only if the slug being left is still the highlighted one, so an exit that
			// arrives after another slug's enter keeps the new highlight.
			if (Highlighted == slug)
			{
				highlight(null);
			}
		}

		private void select(PuzzleSlug slug)
		{
			if (Selected == slug ||
			(slug != null && slug.IsLocked))
			{
				return;
			}
			if (Selected != null)
			{
				// The previous selection falls back to Highlighted if the pointer is still on it,
				// otherwise to Normal.
				Selected.State = Highlighted == Selected ? SlugState.Highlighted : SlugState.Normal;
			}
			Selected = slug;
			if (Selected != null)
			{
				Selected.State = SlugState.Selected;
				updateDescription(Selected);
			}
			if (XDebug.Verify(OKButton != null))
			{
				OKButton.Instance.Interactable = !slug.IsLocked;
			}
		}

		private void onClick(XScrollListItem item)
		{
			if (!XDebug.Verify(item != null))
			{
				return;
			}
			var slug = item as PuzzleSlug;
			if (!XDebug.Verify(slug != null))
			{
				return;
			}
			// Detect double clicks within double press window
			if (Time.time - lastClickTime < InputNormalizer.DoublePressTimeSensitivity &&
				lastClickSlug == slug &&
				slug.IsLocked == false)
			{
				// Double click a puzzle will attempt to start a battle
				if (XDebug.Verify(slug.Guid != GUID.Invalid))
				{
					startPuzzle(slug.Guid);
					return;
				}
			}
			// Single click selects the puzzle (this is the default)
			lastClickSlug = slug;
			lastClickTime = Time.time;
			select(slug);
		}

		private void ClickOk()
		{
			if (!XDebug.Verify(Selected != null && Selected.Guid != GUID.Invalid))
			{
				return;
			}
			startPuzzle(Selected.Guid);
		}

		private void ClickBack()
		{
			popPanel();
		}

		private void startPuzzle(GUID puzzleGuid)
		{
			ShowCoinLimitWarningIfNeeded(puzzleGuid, SceneSingleton<MainMenu2>.Instance.LoadInPanelParent, CoinLimitContinue);

			// Called by the coin limit warning with the player's choice. Disabling the panel
			// blocks further clicks while the game starts, and PuzzleCompleted is emptied before
			// the new game begins.
			void CoinLimitContinue(bool continueAnyway)
			{
				if (continueAnyway)
				{
					Interactable = false;
					if (XDebug.Verify(GlobalSingleton<ClientController>.IsInstantiated))
					{
						GlobalSingleton<ClientController>.Instance.PuzzleCompleted.Clear();
						GlobalSingleton<ClientController>.Instance.BeginPuzzleGame(puzzleGuid);
					}
				}
			}
		}

		/// <summary>
		/// Static, so it can be used without a panel instance. A GUID not found in the puzzle
		/// database gives a maximum of 0, and the warning is still asked to decide with that value.
		/// </summary>
		public static void ShowCoinLimitWarningIfNeeded(GUID puzzleGuid, Transform parent, Action<bool> callback)
		{
			var goldRewardMax = 0;
			// looking up puzzle before even starting battle
			// to show coin limit warning dialog when needed
			if (MTSingleton<WorldDatabase>.Instance.puzzledb.byguid.TryGetValue(puzzleGuid, out var puzzleData))
			{
				goldRewardMax = CoinLimitWarning.CalculateGoldRewardMax(puzzleData?.Rewards);
			}

			CoinLimitWarning.ShowIfNeeded(goldRewardMax, parent, callback);
		}

		private IEnumerator completeFx(PuzzleSlug slug)
		{
			// The effect starts after a short delay and is dropped if the panel was deactivated or
			// the slug destroyed in the meantime.
			yield return new WaitForSeconds(0.25f);
			if (!IsActive() || slug == null)
			{
				yield break;
			}
			var completedFx = FxRoot.CreateFromPrefab(CompleteFx);
			if (completedFx != null)
			{
				// Parented to the slug so the effect moves with it as the list scrolls.
				completedFx.transform.SetParent(slug.transform);
				var fxData = new FxParams();
				fxData.Source = new FxEntity(slug.gameObject);
				completedFx.Initialize(fxData);
				completedFx.StartFx();
			}
		}
	}
}

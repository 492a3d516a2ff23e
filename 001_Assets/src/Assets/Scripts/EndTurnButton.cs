/*
 * Drives the end-turn button for one player: each frame it sets whether the button can be clicked,
 * draws the turn-timer ring, bonus wedge and clock hand, and feeds the results to Animator
 * parameters. Init must be called first to set the player, because Update and both private checks
 * return early or false while the player is null. A click ends the turn through GameController, or
 * through Puzzle in puzzle matches, after re-checking the enable rules and any tutorial reminder.
 */
using System.Diagnostics.CodeAnalysis;
using BrisaTec;
using BrisaTec.Util;
using BrisaTec.Ccg;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class EndTurnButton : MonoBehaviour
{
	private Player player;
	public Player Player { get { return player; } }
	public Transform ClockRotationTransform;

	public Image BonusFillImage;

	public TextMeshProUGUI Text;
	public Image TimerRing;

	/// <summary>
	/// The parameter names are hashed once when the class is initialized, so the per-frame Animator
	/// setters pass ints rather than strings.
	/// </summary>
	[SuppressMessage("Microsoft.Performance", "CA1823:AvoidUnusedPrivateFields", Justification = "This is the Unity-convenience way to hard-code these values")]
	private static readonly int AnimatorParamTimeRemaining     = Animator.StringToHash("Time Remaining");
	private static readonly int AnimatorParamOwnersTurn        = Animator.StringToHash("Owners Turn");
	private static readonly int AnimatorParamVisible           = Animator.StringToHash("Visible");
	private static readonly int AnimatorParamSoftEndTurn       = Animator.StringToHash("Soft EndTurn");
	private static readonly int AnimatorParamHasTurnTimer      = Animator.StringToHash("Has Turn Timer");
	private Animator animator;

	private XButton button;

	public void Init(Player player)
	{
		this.player = player;
		if (XDebug.Verify(Text != null))
		{
			// Puzzle matches label the button RETRY, which matches OnButtonClick sending puzzle
			// clicks to Puzzle.OnClickEndTurn.
			string key = (GameController.Instance.MatchType == MatchType.Puzzle) ? "RETRY" : "END TURN";
			Text.text = Localization.Get(key);
		}
	}

	public void Start()
	{
		animator = this.GetComponent<Animator>();
		button = this.GetComponent<XButton>();
	}

	public void Update()
	{
		// Do not bother with a lot of checks if the game is not valid.
		// We will destroy this prefab gameobject later on anyway.
		if(!GameController.IsGameValid || this.Player == null)
		{
			// Returning here keeps Update from touching the button, animator or GameController
			// while the game is invalid or before Init has run.
			return;
		}

		// Fix button state every frame.
		button.interactable = shouldAppearEnabled();

		// Determine if this button should be visible.
		bool shouldShow = shouldBeVisible();

		// ring parameters
		float bonusDuration = 0.0f;
		float turnDuration = 0.0f;
		float remaining = 0f;
		// The return value says whether this player has a timer at all; the sum of bonus and turn
		// duration is the full span that every ring value below is measured against.
		bool hasTurnTimer = GameController.Instance.GetTurnTimeInfo(player.PlayerIdx, out bonusDuration, out turnDuration, out remaining);
		float totalDuration = bonusDuration + turnDuration;

		// Show timer if possible.
		if (shouldShow && hasTurnTimer)
		{
			if (player.IsCurrentTurn)
			{
				float turnElapsed = GameController.Instance.GetTurnTimeElapsed();
				float turnRemaining = GameController.Instance.GetTurnTimeRemaining();
				// Example: with bonusDuration 10, turnDuration 30 and 15 seconds elapsed, offset
				// is clamp(5, 0, 30) = 5 and bonusRemaining is 30 - 5 = 25.
				float offset = Mathf.Clamp(turnElapsed - bonusDuration, 0, turnDuration);
				float bonusRemaining = Mathf.Max(0, turnDuration - offset);

				// Set normal ring.
				if (TimerRing != null)
				{
					TimerRing.fillAmount = XMath.LerpRef(1f, 0f, turnElapsed, 0f, totalDuration);
				}

				// Set ring pie wedge.
				if (BonusFillImage != null)
				{
					BonusFillImage.fillAmount = XMath.LerpRef(0f, 1f, bonusRemaining, 0f, totalDuration);
				}

				// Set clock hand.
				if (ClockRotationTransform != null)
				{
					float zRotation = XMath.LerpRef(0f, 360f, turnRemaining, 0f, totalDuration);
					ClockRotationTransform.localEulerAngles = new Vector3(ClockRotationTransform.localEulerAngles.x, ClockRotationTransform.localEulerAngles.y, zRotation);
				}

				// Set animation param.
				animator.SetFloat(AnimatorParamTimeRemaining, turnRemaining);
			}
			else
			{
				// Set normal ring.
				if (TimerRing != null)
				{
					TimerRing.fillAmount = 1f;
				}

				// Set ring pie wedge.
				if (BonusFillImage != null)
				{
					// Outside this player's turn, the wedge is drawn from the full turnDuration
					// instead of a remaining amount.
					BonusFillImage.fillAmount = XMath.LerpRef(0f, 1f, turnDuration, 0f, totalDuration);
				}

				//Set animation param.
				animator.SetFloat(AnimatorParamTimeRemaining, 1000f);
			}
		}
		else
		{
			// Set normal ring.
			if (TimerRing != null)
			{
				TimerRing.fillAmount = 1f;
			}

			// Set ring pie wedge.
			if (BonusFillImage != null)
			{
				BonusFillImage.fillAmount = 0;
			}

			// Set clock hand.
			if (ClockRotationTransform != null)
			{
				ClockRotationTransform.localEulerAngles = new Vector3(ClockRotationTransform.localEulerAngles.x, ClockRotationTransform.localEulerAngles.y, 0f);
			}

			//Set animation param.
			animator.SetFloat(AnimatorParamTimeRemaining, 1000f);
		}

		// Sync animator state.
		animator.SetBool(AnimatorParamVisible, shouldShow);
		// This stays false whenever the button is hidden, just as the timer branch above is
		// skipped.
		animator.SetBool(AnimatorParamHasTurnTimer, shouldShow && hasTurnTimer);
		animator.SetBool(AnimatorParamOwnersTurn, player.IsCurrentTurn);
		animator.SetBool(AnimatorParamSoftEndTurn, player.EndTurnReady);
	}

	public void OnButtonClick()
	{
		// The enable rules are checked again at click time instead of relying on the interactable
		// state set in the last Update.
		if(shouldAppearEnabled() && GameController.Instance.CanEndTurn())
		{
			// When the tutorial shows its reminder, the click is used up and the turn is not
			// ended.
			if (TutorialController.ShowEndTurnReminder())
			{
				return;
			}

			if(GameController.Instance.MatchType == MatchType.Puzzle)
			{
				Puzzle.OnClickEndTurn(player.PlayerIdx);
			}
			else
			{
				GameController.Instance.EndTurn(player.PlayerIdx);
			}
		}
	}

	private bool shouldBeVisible()
	{
		// Because && binds tighter than ||, the four-player case only counts while the game is
		// valid.
		return player != null && (GameController.Instance.HasTurnTimer(player.Index) || player.IsUiEnabled || GameController.IsGameValid && GameController.Instance.IsFourPlayer);
	}

	private bool shouldAppearEnabled()
	{
		// Every check below must pass; the first one that fails disables the button.
		if(player == null || !GameController.Instance.CanEndTurn() || !TutorialController.CanEndTurn())
		{
			return false;
		}

		if (!GameController.Instance.HasTurnBegun)
		{
			return false;
		}

		if(!player.IsCurrentTurn || !player.IsUiEnabled)
		{
			return false;
		}

		// Any end-turn stage other than Idle keeps the button disabled.
		if(player.EndTurnStage != EndTurnStage.Idle)
		{
			return false;
		}

		return true;
	}
}

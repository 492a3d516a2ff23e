/*
 * Lets one player play a card outside their own turn by pushing a PlayCardOutOfTurnPhaseState onto
 * the game's phase stack. Activate pushes the state, ActivatePhaseState clears its Pending flag
 * once and presents the prompt, and ApplyAction resolves the player's answer and pops the state.
 * The phase state carries data between these steps: Present stores the marquee id and decline
 * panel on it, and ApplyAction's teardown reads them back. ApplyAction and ActivatePhaseState
 * return an error message, or null on success.
 */
using System;
using System.Text;
using BrisaTec.Util;
using UnityEngine;
using UnityEngine.Events;

namespace BrisaTec.Ccg
{
	public class PlayCardOutOfTurnEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags
		{
			get { return TargetFlagPreset.AnyPlayer; }
		}

		/// <summary>
		/// A dry run of Activate with perform false: the target is valid exactly when that run
		/// reports no Error, and nothing is pushed.
		/// </summary>
		public override bool CanTarget(SActivationContext context, SCardAbility ability, int effectIndex, bool evaluateForTriggerScheduling)
		{ return InternalActivate(ref context, ability, effectIndex, false).Error == null; }

		public override ActivationResult Activate(ref SActivationContext context, SCardAbility ability, int effectIndex)
		{ return InternalActivate(ref context, ability, effectIndex, true); }

		/// <summary>
		/// Each target must be an SPlayer, yet the phase state is built for context.ActingPlayer
		/// rather than for the target; with perform true one state is pushed per target. An empty
		/// target list returns the NoTargets result unchanged.
		/// </summary>
		private ActivationResult InternalActivate(ref SActivationContext context, SCardAbility ability, int effectIndex, bool perform)
		{
			if (context.sgame == null || context.sgame.IsGameOver)
			{
				return new ActivationResult(ActivationResultType.GameOver);
			}
			ActivationResult result = new ActivationResult(ActivationResultType.NoTargets);
			InitializeActivationResultStealth(ref result, context.sactor, ability);
			foreach (ISEntity target in context.GetTargets())
			{
				if (!(target is SPlayer))
				{
					return new ActivationResult(ActivationResultType.Error, "simulate PlayCardGamePhaseEffect: invalid target splayer");
				}
				SPlayer player = context.ActingPlayer;
				if (player == null)
				{
					return new ActivationResult(ActivationResultType.Error, "simulate PlayCardGamePhaseEffect: invalid acting splayer");
				}
				// In the dry run the first valid player target settles the answer, so the loop
				// exits here with Success.
				if (!perform)
				{
					return new ActivationResult(ActivationResultType.Success);
				}
				TryRevealStealthAndPresent(ref result, context.sgame, context.sactor, context.STarget, null, perform);
				PlayCardOutOfTurnPhaseState currState = new PlayCardOutOfTurnPhaseState(context.sgame.GenerateIID(), player);
				context.sgame.PushPhaseState(currState);
				result.NoTargets = false;
				result.Success = true;
			}
			return result;
		}

		/// <summary>
		/// Queues the client prompt: a marquee worded by the acting player's relation to the local
		/// player, a Skip panel for the local player, a decision timer when acting out of turn, and
		/// refreshed castable highlights.
		/// </summary>
		public static void Present(SGame sgame, Presentation presentation, PlayCardOutOfTurnPhaseState phaseState, bool isReload)
		{
			if (!XDebug.Verify(presentation != null && phaseState != null)) { return; }
			if (presentation.IsActive)
			{
				if (sgame.IsGameOver)
				{
					return;
				}

				if (!XDebug.Verify(sgame.GetPlayer(phaseState.actingPlayerIndex) != null)) { return; }
				int playerIdx = phaseState.actingPlayerIndex;
				const float sequencingDuration = 0f;
				presentation.Sequence(phaseState.actingPlayerIID, PresentationChannel.All, 0f, sequencingDuration, () =>
				{
					Player actingPlayer = GameController.GetPlayer(playerIdx);
					if (!XDebug.Verify(actingPlayer != null)) { return; }
					// Example: when the acting player is the local player the relation is Owner
					// and the plain text is shown; both opponent relations share one text.
					Relation rel = GameController.Instance.GetRelation(actingPlayer.Index, GameController.Instance.LocalPlayer.Index);
					string marqueeText;
					switch (rel)
					{
						case Relation.Owner:
							marqueeText = Localization.Get("PlayCardOutOfTurn");
							break;
						case Relation.Ally:
							marqueeText = Localization.Get("PlayCardOutOfTurnAlly");
							break;
						case Relation.Opponent:
						case Relation.OpponentAlly:
							marqueeText = Localization.Get("PlayCardOutOfTurnOpponent");
							break;
						default:
							XDebug.LogWarning($"Unhandled relation: {rel}");
							marqueeText = string.Empty;
							break;
					}
					// Infinite duration keeps the marquee up until ApplyAction cancels it by this
					// stored id.
					phaseState.MarqueeId = GameController.Instance.Marquee.Display(marqueeText, TextAnchor.MiddleCenter,
						Color.white, float.PositiveInfinity, false, -1.0f);

					if (actingPlayer.IsLocal)
					{
						// The panel is created lazily and kept on the phase state, so a repeated
						// Present reuses it.
						if (phaseState.DeclineActionPanel == null)
						{
							DeclineActionPanel prefab = GameDatabase.Instance?.prefabs?.DeclineActionPanel;
							RectTransform actionPanelTarget = GameController.Instance.DeclineActionPanelTarget;
							// Returning here leaves the whole callback, so the timer and highlight
							// steps below are skipped too.
							if (!XDebug.Verify(prefab != null) || !XDebug.Verify(actionPanelTarget != null)) { return; }
							phaseState.DeclineActionPanel = UnityEngine.Object.Instantiate(prefab, actionPanelTarget);
						}

						GameController.Instance.SocialNotification.Suspend(true);
						phaseState.DeclineActionPanel.Show(false);
						if (XDebug.Verify(phaseState.DeclineActionPanel.Button != null) &&
							XDebug.Verify(phaseState.DeclineActionPanel.Button.Instance != null))
						{
							phaseState.DeclineActionPanel.Button.Instance.Interactable = true;
							phaseState.DeclineActionPanel.Button.Text = "Skip";
							phaseState.DeclineActionPanel.Button.LocalizeText = true;
							phaseState.DeclineActionPanel.Button.Instance.SetClickAction(phaseState.OnClickDeclineButton);
						}
					}

					// The timer only starts for a player acting outside their own turn while turn
					// timers are in use; the limit is read in seconds.
					if (!actingPlayer.IsCurrentTurn && GameController.Instance.IsTurnTimerActive())
					{
						actingPlayer.SetDecisionTimer((float)ClientController.Instance.GameSettings.OutOfTurnDecisionTimeLimit.TotalSeconds);
					}

					if (actingPlayer.IsUiVisible)
					{
						actingPlayer.Hand.UpdateCastableHighlights();
					}
				});
			}
		}

		/// <summary>
		/// Every check runs before the phase state is popped, so an action failing these checks
		/// leaves the state in place, and only the player the state was pushed for can answer it.
		/// </summary>
		public static string ApplyAction(SGame sgame, GameAction action, Presentation presentation,
			bool isLocalUIAction)
		{
			if (presentation.IsActive)
			{
				presentation.DebugDesc = "ApplyPlayCardOutOfTurn";
			}

			if (sgame.GamePhase != GamePhaseT.PlayCardOutOfTurn)
			{
				return $"PlayCardOutOfTurn action not allowed in GamePhase {sgame.GamePhase}.";
			}
			PhaseState currState = sgame.CurrentPhaseState;
			if (currState == null)
			{
				return "PhaseStates is null or empty.";
			}
			PlayCardOutOfTurnPhaseState phaseState = currState as PlayCardOutOfTurnPhaseState;
			if (phaseState == null)
			{
				StringBuilder badPhaseState = new StringBuilder();
				currState.Print(badPhaseState);
				return $"Expected play card out of turn state, but got {badPhaseState}";
			}
			ISEntity actor = sgame.GetEntity(action.actor.iid);
			if (actor == null)
			{
				return "invalid PlayCardOutOfTurn action: invalid actor";
			}
			if (sgame.ActingPlayer != phaseState.actingPlayerIndex)
			{
				return "invalid PlayCardOutOfTurn action: acting player doesn't match phase state";
			}
			if (action.actor.PlayerIdx != phaseState.actingPlayerIndex)
			{
				return "invalid PlayCardOutOfTurn action: actor's player doesn't match phase state";
			}
			SPlayer actingPlayer = GameSimulator.GetActingPlayerAndCheckTurn(sgame, action);
			if (actingPlayer == null)
			{
				return "invalid PlayCardOutOfTurn action: invalid acting player";
			}
			// Teardown is queued before dispatch: cancel the stored marquee, fade the decline
			// panel and destroy it when the fade ends, resume social notifications, cancel the
			// timer and refresh highlights.
			if (presentation.IsActive)
			{
				presentation.Sequence(actingPlayer.iid, PresentationChannel.All, 0f, .1f, () =>
				{
					GameController.Instance.Marquee.Cancel(ref phaseState.MarqueeId);
					if (phaseState.DeclineActionPanel != null)
					{
						phaseState.DeclineActionPanel.OnFadeEndAction = () => { MonoBehaviourUtil.SafeDestroyGameObject(ref phaseState.DeclineActionPanel); };
						phaseState.DeclineActionPanel.Hide();
					}
					GameController.Instance.SocialNotification.Suspend(false);
					Player player = GameController.GetPlayer(phaseState.actingPlayerIndex);
					if (XDebug.Verify(player != null))
					{
						player.CancelDecisionTimer();
						if (XDebug.Verify(player.Hand != null))
						{
							player.Hand.UpdateCastableHighlights();
						}
					}
				});
			}

			// Each play type applies its action and then jumps to NoActionOutOfTurn, so all
			// accepted types end alike: timer cancelled, state popped, and the apply error or null
			// returned. Example: CastSpellOutOfTurn sets err from ApplyCastSpellOutOfTurn, and the
			// state is popped whether or not err is null.
			string err = null;
			switch (action.type)
			{
				case GameAction.Type.CastArtifactOutOfTurn:
					err = GameSimulator.ApplyCastArtifactOutOfTurn(sgame, actingPlayer, action, presentation, isLocalUIAction);
					goto case GameAction.Type.NoActionOutOfTurn;
				case GameAction.Type.CastSpellOutOfTurn:
					err = GameSimulator.ApplyCastSpellOutOfTurn(sgame, actingPlayer, action, presentation, isLocalUIAction);
					goto case GameAction.Type.NoActionOutOfTurn;
				case GameAction.Type.SummonOutOfTurn:
					err = GameSimulator.ApplySummonOutOfTurn(sgame, actingPlayer, action, presentation, isLocalUIAction);
					goto case GameAction.Type.NoActionOutOfTurn;
				case GameAction.Type.EnchantLaneOutOfTurn:
					err = GameSimulator.ApplyEnchantLaneOutOfTurn(sgame, actingPlayer, action, presentation, isLocalUIAction);
					goto case GameAction.Type.NoActionOutOfTurn;

				case GameAction.Type.NoActionOutOfTurn:
					if (presentation.IsActive)
					{
						Player player = GameController.GetPlayer(actingPlayer.Index);
						if (XDebug.Verify(player != null))
						{
							player.CancelDecisionTimer();
						}
					}
					sgame.PopPhaseState();
					return err;

				// An unknown type returns before the pop, leaving the phase state on the stack.
				default:
					return "invalid PlayCardOutOfTurn action: invalid action type";
			}
		}

		/// <summary>
		/// The Pending flag makes activation happen once, and the player is checked by both index
		/// and IID, so a slot now holding a different player is rejected.
		/// </summary>
		public static string ActivatePhaseState(SGame sgame)
		{
			if (sgame.GamePhase != GamePhaseT.PlayCardOutOfTurn)
			{
				return "Expected game phase to be PlayCardOutOfTurn";
			}
			PlayCardOutOfTurnPhaseState phaseState = sgame.CurrentPhaseState as PlayCardOutOfTurnPhaseState;
			if (phaseState == null)
			{
				return "Null PlayCardOutOfTurn";
			}

			if (!phaseState.Pending)
			{
				return "Expected PlayCardOutOfTurn to be pending";
			}

			SPlayer player = sgame.GetPlayer(phaseState.actingPlayerIndex);
			if (player == null || player.Iid != phaseState.actingPlayerIID)
			{
				return "Unable to get acting player";
			}

			// Cleared only after every check passes, so a failed call leaves the state pending.
			phaseState.Pending = false;

			if (sgame.IsPresentation)
			{
				using (Presentation presentation = Presentation.Build(sgame, "PlayCardOutOfTurn.ActivatePhaseState"))
				{
					Present(sgame, presentation, phaseState, false);
				}
			}

			return null;
		}
	}
}

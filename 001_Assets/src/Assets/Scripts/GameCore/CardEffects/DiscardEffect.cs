using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target player discards the ability's number of cards: at random, or as a decision (DiscardEffectPhaseState) of
	/// the discardee or of the discarder; a hand of no more cards than that is discarded whole at once.
	/// </summary>
	public class DiscardEffect : CardEffect
	{
		readonly DiscardEffectMethod method;

		public DiscardEffect( DiscardEffectMethod method )
		{
			this.method = method;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer target = EffectAmount.PlayerOf( ref context );
			SPlayer discarder = context.ActingPlayer ?? target;
			int count = System.Math.Max( 1, EffectAmount.Of( ref context, ability, effectIndex ) );
			if ( target == null || target.HandCount == 0 )
			{
				result.NoTargets = true;
				return result;
			}

			if ( method == DiscardEffectMethod.Random || target.HandCount <= count )
			{
				var picker = new List<SCard>( target.hand );
				for ( int i = 0; i < count && picker.Count > 0; i++ )
				{
					SCard scard = method == DiscardEffectMethod.Random ? picker[sgame.rng.GenerateInt( picker.Count )] : picker[0];
					picker.Remove( scard );
					discard( sgame, target, scard );
				}
			}
			else
			{
				SPlayer chooser = method == DiscardEffectMethod.DiscarderChooses ? discarder : target;
				sgame.PushPhaseState( new DiscardEffectPhaseState( sgame.GenerateIID(), chooser, target, context.sactor.CardGuid, ability.Data.guid, count ) );
			}
			result.Success = true;
			return result;
		}

		static void discard( SGame sgame, SPlayer player, SCard scard )
		{
			scard.RevealAll( sgame );
			player.SendCardToGraveyard( sgame, scard );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, scard, Trigger.Discard, player ) );
		}

		/// <summary>The discard decision on top of the game is offered to its player.</summary>
		public static void ActivatePhaseState( SGame sgame )
		{
			var phaseState = sgame.CurrentPhaseState as DiscardEffectPhaseState;
			if ( !XDebug.Verify( phaseState != null && phaseState.Pending, "DiscardEffect: no pending discard decision" ) )
			{
				return;
			}
			phaseState.Pending = false;
			if ( sgame.IsPresentation )
			{
				using ( var presentation = Presentation.Build( sgame, "DiscardEffect.ActivatePhaseState" ) )
				{
					PresentDiscardChoices( sgame, presentation, phaseState, false );
				}
			}
		}

		/// <summary>The board shows that the decision's player must pick the cards to discard.</summary>
		public static void PresentDiscardChoices( SGame sgame, Presentation presentation, DiscardEffectPhaseState phaseState, bool isReload )
		{
			if ( !presentation.IsActive || sgame.IsGameOver )
			{
				return;
			}
			presentation.Sequence( phaseState.actingPlayerIID, PresentationChannel.All, 0f, 0f, () =>
			{
				XDebug.Log( "Player {0} discards {1} card(s) of player {2}", phaseState.actingPlayerIndex, phaseState.count, phaseState.targetPlayerIndex );
				SceneSingleton<GameController>.Instance.UpdateActionIndicators();
			} );
		}
	}
}

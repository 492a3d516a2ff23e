using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The acting player takes the target artifact of another player into one of its own slots (a decision,
	/// PillagePhaseState: which slot, and so which of its artifacts the pillaged one replaces).
	/// </summary>
	public class PillageEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.Any;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			var artifact = context.STarget as SPlayerModifier;
			SPlayer actingPlayer = context.ActingPlayer;
			SCard source = context.sactor as SCard ?? context.sactor.SCard;
			if ( artifact == null || actingPlayer == null || source == null || artifact.GetPlayerIdx( sgame ) == actingPlayer.Index )
			{
				result.NoTargets = true;
				return result;
			}
			sgame.PushPhaseState( new PillagePhaseState( sgame.GenerateIID(), actingPlayer, source.Iid, artifact.Iid ) );
			result.Success = true;
			return result;
		}

		/// <summary>The pillage decision on top of the game is offered to its player.</summary>
		public static void ActivatePhaseState( SGame sgame )
		{
			var phaseState = sgame.CurrentPhaseState as PillagePhaseState;
			if ( !XDebug.Verify( phaseState != null && phaseState.Pending, "PillageEffect: no pending pillage decision" ) )
			{
				return;
			}
			phaseState.Pending = false;
			if ( sgame.IsPresentation )
			{
				using ( var presentation = Presentation.Build( sgame, "PillageEffect.ActivatePhaseState" ) )
				{
					PresentReplacementChoices( sgame, presentation, phaseState );
				}
			}
		}

		/// <summary>The board shows that the player must pick the slot for the pillaged artifact.</summary>
		public static void PresentReplacementChoices( SGame sgame, Presentation presentation, PillagePhaseState phaseState )
		{
			if ( !presentation.IsActive || sgame.IsGameOver )
			{
				return;
			}
			presentation.Sequence( phaseState.actingPlayerIID, PresentationChannel.All, 0f, 0f, () =>
			{
				XDebug.Log( "Player {0} picks the slot for pillaged {1}", phaseState.actingPlayerIndex, phaseState.TargetPlayerModifierIid );
				SceneSingleton<GameController>.Instance.UpdateActionIndicators();
			} );
		}
	}
}

/*
 * Builds a generated card from the GUID that the effect's value evaluates to and wraps it in an
 * SPlayerModifier bound to an open slot of the player. It then installs the modifier and triggers
 * its EnterPlay abilities with the modifier as both actor and target.
 */
namespace BrisaTec.Ccg
{
	/// <summary>A new artifact or brand (the ability's value names its card) takes a free modifier slot of the target player.</summary>
	class GrantPlayerModifier : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			var values = ability.Values;
			if ( player == null || effectIndex >= values.Length || values[effectIndex] == null )
			{
				result.NoTargets = true;
				return result;
			}
			int slot = player.GetOpenPlayerModifierSlotIndex();
			// A negative index means there is no open slot, so the effect fizzles before any card
			// is built.
			if ( slot < 0 )
			{
				result.Fizzled = true;
				return result;
			}
			var card = new SCard( sgame, values[effectIndex].EvaluateGuid( ref context ), player.Index, CardFlags.Generated, true, true );
			var modifier = new SPlayerModifier( sgame, card, slot );
			player.SetPlayerModifier( sgame, modifier, slot );
			SAbilities.TriggerAbilities( new SActivationContext( sgame, modifier, Trigger.EnterPlay, modifier ) );
			result.Success = true;
			return result;
		}
	}
}

using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The acting player looks at the top cards of the target player's library: a peek only shows them; otherwise the
	/// player picks one (DivinationPhaseState) for the top of the library, or for the hand when the divination draws,
	/// and the others go under the library.
	/// </summary>
	public class DivinationEffect : CardEffect
	{
		public enum Style
		{
			Shuffle,
			Bottom,
			Peek,
		}

		readonly Style style;
		readonly bool draw;
		readonly bool extended;

		public DivinationEffect( Style style, bool draw = false, bool extended = false )
		{
			this.style = style;
			this.draw = draw;
			this.extended = extended;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer target = EffectAmount.PlayerOf( ref context );
			SPlayer actingPlayer = context.ActingPlayer ?? target;
			int count = System.Math.Max( 1, EffectAmount.Of( ref context, ability, effectIndex ) ) + (extended ? 1 : 0);
			if ( target == null || target.library.Count == 0 )
			{
				result.NoTargets = true;
				return result;
			}

			uint seen = sgame.RevealMask( actingPlayer.Index );
			if ( style == Style.Peek )
			{
				for ( int i = 0; i < count && i < target.library.Count; i++ )
				{
					var libCard = target.library.cards[i];
					libCard.revealed |= seen;
					target.library.cards[i] = libCard;
				}
				result.Success = true;
				return result;
			}

			var candidates = new List<SCard>();
			for ( int i = 0; i < count; i++ )
			{
				SLibCard libCard;
				if ( !target.library.DrawCard( out libCard ) )
				{
					break;
				}
				var card = new SCard( sgame, libCard.iid, libCard.Guid, target.Index, libCard.Flags, false, true );
				card.BurnState = libCard.BurnState;
				card.revealed |= libCard.revealed | seen;
				candidates.Add( card );
			}
			if ( style == Style.Shuffle && !draw )
			{
				target.library.Shuffle( sgame.rng );
			}
			sgame.PushPhaseState( new DivinationPhaseState( sgame.GenerateIID(), draw ? GamePhaseT.DivinationAndDraw : GamePhaseT.Divination, actingPlayer, target, count, candidates ) );
			result.Success = true;
			return result;
		}
	}
}

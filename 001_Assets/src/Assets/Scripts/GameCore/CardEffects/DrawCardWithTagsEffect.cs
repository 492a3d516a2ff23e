/*
 * Searches the target player's library for the first card whose tag cache contains every requested
 * tag. It moves that card to the top and draws it, so the draw goes through the player's own
 * DrawCard call.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The target player draws the first card of its library whose abilities carry the tags the ability names (comma separated).</summary>
	public class DrawCardWithTagsEffect : CardEffect
	{
		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			var values = ability.Values;
			string text = effectIndex < values.Length && values[effectIndex] != null ? values[effectIndex].EvaluateString( ref context ) : null;
			// Empty entries are dropped and the rest are trimmed, so " a, b," becomes a and b. An
			// empty or missing value gives no tags, and every tag cache is a superset of none, so
			// the first card with known data then matches.
			string[] tags = string.IsNullOrEmpty( text ) ? new string[0] : text.Split( new[] { ',' }, StringSplitOptions.RemoveEmptyEntries );
			for ( int i = 0; i < tags.Length; i++ )
			{
				tags[i] = tags[i].Trim();
			}
			int index = player == null ? -1 : player.library.FindIndex( libCard =>
			{
				var cardData = CardDatabase.Instance.GetCardData( libCard.Guid, "DrawCardWithTagsEffect" );
				return cardData != null && cardData.TagCache.IsSupersetOf( tags );
			} );
			if ( index < 0 )
			{
				result.NoTargets = true;
				return result;
			}
			player.library.MoveCardAt( index, 0 );
			player.DrawCard();
			result.Success = true;
			return result;
		}
	}
}

/*
 * Gives mana of the actor's colour, as returned by ManaColour.Of, to the player chosen by
 * EffectAmount.PlayerOf, and adds the same amount to the clear slot as well.
 */
namespace BrisaTec.Ccg
{
	/// <summary>
	/// The target player gets mana of the colour of the actor's card: gems for good (and their mana at once), or mana for
	/// this turn only.
	/// </summary>
	class GrantManaGem : CardEffect
	{
		readonly bool temporary;

		public GrantManaGem( bool temporary )
		{
			this.temporary = temporary;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyPlayer;

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( context.sgame, context.sactor, ability, context.STarget, null, true );
			SPlayer player = EffectAmount.PlayerOf( ref context );
			if ( player == null )
			{
				result.NoTargets = true;
				return result;
			}
			int colour = (int)ManaColour.Of( context.sactor );
			int amount = EffectAmount.Of( ref context, ability, effectIndex );
			if ( amount <= 0 )
			{
				amount = 1;
			}
			int clear = (int)ManaType.Clear;
			// Temporary mana goes into ManaTemporary, which is created on first use with one slot
			// per ManaType. Permanent grants raise both gems and current mana, so the new mana can
			// be spent at once.
			if ( temporary )
			{
				if ( player.ManaTemporary == null )
				{
					player.ManaTemporary = new int[(int)ManaType.Count];
				}
				player.ManaTemporary[clear] += amount;
				// A clear card adds once, not twice: amount 2 from a clear card gives clear +2,
				// while a coloured card gives clear +2 and its colour +2.
				if ( colour != clear )
				{
					player.ManaTemporary[colour] += amount;
				}
			}
			else
			{
				player.manaGems[clear] += amount;
				player.mana[clear] += amount;
				if ( colour != clear )
				{
					player.manaGems[colour] += amount;
					player.mana[colour] += amount;
				}
			}
			result.Success = true;
			return result;
		}
	}
}

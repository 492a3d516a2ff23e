namespace BrisaTec.Ccg
{
	/// <summary>A triggered ability waiting its turn to be activated.</summary>
	public class TriggerQueueNodeActivateAbility : TriggerQueueNode
	{
		public readonly SCardAbility Ability;

		public TriggerQueueNodeActivateAbility( SActivationContext context, SCardAbility ability )
			: base( Type.ActivateAbility, context )
		{
			Ability = ability;
		}

		/// <summary>Activates the ability (unless it died meanwhile) with its controller acting, and removes it when it is used up; an error text, or null.</summary>
		public string Activate()
		{
			if ( !Ability.IsAlive )
			{
				return null;
			}
			bool consumed;
			// the ability's controller acts (it chooses, its graveyard and lanes are meant), whoever's move set it off; a card
			// gone to the graveyard (a creature that died, taken or not) is its owner's
			int actingPlayer = context.sgame.ActingPlayer;
			SCard card = context.sactor.SCard;
			bool inGraveyard = card != null && context.sgame.IsValidPlayerIndex( card.owner ) && context.sgame.GetPlayer( card.owner ).graveyard.IndexOf( card ) >= 0;
			context.sgame.ActingPlayer = inGraveyard ? card.owner : context.sactor.GetPlayerIdx( context.sgame );
			var error = Ability.Activate( context, out consumed );
			context.sgame.ActingPlayer = actingPlayer;
			if ( error == null && consumed )
			{
				error = GameSimulator.RemoveAbility( ref context, Ability.Data, Ability.Source );
			}
			return error;
		}

		public override string ToString()
		{
			return string.Format( "ActivateAbility({0} of {1})", Ability, context.sactor );
		}
	}
}

using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Changes the health of the target creature or player by the ability's value: harm (damage, or life paid), heal,
	/// heal fully, or raise its health for good (bonus life). A creature brought to no health dies.
	/// </summary>
	class HarmOrHealEffect : CardEffect
	{
		/// <summary>-1 harm, 1 heal, 0 heal fully, 2 bonus life.</summary>
		readonly int direction;
		/// <summary>The harm is damage (damage abilities fire and damage reduction counts), not life paid.</summary>
		readonly bool isDamage;

		public HarmOrHealEffect( int direction, bool isDamage )
		{
			this.direction = direction;
			this.isDamage = isDamage;
		}

		public override TargetFlagSet ValidTargetFlags => TargetFlagPreset.AnyRelation | new TargetFlagSet( TargetFlag.Creature, TargetFlag.Player );

		public override ActivationResult Activate( ref SActivationContext context, SCardAbility ability, int effectIndex )
		{
			SGame sgame = context.sgame;
			ActivationResult result = InitializeAndTryRevealStealthAndPresent( sgame, context.sactor, ability, context.STarget, null, true );
			int amount = EffectAmount.Of( ref context, ability, effectIndex );

			var creature = context.STarget as SCreature;
			var player = context.STarget as SPlayer;
			if ( creature == null && player == null )
			{
				result.NoTargets = true;
				return result;
			}

			// Read before any change, for the change shown on the board.
			int healthBefore = creature != null ? creature.CurHealth : player.CurHealth;
			// the players of a team (2v2) share the health of its primary player
			SPlayer healthOwner = player?.PrimaryPlayer;
			switch ( direction )
			{
				case -1:
				{
					int taken;
					if ( creature != null )
					{
						taken = isDamage ? creature.TakeDamage( amount ) : payLife( creature, amount );
						// Invulnerable is reported only when positive harm took no health from a
						// creature with that flag.
						result.Invulnerable = amount > 0 && taken == 0 && creature.HasEffectFlag( CardEffectFlag.Invulnerable );
					}
					else
					{
						taken = player.TakeDamage( amount );
					}
					if ( taken > 0 )
					{
						if ( isDamage )
						{
							SAbilities.TriggerAbilities( new SActivationContext( sgame, context.sactor, Trigger.DealDamage, context.STarget ) );
							SAbilities.TriggerAbilities( new SActivationContext( sgame, context.STarget, Trigger.TakeDamage, context.sactor ) );
						}
						SAbilities.TriggerAbilities( new SActivationContext( sgame, context.STarget, Trigger.HealthLost, context.sactor ) );
					}
					// Checked even when nothing was taken. Only a creature still in play is
					// killed; an error stops before success is set.
					if ( creature != null && creature.CurHealth <= 0 && creature.IsInPlay( sgame ) )
					{
						string error = GameSimulator.KillCreature( sgame, creature );
						if ( error != null )
						{
							result.SetError( error );
							return result;
						}
						result.Destroyed = true;
					}
					break;
				}
				case 0:
					// Heals by all damage taken (the team's shared damage for a player); with no
					// damage, nothing is healed and no trigger fires.
					heal( sgame, context, creature != null ? creature.damage : healthOwner.damage );
					break;
				case 2:
					if ( creature != null )
					{
						creature.BaseHealth += amount;
					}
					else
					{
						// Bonus life goes to the primary player, raising the team's shared health.
						healthOwner.health += amount;
					}
					SAbilities.TriggerAbilities( new SActivationContext( sgame, context.STarget, Trigger.HealthGained, context.sactor ) );
					break;
				default:
					// Only direction 1 is expected here, so this heals by the amount; a zero or
					// negative amount heals nothing and fires no trigger.
					heal( sgame, context, amount * direction );
					break;
			}
			presentHealth( sgame, creature, player, healthBefore );
			result.Success = true;
			return result;
		}

		/// <summary>The board shows the target's new health (the player's portrait, or the creature and its card).</summary>
		static void presentHealth( SGame sgame, SCreature creature, SPlayer player, int healthBefore )
		{
			// The health is read now because the sequence may play later, so it shows the value
			// after this effect. For example, 20 to 17 shows a change of -3.
			int health = creature != null ? creature.CurHealth : player.CurHealth;
			using ( var presentation = Presentation.Build( sgame, "HarmOrHealEffect" ) )
			{
				// Nothing is shown when the health did not change.
				if ( !presentation.IsActive || health == healthBefore )
				{
					return;
				}
				if ( player != null )
				{
					// the players of a team (2v2) share one health: its changes are shown in turn, on its primary player
					int playerIndex = player.PrimaryPlayer.Index;
					presentation.Sequence( player.PrimaryPlayer.Iid, PresentationChannel.PlayerHealth, 0f, 0.5f, () =>
						GameController.GetPlayer( playerIndex )?.ModifyHealth( health, health - healthBefore ) );
					return;
				}
				IID creatureIid = creature.Iid;
				float time = GameDatabase.UiData.CreatureHealthModifySec;
				presentation.Sequence( creatureIid, PresentationChannel.Property, 0f, time, () =>
					GameController.Instance.TryGetObject<Creature>( creatureIid )?.ModifyHealth( health, time ) );
			}
		}

		/// <summary>Life paid is lost whatever protects the creature.</summary>
		static int payLife( SCreature creature, int amount )
		{
			// A negative amount is clamped to 0, so paying life never heals.
			amount = Math.Max( 0, amount );
			creature.damage += amount;
			return amount;
		}

		static void heal( SGame sgame, SActivationContext context, int amount )
		{
			if ( amount <= 0 )
			{
				return;
			}
			var creature = context.STarget as SCreature;
			if ( creature != null )
			{
				creature.Heal( amount );
			}
			else
			{
				((SPlayer)context.STarget).Heal( amount );
			}
			SAbilities.TriggerAbilities( new SActivationContext( sgame, context.STarget, Trigger.HealthGained, context.sactor ) );
		}
	}
}

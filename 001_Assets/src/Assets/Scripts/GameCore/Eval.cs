/*
 * Defines small expression nodes that card rules evaluate against an SActivationContext, each
 * producing a long, an entity or a sequence of entities. Leaf nodes read the game state in the
 * context directly. Unary nodes first evaluate their wrapped Subexpression, then read one property
 * from the result, using type checks to pick the creature, player, relic, lane or card path.
 * Yes/no answers are encoded as 1 or 0. A missing or wrong-typed input usually yields 0,
 * NullSEntity.Instance or null, and XDebug.Verify marks the cases the code treats as unexpected.
 * Most nodes override TriggerFlags and TargetFlags, and every class carries Unity's Preserve
 * attribute so code stripping keeps it.
 */
namespace BrisaTec.Ccg
{
	using System;
	using System.Collections.Generic;
	using UnityEngine;
	using UnityEngine.Scripting;

	[Preserve]
	internal class EvalTurnNumber : EvalBase<long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.BeginPlayPhase);

		public override TargetFlagSet TargetFlags => TargetFlagPreset.Any;

		/// <summary>
		/// Reads the current turn counter straight from the game in the context; no subexpression
		/// is involved.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			return context.sgame.turn;
		}
	}

	[Preserve]
	internal class EvalOccupyingCreature : EvalBase<ISEntity>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.Any;

		/// <summary>
		/// Looks up the creature in the actor's own lane on the actor's team. It returns
		/// NullSEntity.Instance instead of null when there is none, so callers get a non-null
		/// entity either way.
		/// </summary>
		public override ISEntity Evaluate(ref SActivationContext context)
		{
			STeam team = context.sgame.GetPlayer(context.sactor.GetPlayerIdx(context.sgame)).Team;
			int lane = context.sactor.Lane;

			// The bounds check keeps GetCreatureFromLane within the team's lane list. For example,
			// an actor with lane -1, or a lane equal to lanes.Count, falls through to the null
			// entity.
			if (lane >= 0 &&
				lane < team.lanes.Count)
			{
				SCreature creature = team.GetCreatureFromLane(lane);
				if (creature != null)
				{
					return creature;
				}
			}

			return NullSEntity.Instance;
		}
	}

	[Preserve]
	internal class EvalOccupyingCreatureOfEntity : EvalUnaryBase<ISEntity, ISEntity>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.EnterPlay, Trigger.LeavePlay, Trigger.Move);

		public override TargetFlagSet TargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.Creature;

		private EvalOccupyingCreatureOfEntity() : base(null)
		{

		}

		public EvalOccupyingCreatureOfEntity(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}
		/// <summary>
		/// Works like EvalOccupyingCreature, but starts from the entity produced by the
		/// subexpression instead of the actor. Each lookup step is null-checked, and every failed
		/// step ends at NullSEntity.Instance.
		/// </summary>
		public override ISEntity Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (entity != null)
			{
				SPlayer splayer = context.sgame.GetPlayer(entity.GetPlayerIdx(context.sgame));
				if (splayer != null)
				{
					STeam team = splayer.Team;
					if (team != null)
					{
						int lane = entity.Lane;

						if (lane >= 0 &&
							lane < team.lanes.Count)
						{
							SCreature creature = team.GetCreatureFromLane(lane);
							if (creature != null)
							{
								return creature;
							}
						}
					}
				}
			}

			return NullSEntity.Instance;
		}
	}

	[Preserve]
	internal class EvalIsAlive : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.Any;

		private EvalIsAlive() : base(null)
		{

		}

		public EvalIsAlive(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Returns 1 only for a creature that is both not Destroyed and IsAlive. A non-creature
		/// fails the Verify and yields 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			SCreature creature;
			if (XDebug.Verify(((creature = entity as SCreature) != null), "Expected creature {0}", entity))
			{
				return (!creature.Destroyed && creature.IsAlive) ? 1 : 0;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyAttack : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyAttack() : base(null)
		{

		}

		public EvalPropertyAttack(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Attack is read only from creatures; any other entity, including null, trips the Verify
		/// and yields 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			SCreature creature;
			if (XDebug.Verify(((creature = entity as SCreature) != null), "Unable to get attack of {0}", entity))
			{
				return creature.Attack;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyMana : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => TargetFlagPreset.AnyRelation | TargetFlag.Player;

		private EvalPropertyMana() : base(null)
		{

		}

		public EvalPropertyMana(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Only players have mana here, and only the Clear mana type is read. A null entity returns
		/// 0 silently, while a non-player entity is flagged before returning 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (entity != null)
			{
				SPlayer player;
				if ((player = entity as SPlayer) != null)
				{
					return player.GetMana(ManaType.Clear);
				}

				XDebug.Verify(false, "Unable to get mana of {0}", entity);
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalStartingTeam : EvalBase<long>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		public EvalStartingTeam()
		{

		}

		/// <summary>
		/// StartingTeam is widened to long so it can be compared with other numeric expressions.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			return (long)context.sgame.StartingTeam;
		}
	}

	[Preserve]
	internal class EvalLaneCount : EvalBase<long>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		public EvalLaneCount()
		{

		}

		/// <summary>
		/// The lane count comes from the first player's Lanes, so it assumes every player has the
		/// same number of lanes. With no players, the Verify fails and the result is 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			return XDebug.Verify(context.sgame.players.Count > 0) ?
				context.sgame.players[0].Lanes.Count : 0;
		}
	}

	[Preserve]
	internal class EvalPropertyIsStartingTeam : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		private EvalPropertyIsStartingTeam() : base(null)
		{

		}

		public EvalPropertyIsStartingTeam(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Compares the entity's team index with the game's StartingTeam: 1 on a match, 0 otherwise
		/// or when the entity is null.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (XDebug.Verify(entity != null))
			{
				int team = entity.GetTeamIndex(context.sgame);
				return context.sgame.StartingTeam == team ? 1 : 0;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyHasTags : EvalUnaryBase<ISEntity, long>
	{
		/// <summary>
		/// Tag list serialized with the node; it is handed unchanged to each HasTags check.
		/// </summary>
		[SerializeToJson]
		private string[] tags;

		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyHasTags() : base(null)
		{

		}

		public EvalPropertyHasTags(IEval<ISEntity> subexpression, string[] tags) : base(subexpression)
		{
			this.tags = tags;
		}

		/// <summary>
		/// Tries creature, then lane enchantment, then card, and uses the first type that matches.
		/// Any other entity type, or null, gives 0 without a Verify.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			if (entity != null)
			{
				SCreature screature;
				if ((screature = entity as SCreature) != null)
				{
					return screature.HasTags(this.tags) ? 1 : 0;
				}

				SLaneEnchantment slaneEnchantment;
				if ((slaneEnchantment = entity as SLaneEnchantment) != null)
				{
					return slaneEnchantment.HasTags(this.tags) ? 1 : 0;
				}

				SCard scard;
				if ((scard = entity as SCard) != null)
				{
					return scard.HasTags(this.tags) ? 1 : 0;
				}
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalCardDataPropertyHasTags : EvalUnaryBase<CardData, long>
	{
		[SerializeToJson]
		private string[] tags;

		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalCardDataPropertyHasTags() : base(null)
		{

		}

		public EvalCardDataPropertyHasTags(IEval<CardData> subexpression, string[] tags) : base(subexpression)
		{
			this.tags = tags;
		}

		public override long Evaluate(ref SActivationContext context)
		{
			// Works on CardData rather than a live entity, checking the tags against the card
			// data's TagCache. Null card data gives 0.
			CardData cardData = Subexpression.Evaluate(ref context);

			if (cardData != null)
			{
				return (TagCollection.HasTags(cardData.TagCache, this.tags)) ? 1 : 0;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyEffectCache : EvalUnaryBase<ISEntity, long>
	{
		/// <summary>
		/// Identifies which cached effect value to read from the entity's abilities.
		/// </summary>
		[SerializeToJson]
		private readonly CardEffect.EffectCache effectCache;

		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		internal EvalPropertyEffectCache() : base(null)
		{

		}

		public EvalPropertyEffectCache(IEval<ISEntity> subexpression, CardEffect.EffectCache effectCache) : base(subexpression)
		{
			this.effectCache = effectCache;
		}

		/// <summary>
		/// Requires a non-null entity that HasCard, because the cached value is looked up by the
		/// entity's CardData.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			if (!XDebug.Verify(entity != null && entity.HasCard))
			{
				return 0;
			}

			return entity.Abilities.GetCachedValue(entity.CardData, this.effectCache);
		}
	}
	[Preserve]
	internal class EvalPropertyAbilityValue : EvalUnaryBase<ISEntity, long>
	{
		/// <summary>
		/// Together with valueIndex, selects one value of one ability on the entity's card.
		/// </summary>
		[SerializeToJson]
		private readonly GUID abilityGuid;

		[SerializeToJson]
		private readonly int valueIndex;

		internal EvalPropertyAbilityValue() : base(null)
		{

		}

		public EvalPropertyAbilityValue(IEval<ISEntity> subexpression, GUID abilityGuid, int valueIndex) : base(subexpression)
		{
			this.abilityGuid = abilityGuid;
			this.valueIndex = valueIndex;
		}

		/// <summary>
		/// Scans the entity's abilities for one whose data guid matches abilityGuid, then evaluates
		/// the value at valueIndex within the same context.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			if (!XDebug.Verify(entity != null && entity.HasCard))
			{
				return 0;
			}

			SCardAbility[] abilities = entity.Abilities.GetAbilities(entity.CardData);
			if (!XDebug.Verify(abilities != null)) { return 0; }

			foreach (SCardAbility ability in abilities)
			{
				if (ability.Data.guid == this.abilityGuid)
				{
					// If a matching ability has too few values, the Verify fails but the loop
					// keeps scanning. For example, valueIndex 2 on an ability with two values is
					// skipped, and a later ability with the same guid can still supply the result.
					// With no usable match, the result is 0.
					if (XDebug.Verify(ability.Values != null && this.valueIndex >= 0 && this.valueIndex < ability.Values.Length))
					{
						return ability.Values[this.valueIndex].EvaluateLong(ref context);
					}
				}
			}
			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyHasRelation : EvalUnaryBase<ISEntity, long>
	{
		/// <summary>
		/// Set of relations to accept; it is tested against the actor-to-entity relation with
		/// CanTargetRelation.
		/// </summary>
		[SerializeToJson]
		private readonly TargetFlagSet relation;

		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyHasRelation() : base(null)
		{

		}

		public EvalPropertyHasRelation(IEval<ISEntity> subexpression, TargetFlagSet relation) : base(subexpression)
		{
			this.relation = relation;
		}

		/// <summary>
		/// The relation is measured from the context's actor to the evaluated entity, so the same
		/// entity can give 1 for one actor and 0 for another.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (entity != null)
			{
				Relation entityRelation = context.sgame.GetRelation(context.sactor, entity);

				if (this.relation.CanTargetRelation(entityRelation))
				{
					return 1;
				}
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyCastingCost : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyCastingCost() : base(null)
		{

		}

		public EvalPropertyCastingCost(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Library card entities report their card data's ConvertedManaCost, or 0 without card
		/// data. Other entities use the Clear casting cost of their SCard. The library check comes
		/// first, so it takes precedence whenever an entity matches both paths.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);
			if (entity != null)
			{
				SLibCardEntity lce;
				if ((lce = entity as SLibCardEntity) != null)
				{
					return lce.CardData != null ? lce.CardData.ConvertedManaCost : 0;
				}

				SCard card = entity.SCard;
				if (card != null)
				{
					return card.CastingCostClear;
				}
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyBurnColor : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => default(TriggerSet);

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		private EvalPropertyBurnColor() : base(null)
		{

		}

		public EvalPropertyBurnColor(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Returns the card data's burn value as a long. When there is no entity or no card data,
		/// it returns 6 as its fallback value.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (entity != null)
			{
				CardData cardData = entity.CardData;
				if (cardData != null)
				{
					return (long)cardData.burn;
				}
			}

			return 6;
		}
	}

	[Preserve]
	internal class EvalPropertyEnergy : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyEnergy() : base(null)
		{

		}

		public EvalPropertyEnergy(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Energy is read from relics, creatures or player modifiers, tested in that order.
		/// Anything else, including null, is 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SRelic relic;
			if ((relic = entity as SRelic) != null)
			{
				return relic.Energy;
			}

			SCreature creature;
			if ((creature = entity as SCreature) != null)
			{
				return creature.Energy;
			}

			SPlayerModifier modifier;
			if ((modifier = entity as SPlayerModifier) != null)
			{
				return modifier.Energy;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyHealth : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyHealth() : base(null)
		{

		}

		public EvalPropertyHealth(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// For player modifiers, Durability is reported as their health, alongside player and
		/// creature CurHealth.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SPlayer player;
			if ((player = entity as SPlayer) != null)
			{
				return player.CurHealth;
			}

			SCreature creature;
			if ((creature = entity as SCreature) != null)
			{
				return creature.CurHealth;
			}

			SPlayerModifier modifier;
			if ((modifier = entity as SPlayerModifier) != null)
			{
				return modifier.Durability;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyHealthMax : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyHealthMax() : base(null)
		{

		}

		public EvalPropertyHealthMax(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Max health exists only on creatures here; other entities are flagged by the Verify and
		/// yield 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SCreature creature;

			if (XDebug.Verify(((creature = entity as SCreature) != null), "Unable to get max health of {0}", entity))
			{
				return creature.MaxHealth;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyLevel : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyLevel() : base(null)
		{

		}

		public EvalPropertyLevel(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Reads the Level from the player's SetupData. Any non-player result, including null,
		/// gives 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			SPlayer player;
			if ((player = Subexpression.Evaluate(ref context) as SPlayer) != null)
			{
				return player.SetupData.Level;
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyLane : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyLane() : base(null)
		{

		}

		public EvalPropertyLane(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Returns the entity's raw Lane value without range checking it. A null entity gives 0,
		/// which reads the same as lane 0.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			return XDebug.Verify(entity != null) ? entity.Lane : 0;
		}
	}

	[Preserve]
	internal class EvalPropertyLaneIid : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		private EvalPropertyLaneIid() : base(null)
		{

		}

		public EvalPropertyLaneIid(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Resolves the lane entity on the entity's own team at the entity's lane and returns its
		/// Iid value. Each step is Verified, so an out-of-range lane or a missing team gives 0
		/// rather than indexing past the lane list.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (XDebug.Verify(entity != null))
			{
				int teamIndex = entity.GetTeamIndex(context.sgame);
				STeam team = context.sgame.GetTeam(teamIndex);

				if (XDebug.Verify(team != null))
				{
					if (XDebug.Verify(team.lanes.IsValidIdx(entity.Lane)))
					{
						SLaneEntity lane = team.GetLaneEntity(entity.Lane);
						if (XDebug.Verify(lane != null))
						{
							return lane.Iid.value;
						}
					}
				}
			}

			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyOpposingPlayer : EvalUnaryBase<ISEntity, ISEntity>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyOpposingPlayer() : base(null)
		{

		}

		public EvalPropertyOpposingPlayer(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}
		/// <summary>
		/// Maps the entity's player index to the opposite index and returns that player. A null
		/// entity returns null, not NullSEntity.Instance.
		/// </summary>
		public override ISEntity Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			if (XDebug.Verify(entity != null))
			{
				int playerIndex = entity.GetPlayerIdx(context.sgame);
				int oppIndex = context.sgame.GetOppositePlayerIndex(playerIndex);
				return context.sgame.GetPlayer(oppIndex);
			}

			return null;
		}
	}

	[Preserve]
	internal class EvalPropertyHasCreatureInLane : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged, Trigger.Move, Trigger.EnterPlay, Trigger.LeavePlay);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags | new TargetFlagSet(TargetFlag.Creature);

		private EvalPropertyHasCreatureInLane() : base(null)
		{

		}

		public EvalPropertyHasCreatureInLane(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// A lane enchantment is checked through its controlling player's team, while a plain lane
		/// entity uses its own TeamIndex. The enchantment case is tested first, so it takes
		/// priority for anything that matches both.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SLaneEnchantment lenchantment;
			if ((lenchantment = entity as SLaneEnchantment) != null)
			{
				SPlayer player = context.sgame.GetPlayer((byte)lenchantment.GetPlayerIdx(context.sgame));
				STeam team = player.Team;
				return (team.GetCreatureFromLane(lenchantment.Lane) == null) ? 0 : 1;
			}

			SLaneEntity lentity;
			if ((lentity = entity as SLaneEntity) != null)
			{
				STeam team = context.sgame.GetTeam((byte)lentity.TeamIndex);
				return (team.GetCreatureFromLane(lentity.Lane) == null) ? 0 : 1;
			}

			// A null entity passes this Verify and quietly yields 0; only a non-null entity of an
			// unsupported type is flagged.
			XDebug.Verify(entity == null, "Failed to get creature in lane of {0}", entity);
			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyHasLaneEnchantment : EvalUnaryBase<ISEntity, long>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.EnterPlay, Trigger.LeavePlay, Trigger.Move, Trigger.ChangeController);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags | TargetFlag.LaneEnchantment;

		private EvalPropertyHasLaneEnchantment() : base(null)
		{

		}

		public EvalPropertyHasLaneEnchantment(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Order matters here. A creature checks its own lane on its player's team, a lane
		/// enchantment answers 1 immediately, a lane entity checks its own team, and a card answers
		/// 0 without a warning.
		/// </summary>
		public override long Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SCreature creature;
			if ((creature = entity as SCreature) != null)
			{
				SPlayer player = context.sgame.GetPlayer((byte)creature.GetPlayerIdx(context.sgame));
				STeam team = player.Team;
				return (team.GetEnchantmentFromLane(creature.Lane) == null) ? 0 : 1;
			}

			if (entity is SLaneEnchantment)
			{
				return 1;
			}

			SLaneEntity lentity;
			if ((lentity = entity as SLaneEntity) != null)
			{
				STeam team = context.sgame.GetTeam((byte)lentity.TeamIndex);
				return (team.GetEnchantmentFromLane(lentity.Lane) == null) ? 0 : 1;
			}

			if (entity is SCard)
			{
				return 0;
			}

			// As with the creature check above, only an unexpected non-null type is flagged; null
			// simply gives 0.
			XDebug.Verify(entity == null, "Failed to get lane enchantment in lane of {0}", entity);
			return 0;
		}
	}

	[Preserve]
	internal class EvalPropertyLanes : EvalUnaryBase<ISEntity, IEnumerable<ISEntity>>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyLanes() : base(null)
		{

		}

		public EvalPropertyLanes(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// Only players have lanes. Any other input trips the Verify and gets an empty array, so
		/// callers can always enumerate the result.
		/// </summary>
		public override IEnumerable<ISEntity> Evaluate(ref SActivationContext context)
		{
			SPlayer player = Subexpression.Evaluate(ref context) as SPlayer;

			if (XDebug.Verify(player != null))
			{
				return Evaluate(player);
			}

			return new ISEntity[0];
		}
		/// <summary>
		/// Iterator method, so lane entities are fetched only as the sequence is enumerated, not
		/// when Evaluate returns. The range is inclusive at both ends: minLane 0 and maxLane 2
		/// yield three lane entities.
		/// </summary>
		private IEnumerable<ISEntity> Evaluate(SPlayer splayer)
		{
			splayer.GetLaneIndexes(out int minLane, out int maxLane);
			STeam team = splayer.Team;

			for (int i = minLane; i <= maxLane; i++)
			{
				yield return team.lanes.GetLaneEntity(i);
			}
		}
	}

	[Preserve]
	internal class EvalPropertyLaneEnchantment : EvalUnaryBase<ISEntity, ISEntity>
	{
		public override TriggerSet TriggerFlags => TriggerSet.None;

		public override TargetFlagSet TargetFlags => TargetFlagPreset.None;

		private EvalPropertyLaneEnchantment() : base(null)
		{

		}

		public EvalPropertyLaneEnchantment(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// A creature maps to the enchantment in its lane on its player's team, which may be null.
		/// A lane enchantment returns itself, and a lane entity looks up the enchantment at its
		/// lane on its own team.
		/// </summary>
		public override ISEntity Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SCreature creature;
			if ((creature = entity as SCreature) != null)
			{
				return context.sgame.GetPlayer(creature.GetPlayerIdx(context.sgame)).Team.GetEnchantmentFromLane(creature.Lane);
			}

			SLaneEnchantment lenchantment;
			if ((lenchantment = entity as SLaneEnchantment) != null)
			{
				return lenchantment;
			}

			SLaneEntity lentity;
			if ((lentity = entity as SLaneEntity) != null)
			{
				STeam team = context.sgame.GetTeam((byte)lentity.TeamIndex);
				return team.GetEnchantmentFromLane(lentity.ISEntity.Lane);
			}

			// Null input returns null without a warning; only unsupported non-null types are
			// flagged.
			XDebug.Verify(entity == null, "Failed to get lane enchantment of {0}", entity);
			return null;
		}
	}

	[Preserve]
	internal class EvalPropertyController : EvalUnaryBase<ISEntity, ISEntity>
	{
		public override TriggerSet TriggerFlags => new TriggerSet(Trigger.PropertyChanged);

		public override TargetFlagSet TargetFlags => Subexpression.TargetFlags;

		private EvalPropertyController() : base(null)
		{

		}

		public EvalPropertyController(IEval<ISEntity> subexpression) : base(subexpression)
		{

		}

		/// <summary>
		/// A player is its own controller. Any other non-null entity resolves to the player at its
		/// player index, and null gives null.
		/// </summary>
		public override ISEntity Evaluate(ref SActivationContext context)
		{
			ISEntity entity = Subexpression.Evaluate(ref context);

			SPlayer splayer;
			if ((splayer = entity as SPlayer) != null)
			{
				return splayer;
			}

			return entity != null ? context.sgame.GetPlayer(entity.GetPlayerIdx(context.sgame)) : null;
		}
	}
}

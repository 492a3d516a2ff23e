/*
 * Tracks a path or power card in play for one player as a game entity, together with the energy
 * and the once-per-turn action that its activated abilities spend. The constructor and Clone
 * register the relic with the SGame under its IID. BeginPlayPhase and EndPlayPhase fire the turn
 * triggers, reset or clear the action and drop expired abilities. Every ability change goes
 * through the card's ability set and then onAddOrRemoveAbilities, which queues a view refresh and
 * schedules the abilities-changed handling. Presentation code copies values into locals before
 * queuing work, because the queued lambdas run later. After loading, the relic is restored in two
 * passes, and Checksum and Print hash the same fields in the same order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using BrisaTec.Util;
using static BrisaTec.Util.Json;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The relic owns one SCard; most queries such as player index, team, tags and abilities are
	/// answered by that card rather than stored here.
	/// </summary>
	[Serializable]
	public class SRelic : SEntity, ISEntity, IJsonSerializeReceiver
	{
		// presentation parameters
		[NonSerialized, OmitFromChecksum]
		private SGame sgame;

		/// <summary>
		/// Only iid, scard, hasAction and energy go to JSON; sgame is not serialized and is set
		/// again in OnAfterJsonDeserialize1Self.
		/// </summary>
		[SerializeToJson]
		private IID iid;
		[SerializeToJson]
		private SCard scard;

		/// <summary>
		/// True at the start of the owner's play phase, false after that phase ends or after an
		/// ability whose cost takes the action is paid.
		/// </summary>
		[SerializeToJson]
		private bool hasAction = true;

		/// <summary>
		/// Starts at the card data's Energy in the constructor and goes down only through
		/// PayAbilityCost; the public Energy setter writes it with no range check.
		/// </summary>
		[SerializeToJson]
		private int energy;

		#region Properties

		public override ISEntity ISEntity
		{
			get { return this; }
		}

		public IID Iid
		{
			get { return iid; }
			private set { iid = value; }
		}

		/// <summary>
		/// Unlike Name and ToString, this and LocalizedName read SCard directly, so they need a
		/// card to be present.
		/// </summary>
		public new string Desc
		{
			get { return $"{SCard.Name} [{Iid}]"; }
		}

		public SGame SGame
		{
			get { return sgame; }
		}

		/// <summary>
		/// The owner is not stored on the relic; it is looked up through the card each time.
		/// </summary>
		public int GetPlayerIdx(SGame sgame)
		{
			return SCard.GetPlayerIdx(sgame);
		}

		public int GetTeamIndex(SGame sgame)
		{
			return SCard.GetTeamIndex(sgame);
		}

		public bool HasCard
		{
			get { return scard != null; }
		}
		public SCard SCard
		{
			get { return scard; }
		}

		public GUID CardGuid
		{
			get
			{
				return SCard.CardGuid;
			}
		}

		public CardData CardData
		{
			get { return SCard.CardData; }
		}
		public SAbilities Abilities
		{
			get { return SCard.Abilities; }
		}

		public bool HasEffectFlag(CardEffectFlagSet flags)
		{
			return ISEntityExtensions.HasEffectFlag(this, flags);
		}

		/// <summary>
		/// A relic belongs to no lane, so -1 is returned for every relic.
		/// </summary>
		public int Lane
		{
			get { return -1; }
		}

		/// <summary>
		/// Only a card of type Path counts as a Path target; any other card type, and a relic with
		/// no card, is treated as a Power.
		/// </summary>
		public ActionTarget.Type ActionTargetType
		{
			get
			{
				if(scard == null || scard.CardData.type != CardType.Path)
					return ActionTarget.Type.Power;
				return ActionTarget.Type.Path;
			}
		}

		public ActionTarget BuildActionTarget()
		{
			return ActionTarget.BuildRelic(this);
		}

		public void OnAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context)
		{
			onAddOrRemoveAbilities(ref context);
		}


		public int Energy
		{
			get { return energy; }
			set { energy = value; }
		}

		public bool HasAction
		{
			get { return hasAction; }
		}

		/// <summary>
		/// Returns null rather than an empty set when there is no card.
		/// </summary>
		public HashSet<string> Tags
		{
			get
			{
				if(scard == null)
					return null;
				return scard.Tags;
			}
		}

		public string Name
		{
			get
			{
				if(!HasCard)
					return "no card";
				return scard.CardData.name;
			}
		}

		public string LocalizedName
		{
			get { return Localization.Get(SCard.Name); }
		}
		#endregion Properties
		#region Constructors
		/// <summary>
		/// Used by Clone, which sets the fields itself and must neither draw a new IID nor call
		/// AddEntity.
		/// </summary>
		private SRelic()
		{

		}

		/// <summary>
		/// Draws a fresh IID, takes the starting energy from the card data, registers the relic
		/// with the game and reveals its card to every player.
		/// </summary>
		public SRelic(SGame sgame, SCard scard)
		{
			this.sgame = sgame;
			this.scard = scard;
			Iid = sgame.GenerateIID();
			energy = scard.CardData.Energy;
			
			sgame.AddEntity(Iid, this);
			scard.RevealAll(sgame);
		}

		/// <summary>
		/// The clone keeps the same IID so that references into the cloned game still find it. It
		/// registers through AddEntityClone only when a game is given, and it returns null if the
		/// card cannot be cloned.
		/// </summary>
		public SRelic Clone(SGame sgame)
		{
			SCard newScard = scard.Clone(sgame);
			if(!XDebug.Verify(newScard != null, ParamGuard.Null))
				return null;

			SRelic newPath = new SRelic();
			newPath.sgame = sgame;
			newPath.iid = iid;
			newPath.scard = newScard;
			newPath.hasAction = hasAction;
			newPath.energy = energy;

			if(sgame != null)
				sgame.AddEntityClone(iid, newPath);
			return newPath;
		}
		#endregion Constructors

		#region Presentation

        public void Present(SGame sgame, Presentation presentation)
        {
			if(!XDebug.Verify(presentation.IsActive && SCard != null, ParamGuard.Null))
				return;

			// Snapshot of the relic's current state; the lambda below runs when the presentation
			// plays it, by which time the simulation may have moved on.
			IID rid = Iid;
			int playerIndex = GetPlayerIdx(sgame);
			IID cardIid = SCard.Iid;
			CardData cardData = SCard.CardData;
			int energy = Energy;
			CardFlags flags = SCard.Flags;
			SAbilities sabilities = Abilities.Clone();
			presentation.Sequence(rid, 0, () => {
				Player player = GameController.GetPlayer(playerIndex);
				
				PathCard card = PathCard.Instantiate();
				
				if(XDebug.Verify(player != null && card != null, ParamGuard.Null))
				{
					card.Init(cardIid, cardData, playerIndex, cardFlags:flags, relic:true);
					card.SetState(CardState.InPlay);
					card.Setup();
					card.SetActive(false);

					// A Path card goes to the player's PathObject; every other type is shown on
					// the player's PowerObject.
					if(cardData.type == CardType.Path)
					{
						PathObject obj = player.Path;
						if(XDebug.Verify(obj != null, ParamGuard.Null))
						{
							// Four-player games anchor the tooltip on the 2v2 target instead of
							// the regular one.
							obj.Init(player, rid, card, SceneSingleton<GameController>.Instance.IsFourPlayer ? player.PathCardTooltipTarget2v2 : player.PathCardTooltipTarget);
							obj.UpdateEnergy(energy);
						}
					}
					else
					{
						PowerObject obj = player.Power;
						if(XDebug.Verify(obj != null, ParamGuard.Null))
						{
							obj.Init(player, rid, card, SceneSingleton<GameController>.Instance.IsFourPlayer ? player.PathCardTooltipTarget2v2 : player.PathCardTooltipTarget);
							obj.UpdateEnergy(energy);
						}
					}
					// Applies the ability snapshot taken above, so the view matches the relic's
					// abilities at the moment of queuing.
					card.OverwriteAbilities(sabilities);
				}
			});
		}
        #endregion Presentation
 
		/// <summary>
		/// On the owner's turn this restores the action, updates the view and fires BeginPlayPhase;
		/// otherwise it fires BeginOpponentPlayPhase. On both turns it then removes abilities
		/// flagged ExpiresAtBeginningOfTurn and returns whether any were removed.
		/// </summary>
		public bool BeginPlayPhase(SGame sgame, bool isCurrentTurn)
		{
			if(isCurrentTurn)
			{
				hasAction = true;

				if(sgame.IsPresentation)
				{
					using(Presentation presentation = new Presentation("Relic.BeginPlayPhase"))
					{
						IID iid = Iid;
						// Captured as a local so the queued view update shows the value set just
						// above.
						bool hasAction = this.hasAction;
						presentation.Sequence(iid, 0, () => {
							MonoBehaviour behaviour = SceneSingleton<GameController>.Instance.GetObject<MonoBehaviour>(iid);
							if(XDebug.Verify(behaviour != null, ParamGuard.Null))
							{
								RelicObject relicObject = behaviour as RelicObject;
								if(relicObject != null)
									relicObject.UpdateHasAction(hasAction);
							}
						});
					}
				}

				SAbilities.TriggerAbilities(new SActivationContext(sgame, this, Trigger.BeginPlayPhase, this, null));
			}
			else
			{
				SAbilities.TriggerAbilities(new SActivationContext(sgame, this, Trigger.BeginOpponentPlayPhase, this, null));
			}

			SActivationContext activationContext = new SActivationContext(sgame, this, Trigger.DealCombatDamageToPlayer, this, null);
			return RemoveExpiredAbilities(ref activationContext, SCardAbility.Flags.ExpiresAtBeginningOfTurn);
		}

		/// <summary>
		/// The EndPlayPhase abilities fire while the relic still has its action; the action is
		/// cleared only after they have run.
		/// </summary>
		public void EndPlayPhase(SGame sgame, bool wasCurrentTurn)
		{
			if(wasCurrentTurn)
			{
				SAbilities.TriggerAbilities(new SActivationContext(sgame, this, Trigger.EndPlayPhase, this, null));
				hasAction = false;

				if(sgame.IsPresentation)
				{
					using(Presentation presentation = new Presentation("Relic.EndPlayPhase"))
					{
						IID iid = Iid;
						bool hasAction = this.hasAction;
						presentation.Sequence(iid, 0, () => {
							MonoBehaviour behaviour = SceneSingleton<GameController>.Instance.GetObject<MonoBehaviour>(iid);
							if(XDebug.Verify(behaviour != null, ParamGuard.Null))
							{
								RelicObject relicObject = behaviour as RelicObject;
								if(relicObject != null)
									relicObject.UpdateHasAction(hasAction);
							}
						});
					}
				}
			}
			else
			{
				SAbilities.TriggerAbilities(new SActivationContext(sgame, this, Trigger.EndOpponentPlayPhase, this, null));
			}

			// The context carries both end triggers, so the removal runs under the same set
			// whether or not it was the owner's turn.
			SActivationContext activationContext = new SActivationContext(sgame, this, new TriggerSet(Trigger.EndPlayPhase, Trigger.EndOpponentPlayPhase), this, null);
			RemoveExpiredAbilities(ref activationContext, SCardAbility.Flags.ExpiresAtEndOfTurn);
		}

		/// <summary>
		/// When the card removes nothing, the method returns false and no view refresh or change
		/// notification happens.
		/// </summary>
		public bool RemoveExpiredAbilities(ref SActivationContext activationContext, SCardAbility.Flags mask, ISEntity source)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			if(!scard.RemoveExpiredAbilities(ref context, mask, source))
				return false;
			OnAddOrRemoveAbilities(ref context);
			return true;
		}

		/// <summary>
		/// Removes the flagged abilities with no particular source, passing NullSEntity.Instance.
		/// </summary>
		public bool RemoveExpiredAbilities(ref SActivationContext context, SCardAbility.Flags mask)
		{
			return RemoveExpiredAbilities(ref context, mask, NullSEntity.Instance);
		}
		
		/// <summary>
		/// Uses the first ability with an Activate trigger. The result is its clear mana cost plus
		/// the ManaCastingCostClear modifier, never below 0: a cost of 3 with a modifier of -1
		/// gives 2, and with a modifier of -5 gives 0. An ability with no cost returns 0 while
		/// still reporting its printed cost in the out value. With no Activate ability, both values
		/// are 0.
		/// </summary>
		public int CastingCostClear(SGame sgame, out int unmodifiedCastingCost)
		{
			unmodifiedCastingCost = 0;
			int bonusCostMod = Abilities.GetCachedValue(CardData, CardEffect.EffectCache.ManaCastingCostClear);
			foreach(SCardAbility ability in Abilities.GetAbilities(CardData))
			{
				if(ability.Data.triggerFlags.HasTrigger(Trigger.Activate))
				{
					unmodifiedCastingCost = ability.GetManaCost(ManaType.Clear);
					if(!ability.HasCost)
						return 0;
					return XMath.Max(unmodifiedCastingCost + bonusCostMod, 0);
				}
			}
			return 0;
		}

		/// <summary>
		/// False on any turn but the owner's; otherwise true as soon as one Activate ability passes
		/// CanActivateAbility.
		/// </summary>
		public bool CanActivateAnyAbilities(SGame sgame)
		{
			if(!sgame.IsPlayersTurn(GetPlayerIdx(sgame)))
				return false;

			SAbilities sabilities = Abilities;
			foreach(SCardAbility ability in sabilities.GetAbilities(CardData))
			{
				if(ability.Data.triggerFlags.HasTrigger(Trigger.Activate) && CanActivateAbility(sgame, ability))
					return true;
			}
			return false;
		}

		/// <summary>
		/// An ability counts as used when its usedOnTurn equals the game's current turn; off the
		/// owner's turn this always returns false.
		/// </summary>
		public bool HasUsedAbilityThisTurn(SGame sgame)
		{
			if(!sgame.IsPlayersTurn(GetPlayerIdx(sgame)))
				return false;

			foreach(SCardAbility ability in Abilities.GetAbilities(CardData))
			{
				if(ability.Data.triggerFlags.HasTrigger(Trigger.Activate) && ability.usedOnTurn == sgame.Turn)
					return true;
			}
			return false;
		}

		/// <summary>
		/// The checks run from cheapest to costliest: owner's turn, ability alive, Activate
		/// trigger, the relic's energy and action, the player's side of the cost, the once-per-turn
		/// limit, the existence of graveyard targets, and then the activation condition. Any single
		/// check that fails refuses the activation.
		/// </summary>
		public bool CanActivateAbility(SGame sgame, SCardAbility ability)
		{
			if(!sgame.IsPlayersTurn(GetPlayerIdx(sgame)))
				return false;
			if(!ability.IsAlive)
				return false;
			if(!ability.IsTriggered(Trigger.Activate))
				return false;
			if(!CanPayAbilityCost(ability))
				return false;

			SPlayer splayer = sgame.GetPlayer(GetPlayerIdx(sgame));
			if(!splayer.CanPayAbilityCost(this, ability))
				return false;
			if(ability.OncePerTurn && ability.usedOnTurn == sgame.Turn)
				return false;
			// An ability that targets the graveyard can only be activated when at least one valid
			// graveyard target exists.
			if(ability.Data.targetFlags.HasAnyFlags(TargetFlagPreset.CardsInGraveyard | TargetFlag.InGraveyard))
			{
				if(!ability.HasGraveyardTargets(sgame, this, Trigger.Activate))
					return false;
			}
			if(ability.Data.activationConditionEval != null)
			{
				SActivationContext context = new SActivationContext(sgame, this);
				// The condition is evaluated with the relic as the context; a result of 0 means
				// false.
				if(ability.Data.activationConditionEval.Evaluate(ref context) == 0L)
					return false;
			}
			
			return true;
		}

		public bool IsTriggeredOnTarget(SGame sgame, ISEntity target, Trigger trigger)
		{
			return scard.IsTriggeredOnTarget(sgame, target, trigger);
		}

		/// <summary>
		/// A null cost can always be paid. The energy cost must not exceed the current energy: a
		/// cost of 2 passes with 2 energy but fails with 1. An action cost also needs HasAction.
		/// </summary>
		public bool CanPayAbilityCost(SCardAbility ability)
		{
			if(ability.Cost == null)
				return true;

			if(ability.Cost.costEnergy > Energy)
				return false;

			if(ability.Cost.costAction && !HasAction)
				return false;
			
			return true;
		}
		
		/// <summary>
		/// Spends only the relic's own energy and action. When the cost cannot be paid it returns
		/// false and changes nothing; a null cost returns true and changes nothing.
		/// </summary>
		public bool PayAbilityCost(SCardAbility ability, Presentation presentation)
		{
			if(ability.Cost == null)
				return true;
			if(!CanPayAbilityCost(ability))
				return false;

			if(ability.Cost.costEnergy > Energy)
				return false;

			energy -= ability.Cost.costEnergy;

			if(ability.Cost.costAction)
				hasAction = false;

			if(presentation.IsActive)
			{
				// The values after payment are copied so the view shows this payment even if later
				// changes happen before the sequence plays.
				bool hasAction = HasAction;
				int energy = Energy;
				presentation.Sequence(Iid, PresentationChannel.Property, 0.0f, 0.2f, () => {
					RelicObject view = SceneSingleton<GameController>.Instance.GetObject<RelicObject>(Iid);
					if(XDebug.Verify(view != null, ParamGuard.Null))
					{
						view.UpdateEnergy(energy);
						view.UpdateHasAction(hasAction);
					}
				});
			}
			return true;
		}

		#region Abilities
		/// <summary>
		/// The view refresh and the change notification happen only when the card's ability set
		/// reports that the ability was added.
		/// </summary>
		public bool AddAbility(SCardAbility ability, ref AddOrRemoveAbilityContext context)
		{
			if(scard.abilities.AddAbility(CardData, ability, ref context))
			{
				OnAddOrRemoveAbilities(ref context);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Performs a soft removal matched by ability data and source IID; the refresh happens only
		/// when something was actually removed.
		/// </summary>
		public bool RemoveAbility(ref SActivationContext activationContext, CardAbilityData abilityData, IID sourceIid)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			if(scard.abilities.RemoveAbilitySoft(CardData, abilityData, sourceIid, ref context))
			{
				OnAddOrRemoveAbilities(ref context);
				return true;
			}
			return false;
		}

		public void SuppressSourcedAbilities(ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			if(scard.abilities.SuppressSourcedAbilities(this, source, abilityGuids, ref context))
				onAddOrRemoveAbilities(ref context);
		}

		public void UnsuppressSourcedAbilities(ref SActivationContext activationContext, IID source, HashSet<GUID> abilityGuids)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			if(scard.abilities.UnsuppressSourcedAbilities(this, source, abilityGuids, ref context))
				onAddOrRemoveAbilities(ref context);
		}



		public void RemoveSourcedAbilities(ref SActivationContext activationContext, IID source,
			HashSet<GUID> abilityGuids
			)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			// Sets the relic itself as the actor in the context before the sourced abilities are
			// removed.
			context.ActivationContext.sactor = this;
			if(scard.abilities.RemoveSourcedAbilities(this, source, abilityGuids, ref context))
				onAddOrRemoveAbilities(ref context);
		}

		public void UpdateConditionalAbilities(ref SActivationContext activationContext)
		{
			AddOrRemoveAbilityContext context = new AddOrRemoveAbilityContext(ref activationContext, this);
			if(scard.abilities.UpdateConditionalAbilities(this, ref context))
				onAddOrRemoveAbilities(ref context);
		}

		/// <summary>
		/// The view refresh is queued only in a presentation game. It works on a clone of the
		/// abilities and uses TryGetObject, so a missing view is skipped silently. The
		/// abilities-changed scheduling runs in every game.
		/// </summary>
		private void onAddOrRemoveAbilities(ref AddOrRemoveAbilityContext context)
		{
			if(context.ActivationContext.sgame.IsPresentation)
			{
				using(Presentation presentation = new Presentation("Player.OnAddOrRemoveAbilities"))
				{
					IID iid = Iid;
					SAbilities abilities = Abilities.Clone();
					presentation.Sequence(Iid, PresentationChannel.Property, 0.0f, () => {
						RelicObject view = SceneSingleton<GameController>.Instance.TryGetObject<RelicObject>(iid);
						if(view != null)
							view.OverwriteAbilities(abilities);
					});
				}
			}
			SAbilities.TryScheduleOnAbilitiesChanged(ref context, this);
		}


		public SCardAbility[] GetAbilities()
		{
			return Abilities.GetAbilities(CardData);
		}

		/// <summary>
		/// Filters lazily: each ability is tested only as the caller enumerates the results.
		/// </summary>
		public IEnumerable<SCardAbility> GetAbilitiesTriggeredOnTargets(SActivationContext context)
		{
			foreach(var ability in GetAbilities())
			{
				if(ability.IsTriggeredOnTarget(context))
					yield return ability;
			}
		}
		#endregion Abilities

		#region Serialization
		private static int fieldCount = Extensions.GetFieldCount(typeof(SRelic));

		public void OnBeforeJsonSerialize(OptionFlags flags)
		{

		}

		public void OnAfterJsonDeserialize(OptionFlags flags)
		{

		}

		/// <summary>
		/// Loading pass one. It refuses an IID that is already registered, a controller that
		/// differs from the owning player, a missing card or a card that fails its own pass. Only
		/// when all of these pass does it set sgame and restore the entity; on any failure the
		/// relic is left unregistered.
		/// </summary>
		public bool OnAfterJsonDeserialize1Self(SGame sgame, SPlayer splayer)
		{
			if(!XDebug.Verify(sgame.GetEntity<SEntity>(Iid) == null, "Game state deserialization relic Iid duplication", ParamGuard.Null))
				return false;
			if(!XDebug.Verify(GetPlayerIdx(sgame) == splayer.Index, "Game state deserialization relic controller mismatch", ParamGuard.Null))
				return false;

			if(!XDebug.Verify(scard != null, "Game state deserialization relic null scard", ParamGuard.Null))
				return false;
			// The card is restored as revealed to all players, matching the RevealAll call in the
			// constructor.
			if(!scard.OnAfterJsonDeserialize1Self(sgame, this, sgame.AllPlayersRevealedFlags, sgame.AllPlayersRevealedFlags))
				return false;

			this.sgame = sgame;
			sgame.RestoreEntity(Iid, this);
			return true;
		}

		public bool OnAfterJsonDeserialize2Post(SGame sgame, SPlayer splayer)
		{
			if(!scard.OnAfterJsonDeserialize2Post(sgame, this))
				return false;
			return true;
		}

		/// <summary>
		/// Chains CRC32 over the IID (unless IgnoreIid is set), then the card, then energy, then
		/// hasAction added as 1.0f or 0.0f. Print must add the same values in the same order to
		/// give the same result.
		/// </summary>
		public uint Checksum(uint cur, ChecksumFlags checksumFlags)
		{
			uint checksum = cur;
			if((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
				checksum = CRC32.Add((uint)Iid, checksum);
			checksum = scard.Checksum(checksum, checksumFlags);
			checksum = CRC32.Add((uint)energy, checksum);
			checksum = CRC32.Add(hasAction ? 1.0f : 0.0f, checksum);
			
			return checksum;
		}

		public uint Print(StringBuilder strb, uint cur, ChecksumFlags checksumFlags)
		{
			uint checksum = cur;
			if((checksumFlags & ChecksumFlags.IgnoreIid) == 0)
				checksum = CRC32.Add((uint)Iid, checksum);
			// Each line printed shows the value and the running checksum after it is added,
			// following the same chain as Checksum.
			checksum = scard.Print(strb, checksum, checksumFlags);
			strb.AppendFormat("energy: {0} [{1:x}]\n", energy, checksum = CRC32.Add((uint)energy, checksum));
			strb.AppendFormat("hasAction: {0} [{1:x}]\n", hasAction, checksum = CRC32.Add(hasAction ? 1.0f : 0.0f, checksum));
			return checksum;
		}
		#endregion

		/// <summary>
		/// Falls back to "UnknownRelic" and GUID.Invalid when there is no card, so it can be used
		/// while the relic is only partly set up.
		/// </summary>
		public override string ToString()
		{
			string cardName = "UnknownRelic";
			GUID cardGuid = GUID.Invalid;
			if(scard != null)
			{
				cardName = scard.Name;
				cardGuid = scard.CardGuid;
			}
			return string.Format("SRelic({0}[{1}])@{2}", cardName, cardGuid, iid);
		}
	}
}

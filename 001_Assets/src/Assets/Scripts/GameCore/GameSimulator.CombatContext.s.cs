/*
 * Removes abilities from simulation actors, describes combat in one attack, and ends the match.
 * RemoveAbility casts the actor in the context to the type its target kind names and passes the
 * removal on to that type. PlayerInit copies one player's ids, setup and library state into a
 * single value. CombatContext pairs the attacker with one defender entry per lane, fires the
 * pre-combat triggers, and works out the attack values to display. EndGame fires the scenario
 * events, marks the game over, and in presentation mode schedules a retry or the end-of-game
 * screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Ccg;
using BrisaTec.Util;
using Object = System.Object;

namespace BrisaTec.Ccg
{
	public partial class GameSimulator
	{
		/// <summary>
		/// Returns null on success and an error message otherwise; it does not throw. The context
		/// is passed by ref so the actor's own RemoveAbility can change it.
		/// </summary>
		public static string RemoveAbility(ref SActivationContext context, CardAbilityData abilityData, IID sourceIid)
		{
			if (!BrisaTec.XDebug.Verify(context.sactor != null))
			{
				return "RemoveAbility() - null actor";
			}

			// In each case the actor's runtime type must match its ActionTargetType; if the cast
			// fails, Verify reports it and nothing is removed. SCard takes its arguments in a
			// different order from the other actor types.
			switch (context.sactor.ActionTargetType)
			{
				case ActionTarget.Type.Card:
				{
					SCard card;
					if (!BrisaTec.XDebug.Verify((card = context.sactor as SCard) != null))
					{
						return "RemoveAbility() - error casting actor as card";
					}
					card.RemoveAbility(abilityData, sourceIid, ref context);
				}
				break;
				case ActionTarget.Type.Creature:
				{
					SCreature creature;
					if (!BrisaTec.XDebug.Verify((creature = context.sactor as SCreature) != null))
					{
						return "RemoveAbility() - error casting actor as creature";
					}
					creature.RemoveAbility(ref context, abilityData, sourceIid);
				}
				break;
				case ActionTarget.Type.LaneEnchantment:
				{
					SLaneEnchantment enchantment;
					if (!BrisaTec.XDebug.Verify((enchantment = context.sactor as SLaneEnchantment) != null))
					{
						return "RemoveAbility() - error casting actor as enchantment";
					}
					enchantment.RemoveAbility(ref context, abilityData, sourceIid);
				}
				break;
				case ActionTarget.Type.Player:
				{
					SPlayer player;
					if (!BrisaTec.XDebug.Verify((player = context.sactor as SPlayer) != null))
					{
						return "RemoveAbility() - error casting actor as player";
					}
					player.RemoveAbility(ref context, abilityData, sourceIid);
				}
				break;
				case ActionTarget.Type.PlayerModifier:
				{
					SPlayerModifier playerModifier;
					if (!BrisaTec.XDebug.Verify((playerModifier = context.sactor as SPlayerModifier) != null))
					{
						return "RemoveAbility() - error casting actor as SPlayerModifier";
					}
					playerModifier.RemoveAbility(ref context, abilityData, sourceIid);
				}
				break;
				// Both Path and Power actors are handled as SRelic.
				case ActionTarget.Type.Path:
				case ActionTarget.Type.Power:
				{
					SRelic relic;
					if (!BrisaTec.XDebug.Verify((relic = context.sactor as SRelic) != null))
					{
						return "RemoveAbility() - error casting actor as srelic";
					}
					relic.RemoveAbility(ref context, abilityData, sourceIid);
				}
				break;
				default:
					// Any other target type is reported by name, and nothing is removed.
					return string.Format("Unhandled remove ability from ActionTargetType: {0}", context.sactor.ActionTargetType);
			}
			return null;
		}

		private struct PlayerInit
		{
			public PlayerInit(int index, SPlayer splayer, DBID localController)
			{
				playerIndex = index;
				iid = splayer.Iid;
				// Slot 0's Iid is taken as the start of the modifier slots, so the player needs at
				// least one slot.
				playerModifierSlotStartIid = splayer.GetPlayerModifierSlot(0).Iid;
				libraryIid = splayer.Library.Iid;
				graveyardIid = splayer.Graveyard.Iid;
				setupData = splayer.SetupData;
				isAi = splayer.IsAi;
				isLocal = splayer.IsLocal(localController);
				libraryCount = splayer.library.Count;
				libraryCardList = splayer.library.GetCardTrackerList();
				// This reads setupData, which must already be assigned on the line above.
				deckCardList = setupData.deck;
				curHealth = splayer.CurHealth;
			}

			public int playerIndex;
			public IID iid;
			public IID playerModifierSlotStartIid;
			public IID libraryIid;
			public IID graveyardIid;
			public PlayerSetup setupData;
			public bool isAi;
			public bool isLocal;
			public int libraryCount;
			public List<SLibCard> libraryCardList;
			public CardList deckCardList;
			public int curHealth;
		}

		public partial struct CombatContext
		{
			/// <summary>
			/// Builds defenders in the same order as laneIndexes, with one entry per index. Each
			/// lane's defending player is resolved from the attacker's player index, and the lane's
			/// creature may be null. The struct constructor must set every field, so the health and
			/// damage counters start at zero. attackerLaneIndex is -1 when there is no attacker.
			/// </summary>
			public CombatContext(SGame sgame, SPlayer attackingPlayer, SCreature attacker, STeam defendingTeam, int primaryLaneIndex, List<int> laneIndexes)
			{
				this.sgame = sgame;
				this.attackingPlayer = attackingPlayer;
				this.attacker = attacker;
				this.defendingTeam = defendingTeam;

				defendingTeamPrimaryPlayer = sgame.GetPlayer(defendingTeam.PrimaryPlayerIndex);
				this.primaryLaneIndex = primaryLaneIndex;
				defenders = new DefenderContext[laneIndexes.Count];
				for (int i = 0; i < laneIndexes.Count; i++)
				{
					var defendingPlayer = sgame.GetPlayer(STeam.GetDefendingPlayer(sgame, attackingPlayer.Index, laneIndexes[i]));
					defenders[i] = new DefenderContext(defendingPlayer, defendingTeam.GetCreatureFromLane(laneIndexes[i]), laneIndexes[i]);
				}

				attackerBaseHealth = 0;
				attackerTemporaryHealth = 0;
				attackingPlayerHealth = 0;
				defendingPlayerHealth = 0;

				overrunDamage = 0;
				damageReduced = 0;

				attackerLaneIndex = attacker != null ? attacker.lane : -1;

				PresentationAttack = 0;
				PresentationAttackModifier = 0;
			}

			/// <summary>
			/// lookup is passed by ref so the dictionary can be created on first use and the caller
			/// sees it. Zero values add no entry. Example: adding 3 and then 4 under index 2 gives
			/// 7.
			/// </summary>
			private void accumulateDefendingPlayerStat(ref Dictionary<int, int> lookup, int index, int value)
			{
				if (value == 0)
				{
					return;
				}

				if (lookup == null)
				{
					lookup = new Dictionary<int, int>();
				}
				if (!lookup.ContainsKey(index))
				{
					lookup.Add(index, value);
				}
				else
				{
					lookup[index] += value;
				}
			}

			/// <summary>
			/// For a lane with a creature, the attacker's PreCombatAttack fires before the
			/// defender's PreCombatDefend. For an empty lane, the defending player and both lanes
			/// are the target. This dereferences attacker, so it expects a non-null attacker.
			/// </summary>
			public void ResolvePreCombatAttack()
			{
				foreach (var defender in defenders)
				{
					if (defender.Defender != null)
					{
						SAbilities.TriggerAbilities(new SActivationContext(
							sgame,
							attacker,
							Trigger.PreCombatAttack,
							defender.Defender));
						SAbilities.TriggerAbilities(new SActivationContext(
							sgame,
							defender.Defender,
							Trigger.PreCombatDefend,
							attacker));
					}
					else
					{
						SAbilities.TriggerAbilities(new SActivationContext(
							sgame,
							attacker,
							Trigger.PreCombatAttack,
							defender.DefendingPlayer,
							attacker.Lane,
							defender.LaneIndex));

					}
				}
				// The queued triggers are processed once, after every lane has queued its own.
				GameSimulator.ProcessTriggerQueue(sgame, false);
			}

			/// <summary>
			/// The attacker's modifier is its focus on the primary lane, plus Slayer once if any
			/// defender is alive. The break stops Slayer from counting twice. Example: focus 1,
			/// Slayer 2 and two living defenders give 3. If the attacker is dead or null, its
			/// values are left unchanged.
			/// </summary>
			public void CalculatePresentationAtackBuffs()
			{
				int attackerLane = -1;
				if (attacker != null && attacker.IsAlive)
				{
					attackerLane = attacker.Lane;
					PresentationAttack = attacker.Attack;
					PresentationAttackModifier = 0;

					PresentationAttackModifier += GetFocus(attacker, primaryLaneIndex);
					for (int i = 0; i < defenders.Length; i++)
					{
						var defender = defenders[i].Defender;
						if (defender != null && defender.IsAlive)
						{
							PresentationAttackModifier += attacker.GetCachedValue(CardEffect.EffectCache.Slayer);
							break;
						}
					}
				}

				// Each defender's focus is taken against attackerLane, which stays -1 when the
				// attacker is dead or null. Dead or empty lanes keep their earlier values.
				if (defenders != null)
				{
					for (int i = 0; i < defenders.Length; i++)
					{
						var defender = defenders[i].Defender;
						if (defender != null && defender.IsAlive)
						{
							defenders[i].PresentationAttack = defender.Attack;
							defenders[i].PresentationAttackModifier = GetFocus(defender, attackerLane);
							defenders[i].PresentationAttackModifier += defender.GetCachedValue(CardEffect.EffectCache.Slayer);
						}
					}
				}
			}
			public SGame sgame;
			public SPlayer attackingPlayer;
			public SCreature attacker;
			public STeam defendingTeam;
			public SPlayer defendingTeamPrimaryPlayer;

			public int overrunDamage;
			public int attackerBaseHealth;
			public int attackerTemporaryHealth;
			public int attackingPlayerHealth;
			public int defendingPlayerHealth;
			public int damageReduced;
			public int primaryLaneIndex;

			public DefenderContext[] defenders;

			private int attackerLaneIndex;

			/// <summary>
			/// CalculatePresentationAtackBuffs fills in these values for the attacker.
			/// </summary>
			public int PresentationAttack;
			public int PresentationAttackModifier;
		}

		public static void EndGame(SGame sgame, bool isLocalUIAction)
		{
			using (var presentation = Presentation.Build(sgame, "GameSimulator.EndGame"))
			{
				// WinMatch fires once for each player marked as a winner.
				foreach (SPlayer player in sgame.players)
				{
					if (player.IsWinner)
					{
						ScenarioScript.FireEvent(GameScriptContext.WinMatch(sgame, player, presentation));
					}
				}

				ScenarioScript.FireEvent(GameScriptContext.EndGame(sgame, presentation));

				// The phase is set to GameOver before closeOpenPhases runs.
				sgame.GamePhase = GamePhaseT.GameOver;
				closeOpenPhases(sgame, isLocalUIAction);

				if (sgame.IsPresentation)
				{
					// A retry happens only in puzzle matches. For other match types, Verify
					// reports it and the normal end-of-game path runs instead.
					if (sgame.Retry && XDebug.Verify(sgame.MatchType == MatchType.Puzzle))
					{
						presentation.Sequence(IID.Invalid, 1.2f, () =>
						{
							if (!ModalStates.Instance.IsActive(ModalState.GameEnd))
							{
								SceneSingleton<GameController>.Instance.Retry();
							}
						});
						// The return skips the OnEndGame callback.
						return;
					}

					// This is -1 if no player is a winner.
					int winnerIndex = sgame.players.FindIndex(p => p.IsWinner);
					presentation.Sequence(IID.Invalid, 2f, () =>
					{
						// The callback runs later, so it checks the modal again and does nothing
						// if the GameEnd modal is already active by then.
						if (!ModalStates.Instance.IsActive(ModalState.GameEnd))
						{
							SceneSingleton<GameController>.Instance.OnEndGame(winnerIndex);
						}
					});
				}
			}
		}
	}
}

/*
 * Scripted tutorial opponent that follows a fixed four-round plan built around four specific cards
 * identified by guid. Each of those rounds first burns a card when a burn is available. After
 * that, round 1 summons StrigoiPup into lane 3, and round 2 attacks with the creature in lane 3 or
 * else summons a blocker or casts Ignition at the opponent. Rounds 3 and 4 try to summon a blocker
 * and then to attack. TrySummonBlocker picks a card and a lane next to an opposing creature, and
 * TryAttackNoLurkerBlocker prefers creature targets that isCreatureThreateningLurker does not flag
 * before it turns to the opponent directly. When a step finds nothing, the turn is ended; later
 * rounds, or an inactive tutorial, give GameAction.Invalid.
 */
using UnityEngine;
using System;
using System.Linq;

using UDebug = UnityEngine.Debug;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
    public class AIStoryTutorial02 : ScriptAI
    {
        private bool tutorialActive;
        /// <summary>
        /// Fixed card identities that the script looks for in hand and on the board; they are used
        /// only in equality checks.
        /// </summary>
        static readonly GUID StrigoiPupCardGuid = new GUID(501535519090742263UL);
        static readonly GUID HellionCardGuid = new GUID(822085162858791767UL);
        static readonly GUID IgnitionCardGuid = new GUID(343709281869802715UL);
        static readonly GUID ScruffyVampireCardGuid = new GUID(602516263119843307UL);

        /// <summary>
        /// The lane that round 1 summons into and that round 2 reads back to find its attacker.
        /// </summary>
        const int summonLaneIndex = 3;
        const int summonLaneIndex2 = 4;

        public AIStoryTutorial02(AIData aiData, SGame sgame, int playerIndex, ulong rngseed) : base(aiData, sgame, playerIndex, rngseed)
        {
            tutorialActive = TutorialController.IsActive();
        }

        protected override GameAction Think(SGame sgame)
        {
            var splayer = sgame.GetPlayer(PlayerIndex);
            var steam = splayer.Team;
            var oppIndex = sgame.GetOppositePlayerIndex(PlayerIndex);
            var opponent = sgame.GetPlayer(oppIndex);
            var oteam = opponent.Team;

            // Round number is Turn divided by the player count, plus one; with two players, Turn 2
            // and 3 are round 2.
            int turn = sgame.Turn / sgame.players.Count + 1;

            if (XDebug.Verify(splayer != null) && XDebug.Verify(opponent != null) && tutorialActive)
            {
                switch (turn)
                {
                    case 1:
                        // Burning takes priority in round 1, so the summon branch is reached only
                        // on a call where no burn is available.
                        if(splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid == HellionCardGuid;
                            });
                            if(XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        else if (splayer.mana[(int)Element.Blood] > 0)
                        {
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid == StrigoiPupCardGuid;
                            });
                            if (XDebug.Verify(card != null))
                            {
                                // The lane is fixed at summonLaneIndex; if that lane cannot take
                                // the card, the turn is ended instead.
                                int lane = summonLaneIndex;
                                if(XDebug.Verify(splayer.CanSummonInLane(card, lane)))
                                {
                                    return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                                }
                            }
                        }
                        return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                    case 2:
                        {
                            if (splayer.IsBurnActionAvailable)
                            {
                                var card = splayer.hand.Find((SCard c) => {
                                    return c.CardGuid == HellionCardGuid;
                                });
                                if (XDebug.Verify(card != null))
                                {
                                    return GameAction.BuildBurn(card);
                                }
                            }
                            // Looks for the creature summoned into summonLaneIndex in round 1; if
                            // that lane is empty or its creature cannot attack, the Blood-mana
                            // branch below is tried instead.
                            var creature = steam.GetCreatureFromLane(summonLaneIndex);
                            // ActingPlayer on the shared game is set to this player before
                            // CanAttack is queried; each CanAttack call in this class comes after
                            // such an assignment.
                            sgame.ActingPlayer = PlayerIndex;
                            if (creature != null && creature.CanAttack(sgame))
                            {
                                // Targets are searched in the same lane, then the lane to the
                                // left, then the lane to the right; from lane 3 that is 3, 2, 4.
                                // If none of them holds a creature, the attack goes at the
                                // opponent through the attacker's own lane.
                                var oppCreature = oteam.GetCreatureFromLane(creature.lane);
                                if (oppCreature == null)
                                {
                                    oppCreature = oteam.GetCreatureFromLane(creature.lane - 1);
                                }
                                if (oppCreature == null)
                                {
                                    oppCreature = oteam.GetCreatureFromLane(creature.lane + 1);
                                }
                                if (oppCreature != null)
                                {
                                    return GameAction.BuildAttack(creature, ActionTarget.BuildCreature(oppCreature));
                                }
                                else
                                {
                                    return GameAction.BuildAttack(creature, ActionTarget.BuildPlayer(opponent, creature.lane));
                                }
                            }
                            else if (splayer.mana[(int)Element.Blood] > 0)
                            {
                                // If the opponent has any creature, a blocker is tried, limited to
                                // the three named cards; if the opponent has none, Ignition is
                                // cast at the opponent when it is in hand. If either attempt
                                // fails, the turn is ended.
                                var opponentCreature = opponent.Lanes.Creatures.FirstOrDefault();
                                if(opponentCreature != null)
                                {
                                    GameAction action = TrySummonBlocker(splayer, opponent, false);
                                    if(action != GameAction.Invalid)
                                    {
                                        return action;
                                    }
                                }
                                else
                                {
                                    var card = splayer.hand.Find((SCard c) => {
                                        return c.CardGuid == IgnitionCardGuid;
                                    });
                                    if (card != null)
                                    {
                                        return GameAction.BuildCastSpell(card, opponent.BuildActionTarget());
                                    }
                                }
                            }
                            return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                        }
                    case 3:
                        {
                            if (splayer.IsBurnActionAvailable)
                            {
                                var card = splayer.hand.Find((SCard c) => {
                                    return c.CardGuid == HellionCardGuid;
                                });
                                if (XDebug.Verify(card != null))
                                {
                                    return GameAction.BuildBurn(card);
                                }
                            }
                            // Rounds 3 and 4 accept any affordable creature as a fallback blocker,
                            // and they attack only when no blocker can be summoned.
                            GameAction blockerAction = TrySummonBlocker(splayer, opponent, true);
                            if (blockerAction != GameAction.Invalid)
                            {
                                return blockerAction;
                            }
                            GameAction attackAction = TryAttackNoLurkerBlocker(sgame, splayer, opponent);
                            if(attackAction != GameAction.Invalid)
                            {
                                return attackAction;
                            }
                            return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                        }
                    case 4:
                        {
                            if (splayer.IsBurnActionAvailable)
                            {
                                var card = splayer.hand.Find((SCard c) => {
                                    // Round 4 burns the first card in hand that is not
                                    // ScruffyVampire, so that card stays available for a summon.
                                    return c.CardGuid != ScruffyVampireCardGuid;
                                });
                                if (XDebug.Verify(card != null))
                                {
                                    return GameAction.BuildBurn(card);
                                }
                            }
                            GameAction blockerAction = TrySummonBlocker(splayer, opponent, true);
                            if (blockerAction != GameAction.Invalid)
                            {
                                return blockerAction;
                            }
                            GameAction attackAction = TryAttackNoLurkerBlocker(sgame, splayer, opponent);
                            if (attackAction != GameAction.Invalid)
                            {
                                return attackAction;
                            }
                            return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                        }
                }
            }

            return GameAction.Invalid;
        }

        /// <summary>
        /// Returns true when the given creature gets a Lurking result from ThreatensLane against
        /// any creature of the opposing player. When it is called with an opponent's creature, it
        /// checks that creature against this AI's own creatures.
        /// </summary>
        private bool isCreatureThreateningLurker(SGame sgame, SCreature screature)
        {
            var oppPlayer = sgame.GetOppositePlayer(screature.GetPlayerIdx(sgame));

            foreach (var creature in oppPlayer.Lanes.Creatures)
            {
                var threatResult = screature.ThreatensLane(sgame, creature.TeamIndex, creature.Lane);
                if(threatResult == ThreatenResult.Lurking)
                {
                    return true;
                }
            }

            return false;
        }

        private GameAction TryAttackNoLurkerBlocker(SGame sgame, SPlayer splayer, SPlayer opponent)
        {
            // ActingPlayer is set here and again on each iteration before CanAttack; the second
            // loop below does not set it and uses the value left by this pass.
            sgame.ActingPlayer = splayer.Index;
            var lanes = splayer.Lanes;
            // First pass: for each of this player's creatures that can attack, the first opposing
            // creature it can reach through CanAttackLane that isCreatureThreateningLurker does
            // not flag becomes the target.
            foreach (var creature in lanes.Creatures)
            {
                sgame.ActingPlayer = splayer.Index;
                if(creature != null && creature.CanAttack(sgame))
                {
                    foreach (var oppCreature in opponent.Lanes.Creatures)
                    {
                        if(creature.CanAttackLane(sgame, oppCreature.GetTeamIndex(sgame), oppCreature.lane) && !isCreatureThreateningLurker(sgame, oppCreature))
                        {
                            return GameAction.BuildAttack(creature, ActionTarget.BuildCreature(oppCreature));
                        }
                    }
                }
            }

            // Second pass, reached only when no creature target qualified: the first attacker that
            // can hit the opponent through its own lane attacks the player.
            foreach (var creature in splayer.Lanes.Creatures)
            {
                if (creature != null && creature.CanAttack(sgame))
                {
                    if(creature.CanAttackPlayerThroughLane(sgame, opponent.TeamIndex, creature.lane))
                    {
                        return GameAction.BuildAttack(creature, ActionTarget.BuildPlayer(opponent, creature.lane));
                    }
                }
            }

            return GameAction.Invalid;
        }

        /// <summary>
        /// Cards are chosen in the order StrigoiPup, Hellion, ScruffyVampire, each only if it is in
        /// hand and no copy is already on this player's board. If none of them applies and
        /// allowAnyCreature is set, the first creature card in hand whose casting cost can be paid
        /// is used. Only that fallback checks the cost; the three named cards need only Blood mana
        /// above zero.
        /// </summary>
        private GameAction TrySummonBlocker(SPlayer splayer, SPlayer opponent, bool allowAnyCreature)
        {
            if (splayer.mana[(int)Element.Blood] > 0)
            {
                SCard card = null;

                bool foundPup = splayer.Lanes.Creatures.Count(creature => (creature.CardGuid == StrigoiPupCardGuid)) > 0;
                if (card == null && !foundPup)
                {
                    card = splayer.hand.Find((SCard c) => {
                        return c.CardGuid == StrigoiPupCardGuid;
                    });
                }

                bool foundHellion = splayer.Lanes.Creatures.Count(creature => (creature.CardGuid == HellionCardGuid)) > 0;
                if (card == null && !foundHellion)
                {
                    card = splayer.hand.Find((SCard c) => {
                        return c.CardGuid == HellionCardGuid;
                    });
                }

                bool foundVampire = splayer.Lanes.Creatures.Count(creature => (creature.CardGuid == ScruffyVampireCardGuid)) > 0;
                if (card == null && !foundVampire)
                {
                    card = splayer.hand.Find((SCard c) => {
                        return c.CardGuid == ScruffyVampireCardGuid;
                    });
                }

                if (card == null && allowAnyCreature)
                {
                    card = splayer.hand.Find((SCard c) => {
                        return c.CardData.type == CardType.Creature && splayer.CanPayCastingCost(c);
                    });
                }

                if(card != null)
                {
                    // The opponent's creatures are walked in order: for each one, the creature's
                    // lane is tried, then the lane to its left, then the lane to its right. For
                    // example, an opposing creature in lane 2 gives 2, then 1, then 3, and if none
                    // fits, the next opposing creature is tried.
                    foreach (SCreature creature in opponent.Lanes.Creatures)
                    {
                        int lane = creature.Lane;
                        if(!splayer.CanSummonInLane(card, lane))
                        {
                            lane = creature.Lane - 1;
                            if(!splayer.CanSummonInLane(card, lane))
                            {
                                // The right-hand lane is not checked here; the test below decides
                                // whether it is used.
                                lane = creature.Lane + 1;
                            }
                        }
                        if (splayer.CanSummonInLane(card, lane))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                        }
                    }
                }
            }
            // Reached with no Blood mana, no suitable card, no opposing creatures, or no free lane
            // next to any of them.
            return GameAction.Invalid;
        }
    }
}

/*
 * Scripted opponent for a tutorial match that returns one game action per call, chosen by the turn
 * number. Think fetches both players and teams, then on turn 0 burns or summons its first hand
 * card, on turn 2 burns or sends its lane 0 creature straight at the opponent, and on turn 4
 * either teaches blocking after taking damage or burns while lane 0 is empty. Most branches fall
 * back to ending the turn at the Ready stage, while other turns, failed checks and the turn 4
 * break yield GameAction.Invalid.
 */
using UnityEngine;

using UDebug = UnityEngine.Debug;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
    public class AITutorial01 : ScriptAI
    {
        public AITutorial01(AIData aiData, SGame sgame, int playerIndex, ulong rngseed) : base(aiData, sgame, playerIndex, rngseed)
        {
        }

        protected override GameAction Think(SGame sgame)
        {
            var splayer = sgame.GetPlayer(PlayerIndex);
            var steam = splayer.Team;
            var oppIndex = sgame.GetOppositePlayerIndex(PlayerIndex);
            var opponent = sgame.GetPlayer(oppIndex);
            var oteam = opponent.Team;

            if(XDebug.Verify(splayer != null) && XDebug.Verify(opponent != null))
            {
                switch (sgame.turn)
                {
                    case 0:
                        // Burning takes priority over summoning; both paths use only the card at
                        // hand index 0.
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.GetCardInHand(0);
                            if(XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        else if (splayer.mana[(int)Element.Blood] > 0)
                        {
                            // A summon is tried only while Blood mana is above zero, and only into
                            // lane 0.
                            var card = splayer.GetCardInHand(0);
                            int lane = 0;
                            if(XDebug.Verify(splayer.CanSummonInLane(card, lane)))
                            {
                                return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                            }
                        }
                        return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                    case 2:
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.GetCardInHand(0);
                            if(XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        else
                        {
                            var creature = steam.GetCreatureFromLane(0);
                            // ActingPlayer on the shared game state is set before CanAttack
                            // receives sgame, and it stays set after Think returns.
                            sgame.ActingPlayer = PlayerIndex;
                            if (creature != null && creature.CanAttack(sgame))
                            {
                                var oppCreature = oteam.GetCreatureFromLane(0);
                                // The opponent's lanes 0 and 1 are checked in turn; a direct
                                // attack on the opponent happens only when both are empty,
                                // otherwise the turn ends.
                                if (oppCreature == null)
                                {
                                    oppCreature = oteam.GetCreatureFromLane(1);
                                }
                                if (oppCreature == null)
                                {
                                    return GameAction.BuildAttack(creature, ActionTarget.BuildPlayer(opponent, 0));
                                }
                            }
                        }
                        return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                    case 4:
                        // Any loss of health below the starting value switches this turn to the
                        // blocking lesson, ahead of the lane 0 check.
                        if(splayer.CurHealth < splayer.InitialHealth)
                        {
                            return TeachBlocking(splayer, opponent);
                        }
                        else if(steam.GetCreatureFromLane(0) == null)
                        {
                            if (splayer.IsBurnActionAvailable)
                            {
                                var card = splayer.GetCardInHand(0);
                                if (XDebug.Verify(card != null))
                                {
                                    return GameAction.BuildBurn(card);
                                }
                            }
                            return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                        }
                        // Reached when health is full and lane 0 already holds a creature, so
                        // Think returns GameAction.Invalid.
                        break;
                }
            }
            return GameAction.Invalid;
        }
       
        /// <summary>
        /// Summons the first hand card opposite an enemy creature, scanning lanes from 0 upward and
        /// taking the first lane that is both occupied by the opponent and legal for this summon;
        /// for example, with an enemy only in lane 1, lane 1 is used if CanSummonInLane allows it.
        /// </summary>
        private GameAction TeachBlocking(SPlayer splayer, SPlayer opponent)
        {
            int cardIDIndex = 0;
            if(splayer.HandCount > 0)
            {
                var card = splayer.GetCardInHand(cardIDIndex);
                var steam = opponent.Team;
                // The lane count comes from the opponent's team, even though the variable is named
                // steam.
                for(int lane = 0; lane < steam.lanes.Count; ++lane)
                {
                    var creature = steam.GetCreatureFromLane(lane);
                    if (creature != null && splayer.CanSummonInLane(card, lane))
                    {
                        return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                    }
                }
            }
            // An empty hand, or no occupied and legal lane, ends the turn instead.
            return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
        }

    }//AITutorial01
}

/*
 * Scripted tutorial opponent that plays fixed moves in its first two rounds. Each Think call
 * returns one action. In round 1 it burns the first card in hand if a burn is available and
 * otherwise ends the turn. In round 2 it burns again, or, with Blood mana, summons the first card
 * in hand opposite an opposing creature. In any other round, or when the tutorial was not active
 * at construction, it returns GameAction.Invalid.
 */
using UnityEngine;

using UDebug = UnityEngine.Debug;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
    public class AIStoryTutorial01 : ScriptAI
    {
        private bool tutorialActive;

        public AIStoryTutorial01(AIData aiData, SGame sgame, int playerIndex, ulong rngseed) : base(aiData, sgame, playerIndex, rngseed)
        {
            // Read only once, here, so a tutorial that starts or stops later does not change what
            // this AI does.
            tutorialActive = TutorialController.IsActive();
        }

        protected override GameAction Think(SGame sgame)
        {
            var splayer = sgame.GetPlayer(PlayerIndex);
            var steam = splayer.Team;
            var oppIndex = sgame.GetOppositePlayerIndex(PlayerIndex);
            var opponent = sgame.GetPlayer(oppIndex);
            var oteam = opponent.Team;

            // Converts the game's turn count into a round number; with two players, Turn 0 and 1
            // give round 1, and Turn 2 and 3 give round 2.
            int turn = sgame.Turn / sgame.players.Count + 1;

            if (XDebug.Verify(splayer != null) && XDebug.Verify(opponent != null) && tutorialActive)
            {
                switch (turn)
                {
                    case 1:
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.GetCardInHand(0);
                            if (XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                    case 2:
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.GetCardInHand(0);
                            if (XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        else if (splayer.mana[(int)Element.Blood] > 0)
                        {
                            var card = splayer.GetCardInHand(0);
                            // Lane 3 is used when the opponent has no creatures; otherwise the
                            // loop takes the lane of the first opposing creature and stops.
                            int lane = 3;
                            foreach (SCreature creature in opponent.Lanes.Creatures)
                            {
                                lane = creature.lane;
                                break;
                            }
                            if (XDebug.Verify(splayer.CanSummonInLane(card, lane)))
                            {
                                return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                            }
                        }
                        return GameAction.BuildEndTurn(splayer, EndTurnStage.Ready);
                }
            }
            return GameAction.Invalid;
        }
    }
}

/*
 * Scripted tutorial opponent for three rounds that keeps StoneMother in hand and then tries to put
 * it on the board. Rounds 1 and 2 only burn a card other than StoneMother. Round 3 burns the same
 * way when it can and otherwise calls TrySummonBlocker. When nothing is chosen, and in every other
 * round, Think returns GameAction.Invalid; this script builds no end-turn action.
 */
using UnityEngine;
using System;
using System.Linq;

using UDebug = UnityEngine.Debug;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
    public class AIStoryTutorial03 : ScriptAI
    {
        private bool tutorialActive;
        static readonly GUID StoneMotherCardGuid = new GUID(807180978756029077UL);

        public AIStoryTutorial03(AIData aiData, SGame sgame, int playerIndex, ulong rngseed) : base(aiData, sgame, playerIndex, rngseed)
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

            // Round number is Turn divided by the player count, plus one; with two players, Turn 4
            // and 5 are round 3.
            int turn = sgame.Turn / sgame.players.Count + 1;

            if (XDebug.Verify(splayer != null) && XDebug.Verify(opponent != null) && tutorialActive)
            {
                switch (turn)
                {
                    case 1:
                        if (splayer.IsBurnActionAvailable)
                        {
                            // Takes the first card in hand that is not StoneMother; if every card
                            // in hand is StoneMother, nothing is burned and Invalid is returned.
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid != StoneMotherCardGuid;
                            });
                            if (XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        return GameAction.Invalid;
                    case 2:
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid != StoneMotherCardGuid;
                            });
                            if (XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        return GameAction.Invalid;
                    case 3:
                        {
                            if (splayer.IsBurnActionAvailable)
                            {
                                var card = splayer.hand.Find((SCard c) => {
                                    return c.CardGuid != StoneMotherCardGuid;
                                });
                                if (XDebug.Verify(card != null))
                                {
                                    return GameAction.BuildBurn(card);
                                }
                            }
                            // The summon is tried only once the burn is used up or unavailable.
                            GameAction blockerAction = TrySummonBlocker(splayer, opponent);
                            if (blockerAction != GameAction.Invalid)
                            {
                                return blockerAction;
                            }
                            return GameAction.Invalid;
                        }
                }
            }

            return GameAction.Invalid;
        }
        /// <summary>
        /// Summons StoneMother only when it is in hand, no copy is already on this player's board,
        /// and Blood mana is above zero; no check of the casting cost is made.
        /// </summary>
        private GameAction TrySummonBlocker(SPlayer splayer, SPlayer opponent)
        {
            if (splayer.mana[(int)Element.Blood] > 0)
            {
                SCard card = null;

                bool foundMother = splayer.Lanes.Creatures.Count(creature => (creature.CardGuid == StoneMotherCardGuid)) > 0;
                if (card == null && !foundMother)
                {
                    card = splayer.hand.Find((SCard c) => {
                        return c.CardGuid == StoneMotherCardGuid;
                    });
                }

                if (card != null)
                {
                    // First pass: for each opposing creature in order, the first open lane among
                    // its own lane, the lane to its left and the lane to its right. For example,
                    // an opposing creature in lane 4 tries 4, then 3, then 5.
                    foreach (SCreature creature in opponent.Lanes.Creatures)
                    {
                        if (splayer.CanSummonInLane(card, creature.Lane))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, creature.Lane);
                        }
                        else if (splayer.CanSummonInLane(card, creature.Lane - 1))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, creature.Lane - 1);
                        }
                        else if (splayer.CanSummonInLane(card, creature.Lane + 1))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, creature.Lane + 1);
                        }
                    }
                    // Second pass, used when no opposing creature had an open lane next to it:
                    // StoneMother goes to the left of one of this player's creatures, or else to
                    // its right. If there are no creatures on either side, the method returns
                    // Invalid.
                    foreach (SCreature creature in splayer.Lanes.Creatures)
                    {
                        if (splayer.CanSummonInLane(card, creature.Lane - 1))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, creature.Lane - 1);
                        }
                        else if (splayer.CanSummonInLane(card, creature.Lane + 1))
                        {
                            return GameAction.BuildSummon(card, splayer.TeamIndex, creature.Lane + 1);
                        }
                    }
                }
            }
            return GameAction.Invalid;
        }
    }
}

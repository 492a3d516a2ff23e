/*
 * Scripted tutorial opponent with a plan for round 1 only. On each call it burns a card other than
 * FrekiScout while a burn is available. Then it attacks with the creature in lane 3 if that
 * creature can attack, and otherwise summons FrekiScout into lane 3 when Blood mana is above zero.
 * Anything else, including every later round and an inactive tutorial, returns GameAction.Invalid.
 */
using UnityEngine;

using UDebug = UnityEngine.Debug;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
    public class AIStoryTutorial04 : ScriptAI
    {
        private bool tutorialActive;
        static readonly GUID FrekiScoutCardGuid = new GUID(551509847956179085UL);
        /// <summary>
        /// The lane that FrekiScout is summoned into and that is later read back to find the
        /// attacker.
        /// </summary>
        private const int FrekiScoutLaneIndex = 3;

        public AIStoryTutorial04(AIData aiData, SGame sgame, int playerIndex, ulong rngseed) : base(aiData, sgame, playerIndex, rngseed)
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

            int turn = sgame.Turn / sgame.players.Count + 1;

            if (XDebug.Verify(splayer != null) && XDebug.Verify(opponent != null) && tutorialActive)
            {
                switch (turn)
                {
                    case 1:
                        if (splayer.IsBurnActionAvailable)
                        {
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid != FrekiScoutCardGuid;
                            });
                            if (XDebug.Verify(card != null))
                            {
                                return GameAction.BuildBurn(card);
                            }
                        }
                        // Once a creature in lane 3 can attack, later calls attack with it instead
                        // of summoning.
                        var creature = steam.GetCreatureFromLane(FrekiScoutLaneIndex);
                        // ActingPlayer on the shared game is set to this player before CanAttack
                        // is queried.
                        sgame.ActingPlayer = PlayerIndex;
                        if (creature != null && creature.CanAttack(sgame))
                        {
                            // Targets are searched in lane 3, then lane 2, then lane 4; if none of
                            // these lanes is occupied, the attack goes at the opponent through
                            // lane 3.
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
                            // If FrekiScout is not in hand, or lane 3 cannot take it, the Verify
                            // checks fail and Invalid is returned.
                            var card = splayer.hand.Find((SCard c) => {
                                return c.CardGuid == FrekiScoutCardGuid;
                            });
                            if (XDebug.Verify(card != null))
                            {
                                int lane = FrekiScoutLaneIndex;
                                if (XDebug.Verify(splayer.CanSummonInLane(card, lane)))
                                {
                                    return GameAction.BuildSummon(card, splayer.TeamIndex, lane);
                                }
                            }
                        }
                        return GameAction.Invalid;
                }
            }

            return GameAction.Invalid;
        }
    }
}

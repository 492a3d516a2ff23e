/*
 * Finds the first burned card in the current player's library and moves it to index Count() - 1.
 * This runs immediately on the game state, without a presentation sequence.
 */
using System.Linq;

namespace BrisaTec.Ccg
{
    class GameScriptActionTutorialBurntCardShuffle : IGameScriptAction
    {
        public void Execute(ref GameScriptContext context)
        {
            // Move the burnt card to the bottom of the library

            var player = context.SGame.GetPlayer(context.SGame.CurrentPlayerIdx);
            if (XDebug.Verify(player != null))
            {
                // Only the first burned card moves; any others stay where they are.
                var burntCardIdx = player.library.FindIndex(libcard => libcard.BurnState == BurnState.Burned);
                if (XDebug.Verify(burntCardIdx >= 0))
                {
                    // For example, in a five-card library with the burned card at index 1, the
                    // card moves to index 4.
                    player.library.MoveCardAt(burntCardIdx, player.library.Count() - 1);
                }
            }
        }

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }
    }
}

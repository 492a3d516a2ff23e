/*
 * Queues an emote on the evaluated player's emote presentation channel, showing localized text.
 * Initialize turns the Player expression into a player evaluator. Execute looks up the text,
 * resolves the player once to get its IID for the sequence, and hands Presentation.Sequence a
 * delegate. When that delegate runs it picks one of four Emote overloads based on
 * ExplicitShowFadeSec and EmoteFontSize.
 */
using UnityEngine;

namespace BrisaTec.Ccg
{
    public class GameScriptActionEmote : IGameScriptAction
    {
        public string Player;
        public string LocalizationKey;
        public bool ExplicitShowFadeSec;
        public float EmoteShowSec;
        public float EmoteFadeSec;
        public float EmoteFontSize;              // 0 --> unspecified use default

        private IEval<Player> PlayerEval;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // If parsing fails, PlayerEval stays null and Execute stops at its first check.
            if (GameScriptEval.ParseOrLog(Player, out IEval<ISEntity> playerSEntityEval))
                PlayerEval = new EvalSEntityToEntity<Player>(playerSEntityEval);
        }

        public void Execute(ref GameScriptContext context)
        {
            if (XDebug.Verify(PlayerEval != null))
            {
                // The text is looked up now, not inside the delegate, so a missing key is caught
                // before anything is queued.
                var localizedText = Localization.Get(LocalizationKey);
                if (XDebug.Verify(localizedText != null))
                {
                    var contextCopy = context; // IMPORTANT: Sequence will capture a copy of the context
                    var player = GameScriptEval.Evaluate(PlayerEval, ref contextCopy);
                    // If the player cannot be resolved yet, the default IID is used for the
                    // sequence slot.
                    var iid = default(IID);
                    if (player != null)
                        iid = player.Iid;

                    // The slot is EmoteShowSec + EmoteFadeSec long even when ExplicitShowFadeSec
                    // is false; for example, 2 and 0.5 reserve 2.5 seconds.
                    context.Presentation.Sequence(iid, PresentationChannel.Emote, begin: 0.0f, length: (EmoteShowSec + EmoteFadeSec), delegate ()
                    {
                        // Only a player that was null at queue time is evaluated again, using the
                        // context copy.
                        if (player == null)
                            player = GameScriptEval.Evaluate(PlayerEval, ref contextCopy); // Re-evaluate the player in case it was destroyed and recreated

                        if (XDebug.Verify(player != null))
                        {
                            // Font sizes close enough to zero for Mathf.Approximately count as
                            // unspecified. Explicit times with size 18 take the full overload with
                            // white text; explicit times with size 0 keep the default size; no
                            // explicit times with size 18 keep the default timing.
                            if (ExplicitShowFadeSec && !Mathf.Approximately(EmoteFontSize, 0.0f))
                                player.Emote(localizedText, EmoteShowSec, EmoteFadeSec, EmoteFontSize, Color.white);
                            else if (ExplicitShowFadeSec && Mathf.Approximately(EmoteFontSize, 0.0f))
                                player.EmoteSpecificTime(localizedText, EmoteShowSec, EmoteFadeSec);
                            else if (!ExplicitShowFadeSec && !Mathf.Approximately(EmoteFontSize, 0.0f))
                                player.EmoteSpecificSize(localizedText, EmoteFontSize);
                            else
                                player.Emote(localizedText);
                        }
                    });
                }
            }
        }
        #endregion
    }
}

/*
 * Runs another trigger of the scenario script, found by name, inside a fresh presentation. Execute
 * finds the trigger and caches it on the first call. While the current presentation is active, it
 * queues a delegate that builds its own Presentation and a sub-context sharing the caller's
 * key-value store. That delegate then runs the target trigger.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptActionExecuteTrigger : IGameScriptAction
    {
        public string TriggerName;

        /// <summary>
        /// Holds the first trigger whose Name matches. It stays null after a failed lookup, so the
        /// search runs again on the next Execute.
        /// </summary>
        private GameScriptTrigger CachedTrigger;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (XDebug.Verify(!string.IsNullOrEmpty(TriggerName)))
            {
                var script = context.SGame.ScenarioScript;
                if (XDebug.Verify(script != null))
                {
                    if (CachedTrigger == null)
                    {
                        // Names are compared with ordinal equality, and the first match wins when
                        // names repeat.
                        foreach (var trigger in script.Triggers)
                        {
                            if (trigger.Name == TriggerName)
                            {
                                CachedTrigger = trigger;
                                break;
                            }
                        }
                        XDebug.Verify(CachedTrigger != null, "Failed to find trigger named: {0}", TriggerName);
                    }

                    if (CachedTrigger != null && context.Presentation.IsActive)
                    {
                        // These are copied to locals because a ref parameter such as context
                        // cannot be captured by the delegate.
                        var sgame = context.SGame;
                        var keyValueStore = context.KeyValueStore;

                        context.Presentation.Sequence(default, begin: 0.0f, delegate ()
                        {
                            // The using block disposes the nested presentation as soon as the
                            // trigger has run.
                            using (var presentation = Presentation.Build(sgame, $"ExecuteTrigger.{TriggerName}"))
                            {
                                var subContext = GameScriptContext.None(sgame, presentation);
                                // Sharing the store lets variables set by the nested trigger reach
                                // the calling script, and the other way round.
                                subContext.KeyValueStore = keyValueStore;

                                script.TryExecuteTrigger(CachedTrigger, ref subContext);
                            }
                        });
                    }
                }
            }
        }
        #endregion
    }
}

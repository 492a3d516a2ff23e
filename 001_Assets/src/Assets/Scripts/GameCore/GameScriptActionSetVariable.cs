/*
 * Stores Value under Variable in the context's key-value store right away, outside any
 * presentation sequence. When the context has no store, it silently does nothing.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptActionSetVariable : IGameScriptAction
    {
        public string Variable;
        public object Value;

        #region IGameScriptAction
        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.KeyValueStore != null)
            {
                if (XDebug.Verify(!string.IsNullOrEmpty(Variable)))
                    context.KeyValueStore[Variable] = Value;
            }
        }
        #endregion
    }
}

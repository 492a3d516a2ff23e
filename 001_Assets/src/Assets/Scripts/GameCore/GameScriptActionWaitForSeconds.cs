/*
 * Passes Seconds to the presentation's IncrementCurrentTime, but only while the presentation is
 * active; otherwise it does nothing.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptActionWaitForSeconds : IGameScriptAction
    {
        public float Seconds;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.Presentation.IsActive)
                context.Presentation.IncrementCurrentTime(Seconds);
        }
        #endregion
    }
}

/*
 * Passes the fixed CurrentTime to the presentation's SetCurrentTime, but only while the
 * presentation is active; otherwise it does nothing.
 */
namespace BrisaTec.Ccg
{
    public class GameScriptActionPresentationSetTime : IGameScriptAction
    {
        public float CurrentTime;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            if (context.Presentation.IsActive)
                context.Presentation.SetCurrentTime(CurrentTime);
        }
        #endregion
    }
}

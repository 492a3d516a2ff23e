/*
 * Plays the story sequence for the current mission and this action's trigger event. It looks the
 * sequence up in the world database's story data. The sequence is appended at the presentation's
 * last node end time, for the sequence's computed length. When the slot runs, the game's story
 * controller shows it.
 */
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
    public class GameScriptActionPlaySequence : IGameScriptAction
    {
        public StoryTriggerEvent Trigger;

        #region IGameScriptAction

        public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
        {
            // Empty
        }

        public void Execute(ref GameScriptContext context)
        {
            var missionGuid = context.SGame.GameSetup.MissionGuid;

            var trigger = Trigger;
            StorySequence sequence = null;
            // With an invalid mission GUID, no lookup is made; sequence stays null and the warning
            // below fires.
            if (missionGuid != GUID.Invalid)
                sequence = MTSingleton<WorldDatabase>.Instance.storydb.GetStorySequence(missionGuid, trigger);

            if (XDebug.VerifyWarn(sequence != null, "Missing story sequence for mission guid='{0}' trigger='{1}", missionGuid, trigger))
            {
                // Unlike the other actions, this one does not check Presentation.IsActive first.
                context.Presentation.Sequence(IID.Invalid, context.Presentation.GetLastNodeEndTime(), sequence.CalcSequenceLength(), delegate ()
                {
                    SceneSingleton<GameController>.Instance.StoryController.Show(missionGuid, trigger);
                });
            }
        }
        #endregion
    }
}

/*
 * Converts a gauntlet stage's saved "GameState" and "GameHistory" subobjects through steps 16, 19
 * and 26, each step capped at its own version. Results are checked only at step 26, where a
 * failure returns false.
 */
using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class GauntletStageVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            if (dataVersion < 16 && targetVersion >= 16)
            {
                // Only the game state changes at this step; the history is first converted at step
                // 19.
                VersionerUtil.ConvertSubobjectOptional(dataVersion, 16, data, "GameState", SGameVersioner.Convert);
                dataVersion = 16;
            }

            if (dataVersion < 19 && targetVersion >= 19)
            {
                VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "GameState", SGameVersioner.Convert);
                VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "GameHistory", GameHistoryVersioner.Convert);
                dataVersion = 19;
            }


            if (dataVersion < 26 && targetVersion >= 26)
            {
                // From v26 onward, a failed subobject conversion stops the whole stage conversion.
                bool isVerified = VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "GameState", SGameVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }

                isVerified = VersionerUtil.ConvertSubobjectOptional(dataVersion, 26, data, "GameHistory", GameHistoryVersioner.Convert);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 26;
            }
            return true;
        }
    }
}

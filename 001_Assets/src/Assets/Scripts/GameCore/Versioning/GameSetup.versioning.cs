/*
 * Upgrades a game setup dictionary in place, one version step at a time (19, then 29). Each step
 * applies convertPlayerSetup to the "players" list and then advances dataVersion, so the next step
 * sees the upgraded version. The per-player converter passes its "AIData" subobject to
 * convertAIData at step 19 and renames a key at step 29.
 */
using BrisaTec.Ccg;
using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class GameSetupVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            if (dataVersion < 19 && targetVersion >= 19)
            {
                // The step's own version, not targetVersion, is passed down. For example, data at
                // v10 with target 30 converts players to 19 here, running only their v19 block;
                // the call at the next step then runs only the rename.
                VersionerUtil.ConvertSubobjectList(dataVersion, 19, data, "players", convertPlayerSetup, isOptional: false);
                dataVersion = 19;
            }

            //v29: PlayerSetup.QueueGroupChallengerId -> PlayerSetup.MatchGroupId
            if (dataVersion < 29 && targetVersion >= 29)
            {
                VersionerUtil.ConvertSubobjectList(dataVersion, 29, data, "players", convertPlayerSetup, isOptional: false);
                dataVersion = 29;
            }
            return true;
        }

        private static bool convertPlayerSetup(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            if (dataVersion < 19 && targetVersion >= 19)
            {
                // Only the AI settings change at this step; convertAIData receives the same capped
                // target of 19.
                VersionerUtil.ConvertSubobjectOptional(dataVersion, 19, data, "AIData", convertAIData);
                dataVersion = 19;
            }

            //v29: PlayerSetup.QueueGroupChallengerId -> PlayerSetup.MatchGroupId
            if (dataVersion < 29 && targetVersion >= 29)
            {
                // Setups written before v29 store this value under QueueGroupChallengerId; this
                // carries it over to MatchGroupId.
                data.RenameOptional(oldKey: "QueueGroupChallengerId", newKey: "MatchGroupId");
                dataVersion = 29;
            }
            return true;
        }

        private static bool convertAIData(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            if (dataVersion < 19 && targetVersion >= 19)
            {
                // Removes the two opponent-card scoring keys from the AI data.
                data.TryDeleteKey("scorePerOpponentCardInHand");
                data.TryDeleteKey("scorePerOpponentCardInLane");
                dataVersion = 19;
            }

            return true;
        }
    }
}

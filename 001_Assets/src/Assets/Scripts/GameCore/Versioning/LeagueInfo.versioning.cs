using BrisaTec.Util.Versioner;
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class LeagueInfoVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            //AST Simplified Matching Tiers
            //M_LadderEntry.Prev
            if (dataVersion < 12 && targetVersion >= 12)
            {
                // This passes targetVersion rather than 12, so each ladder entry runs all of its
                // own steps up to the target in this one call, including the v19 Rank removal.
                VersionerUtil.ConvertSubobjectList(dataVersion, targetVersion, data, "Ladder", convertLadderEntry, isOptional: false);
                dataVersion = 12;
            }

            return true;
        }

        private static bool convertLadderEntry(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.

            //AST Simplified Matching Tiers
            //M_LadderEntry.Prev
            if (dataVersion < 12 && targetVersion >= 12)
            {
                // A missing Prev is not an error, but returning here also skips the v19 Rank step
                // below.
                if (!VersionerUtil.TryGetSubobject(data, "Prev", out int prev)) { return true; }
                // Negative values are clamped to 0, e.g. -3 becomes 0; zero and positive values
                // stay unchanged.
                if (prev < 0)
                {
                    data["Prev"] = 0;
                }
                dataVersion = 12;
            }

            //v19: tier removed. LeagueToTier() is static function anyway. player has enough data in it.
            if (dataVersion < 19 && targetVersion >= 19)
            {
                data.TryDeleteKey("Rank");
                dataVersion = 19;
            }

            return true;
        }
    }
}

/*
 * Upgrades a stored deck dictionary by deleting its LastUsed key at version 19, when dataVersion <
 * 19 <= targetVersion; null data or any other version range leaves it unchanged and returns true.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DbDeckVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    data.TryDeleteKey("LastUsed");
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

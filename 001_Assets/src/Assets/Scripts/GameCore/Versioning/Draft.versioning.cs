/*
 * Upgrades a saved draft to version 15 by setting Round to -1, replacing any existing Round value,
 * when dataVersion < 15 <= targetVersion; null data returns true unchanged.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DraftVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 15;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    data["Round"] = -1;
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

/*
 * Upgrades a stored deck list to version 19 by passing every value of its Decks dictionary to
 * convertEntry, which deletes the W, L and T keys from that deck. Both methods use the dataVersion
 * < break <= targetVersion gate and always return true.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DbDeckListVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    VersionerUtil.ConvertSubobjectDictionaryValues(dataVersion, versionToBreak, data, "Decks", convertEntry, true, false);
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }

        /// <summary>
        /// Receives one Decks value; the gate is checked again against the versions passed in for
        /// that entry.
        /// </summary>
        private static bool convertEntry(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    data.TryDeleteKey("W");
                    data.TryDeleteKey("L");
                    data.TryDeleteKey("T");
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

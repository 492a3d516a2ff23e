/*
 * Upgrades a deck list to version 19 by running DeckVersioner on each element of its Decks list,
 * so each deck's own steps up to 19 are applied in turn; null data returns true unchanged.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DeckListVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    VersionerUtil.ConvertSubobjectList(dataVersion, versionToBreak, data, "Decks", DeckVersioner.Convert, false);
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

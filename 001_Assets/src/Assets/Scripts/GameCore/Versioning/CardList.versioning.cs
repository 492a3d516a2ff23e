/*
 * Brings a card list and its entries to version 1 by renaming lower-case keys to capitalised ones.
 * CardListVersioner renames the list key and then passes each value under Cards to
 * CardInfoVersioner. Both use the dataVersion < break <= targetVersion gate; a false return means
 * a verified rename or entry conversion failed, and null data counts as success.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class CardListVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 1;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(data.Rename("cards", "Cards"))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobjectDictionaryValues(dataVersion, versionToBreak, data, "Cards", CardInfoVersioner.Convert, false, false))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
    public static class CardInfoVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 1;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(data.Rename("cardguid", "CardGuid"))
                        || !XDebug.Verify(data.Rename("count", "Count"))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

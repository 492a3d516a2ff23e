/*
 * Upgrades one saved deck through versions 1, 3, 4 and 19, each step gated by dataVersion < break
 * <= targetVersion and advancing dataVersion afterwards. The deck's cards move from its own top
 * level into a nested card list, it gains a generated Dbid, and the W, L and T keys are dropped; a
 * false return means a verified step failed.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DeckVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 1;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(data.Rename("name", "Name"))
                        || !XDebug.Verify(data.RenameOptional("playerModifiers", "PlayerModifiers"))
                        || !XDebug.Verify(data.Remove("flags"))
                        || !XDebug.Verify(CardListVersioner.Convert(dataVersion, versionToBreak, data))) {
                        return false;
                    }
                    // The renamed Cards dictionary is pulled out and wrapped, giving data Cards =
                    // { Cards = cards } so it has the card-list shape.
                    if (!XDebug.Verify(data.Remove("Cards", out Dictionary<string, object> cards))) {
                        return false;
                    }
                    var stash = new Dictionary<string, object>();
                    if (!XDebug.Verify(VersioningDictionaryExtensions.TryAdd(stash, "Cards", cards))) {
                        return false;
                    }
                    if (!XDebug.Verify(VersioningDictionaryExtensions.TryAdd(data, "Cards", stash))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
                versionToBreak = 3;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    // Id gets a newly generated deck DBID; the version-4 step then renames it to
                    // Dbid.
                    if (!XDebug.Verify(VersioningDictionaryExtensions.TryAdd(data, "Id", DBID.Generate(DBID.Class.Deck)))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobject(dataVersion, versionToBreak, data, "Cards", CardListVersioner.Convert))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
                versionToBreak = 4;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(data.Rename("Id", "Dbid"))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
                versionToBreak = 19;
                // These deletions are not verified, so decks without these keys still convert.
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

/*
 * Upgrades a saved arena-state dictionary in place, one version step at a time, by handing its
 * nested collection, deck and stage entries to their own versioners. ArenaStateVersioner owns the
 * Stages list and calls ArenaStageVersioner for each stage, which in turn converts that stage's
 * GameState and GameHistory. Each step runs only when dataVersion < break <= targetVersion and
 * then advances dataVersion, so the steps must stay in ascending order. A false return means a
 * verified step failed; null data counts as success.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class ArenaStateVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                // Example: data at 18 with target 26 runs this step and the next one; target 19
                // runs only this one; data already at 19 skips it.
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "Collection", CardListVersioner.Convert))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "Deck", DeckVersioner.Convert))) {
                        return false;
                    }
                    VersionerUtil.ConvertSubobjectListOptional(dataVersion, versionToBreak, data, "Stages", ArenaStageVersioner.Convert, false);
                    // Advancing here makes the version-26 step treat this data as 19, so the
                    // stages are handed 19 as their starting version.
                    dataVersion = versionToBreak;
                }
                versionToBreak = 26;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(VersionerUtil.ConvertSubobjectListOptional(dataVersion, versionToBreak, data, "Stages", ArenaStageVersioner.Convert, true))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
    public static class ArenaStageVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "GameState", SGameVersioner.Convert);
                    VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "GameHistory", GameHistoryVersioner.Convert);
                    dataVersion = versionToBreak;
                }
                versionToBreak = 26;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "GameState", SGameVersioner.Convert))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobjectOptional(dataVersion, versionToBreak, data, "GameHistory", GameHistoryVersioner.Convert))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

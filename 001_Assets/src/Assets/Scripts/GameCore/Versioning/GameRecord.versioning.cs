/*
 * Upgrades a saved game record by passing its GameState and History entries to SGameVersioner and
 * GameHistoryVersioner at the breaks 16, 19, 26 and 29, so the nested data moves up in the same
 * steps as the record. Each step runs when dataVersion < break <= targetVersion and advances
 * dataVersion; only the 26 and 29 steps check their conversions and can return false.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class GameRecordVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 16;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    // History is not touched at this step; it is first converted at 19.
                    VersionerUtil.ConvertSubobject(dataVersion, versionToBreak, data, "GameState", SGameVersioner.Convert);
                    dataVersion = versionToBreak;
                }
                versionToBreak = 19;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    // oldVersion keeps the version from before this step so both children are
                    // converted over the same range. Example: a record at 15 with target 29 takes
                    // GameState 15 to 16, 16 to 19, 19 to 26 and 26 to 29, and History 16 to 19
                    // and onward.
                    var oldVersion = dataVersion;
                    VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "GameState", SGameVersioner.Convert);
                    VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "History", GameHistoryVersioner.Convert);
                    dataVersion = versionToBreak;
                }
                versionToBreak = 26;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    var oldVersion = dataVersion;
                    if (!XDebug.Verify(VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "GameState", SGameVersioner.Convert))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "History", GameHistoryVersioner.Convert))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
                versionToBreak = 29;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    var oldVersion = dataVersion;
                    if (!XDebug.Verify(VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "GameState", SGameVersioner.Convert))
                        || !XDebug.Verify(VersionerUtil.ConvertSubobject(oldVersion, versionToBreak, data, "History", GameHistoryVersioner.Convert))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

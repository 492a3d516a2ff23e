/*
 * Upgrades a saved daily-mission collection in three steps: renaming Missions to DailyMissions at
 * 10, dropping repeated missions from the DailyMissions and BreadcrumbMissions lists at 28, and
 * deleting two timestamp keys at 33. Each step runs only when dataVersion < break <= targetVersion
 * and then advances dataVersion, so data at 5 with target 33 passes through all three in that
 * order.
 */
using System.Collections.Generic;
using BrisaTec.Util;
using BrisaTec.Util.Versioner;

namespace BrisaTec.Ccg {
    public static class DailyMissionCollectionVersioner {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data) {
            if (data != null) {
                var versionToBreak = 10;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (!XDebug.Verify(data.Rename("Missions", "DailyMissions"))) {
                        return false;
                    }
                    dataVersion = versionToBreak;
                }
                // Duplicates are found by the parsed Guid of each mission dictionary; the first
                // occurrence is kept and later ones are removed from the list itself. Example:
                // missions with guids A, B, A end as A, B.
                versionToBreak = 28;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    if (VersionerUtil.TryGetSubobject(data, "DailyMissions", out List<object> dailyMissions)) {
                        var uniqueMissions = new HashSet<GUID>();
                        // Iterating a copy lets entries be removed from the original list without
                        // invalidating the enumerator.
                        var missionsCopy = new List<object>(dailyMissions);
                        foreach (var obj in missionsCopy) {
                            // Entries that are not dictionaries stay in place unchecked.
                            if (obj is Dictionary<string, object> m) {
                                // A mission without a Guid string, or with one that does not
                                // parse, fails the whole conversion.
                                if (XDebug.Verify(VersionerUtil.TryGetSubobject(m, "Guid", out string guidString))
                                    && XDebug.Verify(GUID.TryParse(guidString, out var guid))) {
                                    // Add returns false only for a repeated guid, so the removal
                                    // is attempted only then; a failed removal returns false.
                                    if (uniqueMissions.Add(guid)
                                        || XDebug.Verify(dailyMissions.Remove(obj))) {
                                        continue;
                                    } else {
                                        return false;
                                    }
                                } else {
                                    return false;
                                }
                            }
                        }
                    }
                    // The same de-duplication runs separately here, so one guid may still appear
                    // once in each list.
                    if (VersionerUtil.TryGetSubobject(data, "BreadcrumbMissions", out List<object> breadcrumbMissions)) {
                        var uniqueMissions = new HashSet<GUID>();
                        var missionsCopy = new List<object>(breadcrumbMissions);
                        foreach (var obj in missionsCopy) {
                            if (obj is Dictionary<string, object> m) {
                                if (XDebug.Verify(VersionerUtil.TryGetSubobject(m, "Guid", out string guidString))
                                    && XDebug.Verify(GUID.TryParse(guidString, out var guid))) {
                                    if (uniqueMissions.Add(guid)
                                        || XDebug.Verify(breadcrumbMissions.Remove(obj))) {
                                        continue;
                                    } else {
                                        return false;
                                    }
                                } else {
                                    return false;
                                }
                            }
                        }
                    }
                    dataVersion = versionToBreak;
                }
                versionToBreak = 33;
                if (dataVersion < versionToBreak && versionToBreak <= targetVersion) {
                    data.TryDeleteKey("EnergyTimestamp");
                    data.TryDeleteKey("LastClaimTime");
                    dataVersion = versionToBreak;
                }
            }
            return true;
        }
    }
}

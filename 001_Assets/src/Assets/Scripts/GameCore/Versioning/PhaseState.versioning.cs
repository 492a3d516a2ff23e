/*
 * Adds the fields required since v8 to a serialized phase state. The "$type" entry selects the
 * case, and the caller supplies the game phase name. The method returns false when the type entry
 * is missing or not a string, or when the phase name does not fit the type. Missing secondary
 * fields only trip a verification check.
 */
using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class PhaseStateVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data, string gamePhase)
        {
            if (data == null) { return true; } // ignore null values, do not report an error.
            if (dataVersion < 8 && targetVersion >= 8)
            {
                //v7: add GamePhase manually
                if (!data.TryGetValue("$type", out var typeObj)) { return false; }
                // A non-string "$type" cannot be matched against a class name, so it is treated as
                // a failure.
                if (!(typeObj is string typeStr)) { return false; }

                object playerIndexObj, playerIIDObj;
                List<object> candidatesList;

                // The type name is compared ignoring case, but the gamePhase comparisons below are
                // case-sensitive.
                if (string.Compare(typeStr, "BrisaTec.Ccg.DivinationPhaseState", ignoreCase: true) == 0)
                {
                    // A divination state is accepted under either of two phase names.
                    bool isCorrectPhase = (string.Compare(gamePhase, "Divination") == 0 || string.Compare(gamePhase, "DivinationAndDraw") == 0);
                    // The && skips the add when the phase is wrong; TryAdd also fails if
                    // "GamePhase" is already present, and both cases return false.
                    var isVerified = isCorrectPhase && data.TryAdd("GamePhase", gamePhase);
                    if (!XDebug.Verify(isVerified)) { return false; }

                    // backward compatibility for multiplayer.
                    bool hasPlayerIndex = VersionerUtil.TryGetSubobject<object>(data, "actingPlayerIndex", out playerIndexObj);
                    // Copies the acting player's index into the target index field. If the source
                    // key is missing, the verification fails but conversion continues.
                    if (XDebug.Verify(hasPlayerIndex)) { data.TryAdd("targetPlayerIndex", playerIndexObj); }

                    bool hasPlayerIID = VersionerUtil.TryGetSubobject<object>(data, "actingPlayerIID", out playerIIDObj);
                    if (XDebug.Verify(hasPlayerIID)) { data.TryAdd("targetPlayerIID", playerIIDObj); }

                    bool hasCandidateList = VersionerUtil.TryGetSubobject<List<object>>(data, "Candidates", out candidatesList);
                    // The candidate count is derived from the list length; for example, three
                    // candidates give count = 3.
                    if (XDebug.Verify(hasCandidateList)) { data.TryAdd("count", candidatesList.Count); }
                }
                else
                {
                    // Any other type only trips this check; it still falls through to the version
                    // bump and returns true.
                    if (XDebug.Verify(string.Compare(typeStr, "BrisaTec.Ccg.DrawCardAndShufflePhaseState", ignoreCase: true) == 0))
                    {
                        bool isCorrectPhase = (string.Compare(gamePhase, "DrawCardAndShuffle") == 0) && data.TryAdd("GamePhase", gamePhase);
                        if (!XDebug.Verify(isCorrectPhase)) { return false; }
                    }
                }
                // Reached for both state types, including the unmatched-type case above.
                dataVersion = 8;
            }
            return true;
        }
    }
}

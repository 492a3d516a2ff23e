using BrisaTec.Util.Versioner;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
    public static class GameHistoryVersioner
    {
        public static bool Convert(int dataVersion, int targetVersion, Dictionary<string, object> data)
        {
            // A missing object counts as converted, so absent data never fails the load.
            if (data == null) { return true; } // ignore null values, do not report an error.

            // Steps run oldest first, and each one bumps dataVersion so the later step sees the
            // converted shape.
            if (dataVersion < 19 && targetVersion >= 19)
            {
                // A fresh context per step means the remembered player Iids start empty for this
                // history.
                var context = new Context();
                // The result is not checked here, so a partial Iid repair does not stop the
                // conversion.
                VersionerUtil.ConvertSubobjectListOptional(dataVersion, targetVersion, data, "history", context.NodeVersioner, false);
                dataVersion = 19;
            }

            if (dataVersion < 26 && targetVersion >= 26)
            {
                var context = new Context();
                bool isVerified = VersionerUtil.ConvertSubobjectListOptional(dataVersion, targetVersion, data, "history", context.NodeVersioner, false);
                if (!XDebug.Verify(isVerified)) { return false; }
                dataVersion = 26;
            }
            return true;
        }

        public class Context
        {
            /// <summary>
            /// One slot for each player index 0-3, holding the first original Iid seen for that
            /// player in this history.
            /// </summary>
            public string[] playerIids = new string[4];

            /// <summary>
            /// All nodes of one history list share this instance, and so share playerIids.
            /// </summary>
            public bool NodeVersioner(int dataVersion, int targetVersion, Dictionary<string, object> data)
            {
                if (data == null) { return true; } // ignore null values, do not report an error.

                if (dataVersion < 19 && targetVersion >= 19)
                {
                    //v18: add Checksum to GameAction (0 for now)
                    data["PreChecksum"] = 0;
                    data["PostChecksum"] = 0;
                    VersionerUtil.ConvertSubobject(dataVersion, targetVersion, data, "Action", GameActionVersioner);
                    dataVersion = 19;
                }

                if (dataVersion < 26 && targetVersion >= 26)
                {
                    //backward compatibility for v26
                    bool isVerified = VersionerUtil.ConvertSubobject(dataVersion, targetVersion, data, "Action", GameActionVersioner);
                    if (!XDebug.Verify(isVerified)) { return false; }
                    dataVersion = 26;
                }
                return true;
            }

            private bool GameActionVersioner(int dataVersion, int targetVersion, Dictionary<string, object> data)
            {
                if (data == null) { return true; } // ignore null values, do not report an error.

                if (dataVersion < 19 && targetVersion >= 19)
                {
                    //v18: change GameActTargetType values
                    //v18: add playerIids array

                    VersionerUtil.ConvertSubobject(dataVersion, targetVersion, data, "actor", ActionTargetVersioner);
                    VersionerUtil.ConvertSubobjectListOptional(dataVersion, targetVersion, data, "targets", ActionTargetVersioner, false);
                    dataVersion = 19;
                }

                if (dataVersion < 26 && targetVersion >= 26)
                {
                    //backward compatibility for v26
                    bool isVerified = VersionerUtil.ConvertSubobject(dataVersion, targetVersion, data, "actor", ActionTargetVersioner);
                    if (!XDebug.Verify(isVerified)) { return false; }
                    isVerified = VersionerUtil.ConvertSubobjectListOptional(dataVersion, targetVersion, data, "targets", ActionTargetVersioner, false);
                    if (!XDebug.Verify(isVerified)) { return false; }
                    dataVersion = 26;
                }
                return true;
            }

            /// <summary>
            /// Only the v19 step changes targets; for later versions this returns true unchanged.
            /// </summary>
            private bool ActionTargetVersioner(int dataVersion, int targetVersion, Dictionary<string, object> data)
            {
                if (data == null) { return true; } // ignore null values, do not report an error.

                if (dataVersion < 19 && targetVersion >= 19)
                {
                    //v18: add playerIids array
                    //during conversion, it restore playerIids array from histories
                    //it is memorizing only first Iid of each player
                    //and add them to actor and target "Player" typo entry
                    //however,histories could be longer then actual play if player disconnect
                    //it is safe to assume every players has passed N phases
                    //So even Iid of particular player was missed, we still repair this error afterward handshaking
                    //so dont panic on verification failure case here
                    if (VersionerUtil.TryGetSubobject(data, "type", out string typeStr) && (string.Compare(typeStr, "Player") == 0) &&
                        VersionerUtil.TryGetSubobject(data, "playerIdx", out int playerIdx) &&
                        VersionerUtil.TryGetSubobject(data, "iid", out string playerIid))
                    { //skip all The Witnesess here
                        // The index must be below 4. An Iid that differs from the one first seen
                        // for that player fails verification and leaves the entry untouched.
                        if (XDebug.Verify(playerIdx < 4 && (playerIids[playerIdx] == null || string.Compare(playerIids[playerIdx], playerIid) == 0)))
                        {
                            //v18: change PlayerIID length from {11,13} to {2} (.toString(55+idx))
                            string uniqueIid = (55 + playerIdx).ToString();
                            // Example: playerIdx 2 gets iid "57", and every entry for that player
                            // gets the same short Iid.
                            data["iid"] = uniqueIid;

                            //save first Iid when it was not preserved
                            if (playerIids[playerIdx] == null)
                            {
                                playerIids[playerIdx] = playerIid;
                            }
                        }
                    }
                    // This is set even when the entry was skipped, so non-player and unmatched
                    // targets still count as v19.
                    dataVersion = 19;
                }
                return true;
            }
        }
    }
}

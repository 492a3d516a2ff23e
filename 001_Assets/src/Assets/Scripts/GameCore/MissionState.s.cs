/*
 * Tracks a player's mission progress as a map from in-progress mission GUIDs to ulong values plus
 * a set of completed mission GUIDs. After a JSON load it repairs both against WorldDatabase.
 * Completed missions leave InProgress, and a missing successor of a completed mission is re-added
 * through MissionController.TryAddMission. Hidden missions and their children are also dropped
 * from InProgress. The GUID-based queries look missions up in WorldDatabase and fail a Verify for
 * GUIDs it doesn't know.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    [Serializable]
    public class MissionState : IJsonSerializeReceiver
    {
        public Dictionary<GUID, ulong> InProgress = new Dictionary<GUID, ulong>();
        public HashSet<GUID> Complete = new HashSet<GUID>();

        public MissionState() { }

        /// <summary>
        /// Copies into new collections, so later adds and removes on either state leave the other's
        /// collections unchanged. A null source gives empty collections.
        /// </summary>
        public MissionState(MissionState other)
        {
            if (other != null)
            {
                InProgress = new Dictionary<GUID, ulong>(other.InProgress);
                Complete = new HashSet<GUID>(other.Complete);
            }
        }

        public MissionState Clone() { return new MissionState(this); }

        // IJsonSerializeReceiver
        public void OnBeforeJsonSerialize(Json.OptionFlags flags) { }

        /// <summary>
        /// Null collections from JSON are replaced with empty ones before the repair passes below
        /// iterate them.
        /// </summary>
        public void OnAfterJsonDeserialize(Json.OptionFlags flags)
        {
            if (InProgress == null)
            {
                InProgress = new Dictionary<GUID, ulong>();
            }

            XHashSet.GetOrCreate(ref Complete); // id list of completed missions

            // Recover missions-in-progress (IP) list in the event of server side rollback or client side desync.
            // If a mission is Completed, but its successor is not in IP or in Complete, re-insert
            // the successor back in IP list.
            foreach (GUID completeMissionGuid in Complete)
            {
                var mission = MTSingleton<WorldDatabase>.Instance.GetMission(completeMissionGuid);
                if (XDebug.Verify(mission != null))
                {
                    // A successor is re-added only if it is valid and in neither collection.
                    if (mission.FollowedBy.IsValid && !InProgress.ContainsKey(mission.FollowedBy) && !Complete.Contains(mission.FollowedBy))
                    {
                        MissionController.TryAddMission(this, mission.FollowedBy);
                    }
                    // Remove from InProgress. This is necessary for the postmoves of re-completed prev missions.
                    InProgress.Remove(completeMissionGuid);
                }
            }

            // Remove hidden missions that are still InProgress      
            {
                // The keys are copied with ToArray because removing from a Dictionary while
                // enumerating it throws InvalidOperationException.
                foreach (var missionGuid in InProgress.Keys.ToArray())
                {
                    if (MTSingleton<WorldDatabase>.Instance.IsMissionHidden(missionGuid))
                    {
                        InProgress.Remove(missionGuid);
						
						// Remove children of hidden missions in case they were added to the InProgress list
						// when the parent mission was incomplete
						MissionData hiddenMission = MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid);
						if (hiddenMission != null && hiddenMission.Children != null)
						{
							foreach (MissionData childMission in hiddenMission.Children)
							{
								InProgress.Remove(childMission.Guid);
							}
						}
                    }
                }
            }
        }

        public bool HasCombatMission
        {
            get
            {
                foreach (var missionKeyValue in InProgress)
                {
                    var mission = MTSingleton<WorldDatabase>.Instance.GetMission(missionKeyValue.Key);
                    if (XDebug.Verify(mission != null) && mission.Type == MissionData.MissionType.Battle)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Returns the in-progress mission with the lowest Index, limited to Battle missions when
        /// combatMission is true, or null if none qualifies. Example: missions with Index 4 and 2
        /// give the one with 2. On equal Index, the first one enumerated wins.
        /// </summary>
        public MissionData GetFirstInProgress(bool combatMission)
        {
            MissionData missionData = null;
            foreach (var missionKeyValue in InProgress)
            {
                var md = MTSingleton<WorldDatabase>.Instance.GetMission(missionKeyValue.Key);
                if (XDebug.Verify(md != null))
                {
                    if (!combatMission || md.Type == MissionData.MissionType.Battle)
                    {
                        if (missionData == null || md.Index < missionData.Index)
                        {
                            missionData = md;
                        }
                    }
                }
            }
            return missionData;
        }

        /// <summary>
        /// Unlike the MissionData overload, this also returns false when the GUID is invalid or
        /// unknown to WorldDatabase, even if it is in Complete.
        /// </summary>
        public bool IsComplete(GUID missionGuid)
        {
            if (!XDebug.Verify(missionGuid != GUID.Invalid))
                return false;

            if (!XDebug.Verify(MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid) != null))
                return false;

            return Complete.Contains(missionGuid);
        }

        public bool IsComplete(MissionData missionData)
        {
            if (!XDebug.Verify(missionData != null))
                return false;

            return Complete.Contains(missionData.Guid);
        }

        public bool IsInProgress(GUID missionGuid)
        {
            if (!XDebug.Verify(missionGuid != GUID.Invalid))
                return false;

            if (!XDebug.Verify(MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid) != null))
                return false;

            return InProgress.ContainsKey(missionGuid);
        }
    }
}

/*
 * Keeps the client's copy of daily and breadcrumb missions in step with server messages. The
 * constructor wraps each record of an SDailyMissionStateCollection in a CDailyMission and indexes
 * the ones with a GUID, so later setters write straight into those same state records. Daily
 * missions sit in fixed slots, where an empty slot is a mission whose GUID is GUID.Invalid;
 * breadcrumb missions are appended to and removed from their own list. The handler methods apply
 * progress, additions, removals, rerolls and claims, and refresh DailyMissionsPanel when it exists
 * in the scene. Checksum folds the state so ClientController can record which mission set was last
 * viewed.
 */
using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Client-side collection of daily and breadcrumb mission states.</summary>
	public class CDailyMissionCollection
	{
		/// <summary>
		/// Lookup over both lists; only valid GUIDs are entered, and a GUID already held by either
		/// kind of mission blocks a second entry with that GUID.
		/// </summary>
		private readonly Dictionary<GUID, CDailyMission> GuidToDailyMissions = new Dictionary<GUID, CDailyMission>();
		/// <summary>
		/// The wrapped state; LastDailyMissionRefresh, LastReroll and its BreadcrumbMissions list
		/// are written here directly by the handlers.
		/// </summary>
		private SDailyMissionStateCollection State;

		/// <summary>
		/// Daily slots, placeholders included; removal empties a slot in place rather than deleting
		/// it, so slot positions stay fixed.
		/// </summary>
		public readonly List<CDailyMission> DailyMissions = new List<CDailyMission>();
		/// <summary>
		/// Breadcrumb missions are deleted from this list outright when removed.
		/// </summary>
		public readonly List<CDailyMission> BreadcrumbMissions = new List<CDailyMission>();

		public CDailyMissionCollection(SDailyMissionStateCollection state)
		{
			GuidToDailyMissions.Clear();
			DailyMissions.Clear();
			BreadcrumbMissions.Clear();
			State = state;

			// A null list in the state is skipped, leaving the matching list here empty.
			if (state.DailyMissions != null)
			{
				foreach (SDailyMissionState DailyMission1 in state.DailyMissions)
				{
					addDailyMission(new CDailyMission(DailyMission1));
				}
			}

			if (state.BreadcrumbMissions != null)
			{
				foreach (SDailyMissionState DailyMission2 in state.BreadcrumbMissions)
				{
					addBreadcrumbMission(new CDailyMission(DailyMission2));
				}
			}
		}

		public DateTime LastDailyMissionsRefresh
		{
			get { return State.LastDailyMissionRefresh; }
		}

		/// <summary>
		/// True when the last reroll came before the most recent rewards refresh time for
		/// serverTime; once a reroll is recorded after that time, this stays false until the
		/// refresh time moves past it.
		/// </summary>
		public bool IsRerollAvailable(GameSettings gameSettings, DateTime serverTime)
		{
			var lastRewardsRefresh = gameSettings.GetLastRewardsRefreshTime(serverTime);
			return State.LastReroll < lastRewardsRefresh;
		}

		private void addDailyMission(CDailyMission dailyMission)
		{
			// Accepts either an empty placeholder or a mission whose data exists and is of Daily
			// type; anything else fails the Verify and is dropped.
			if (!XDebug.Verify(dailyMission.Guid == GUID.Invalid || (dailyMission.Data != null && dailyMission.Data.Type == DailyMissionType.Daily))) return;

			if (dailyMission.Guid == GUID.Invalid)
			{
				// A placeholder is added only while the list holds fewer than three entries, and
				// it is never put in the GUID index.
				if (XDebug.Verify(DailyMissions.Count < 3))
				{
					DailyMissions.Add(dailyMission);
				}
				return;
			}

			CDailyMission existingMission;
			// On a duplicate GUID the first mission stays and only a warning is logged.
			if (!GuidToDailyMissions.TryGetValue(dailyMission.Guid, out existingMission))
			{
				GuidToDailyMissions.Add(dailyMission.Guid, dailyMission);
				DailyMissions.Add(dailyMission);
			}
			else
			{
				XDebug.LogWarning(string.Format("Duplicate daily mission existing: {0} addAttempt: {1}", existingMission, dailyMission));
			}
		}

		private void addBreadcrumbMission(CDailyMission breadcrumbMission)
		{
			// A breadcrumb needs a valid GUID and data of Breadcrumb type, otherwise it is
			// dropped.
			if (!XDebug.Verify(breadcrumbMission.Guid != GUID.Invalid && breadcrumbMission.Data != null && breadcrumbMission.Data.Type == DailyMissionType.Breadcrumb)) return;

			CDailyMission existingMission;
			if (!GuidToDailyMissions.TryGetValue(breadcrumbMission.Guid, out existingMission))
			{
				GuidToDailyMissions.Add(breadcrumbMission.Guid, breadcrumbMission);
				BreadcrumbMissions.Add(breadcrumbMission);
			}
			else
			{
				XDebug.LogWarning(string.Format("Duplicate breadcrumb mission existing: {0} addAttempt: {1}", existingMission, breadcrumbMission));
			}
		}

		/// <summary>
		/// Returns null when the GUID is not in the index.
		/// </summary>
		public CDailyMission Get(GUID dailyMissionGuid)
		{
			CDailyMission cDailyMission = null;
			GuidToDailyMissions.TryGetValue(dailyMissionGuid, out cDailyMission);
			return cDailyMission;
		}

		/// <summary>
		/// Yields the daily missions that have a GUID, in slot order, then every breadcrumb
		/// mission.
		/// </summary>
		public IEnumerable<CDailyMission> DailyAndBreadcrumbMissions
		{
			get
			{
				if (DailyMissions != null)
				{
					foreach (CDailyMission m in DailyMissions)
					{
						if (m.Guid != GUID.Invalid)
							yield return m;
					}
				}
				if (BreadcrumbMissions != null)
				{
					foreach (CDailyMission m in BreadcrumbMissions)
					{
						yield return m;
					}
				}
			}
		}

		/// <summary>
		/// Progress and completion are overwritten from the message; missionCompleted is true only
		/// on a change from incomplete to complete, e.g. stored false and message true gives true,
		/// stored true and message true gives false. The panel is told even when the GUID is
		/// unknown, and the result is true in every case.
		/// </summary>
		public bool HandleDailyMissionProgressUpdate(DailyMissionProgressUpdate_FeCl message)
		{
			bool missionCompleted = false;

			CDailyMission dailyMission = Get(message.DailyMissionGuid);
			if (dailyMission != null)
			{
				dailyMission.CurrentValue = message.Progress;
				missionCompleted = !dailyMission.IsComplete && message.IsComplete;
				dailyMission.IsComplete = message.IsComplete;
			}

			if ((DailyMissionsPanel.Instance).ExistsInScene())
				DailyMissionsPanel.Instance.UpdateProgress(message.DailyMissionGuid);

			// A fresh completion stores the current checksum as the last viewed mission set.
			if (missionCompleted)
				GlobalSingleton<ClientController>.Instance.LastViewedDailyMissions = Checksum();

			return true;
		}

		public bool HandleDailyMissionsAdded(DailyMissionsAdded_FeCl message)
		{
			if (!XDebug.Verify(message != null)) return false;
			if (!XDebug.Verify(DailyMissions != null)) return false;

			// Stored before the null check on Missions, so the refresh time updates even when no
			// missions arrive.
			State.LastDailyMissionRefresh = message.LastDailyMissionRefresh;

			if (message.Missions == null) return true;

			foreach (SDailyMissionState newMission in message.Missions)
			{
				if (MTSingleton<DailyMissionDatabase>.Instance.Get(newMission.Guid).Type == DailyMissionType.Daily)
				{
					//daily
					foreach (CDailyMission myMission in DailyMissions)
					{
						// A new daily mission fills the first empty slot by copying its values
						// into that slot's state; when no slot is empty the mission is not stored.
						if (!myMission.Guid.IsValid)
						{
							myMission.setValues(newMission);
							if (newMission.Guid.IsValid)
							{
								GuidToDailyMissions.Add(newMission.Guid, myMission);
							}

							break;
						}
					}

					// Refreshes the panel entry that now shows this GUID, if there is one.
					if ((DailyMissionsPanel.Instance).ExistsInScene())
						DailyMissionsPanel.Instance.DailyAndBreadcrumbMissions.FirstOrDefault(dm => dm.Guid == newMission.Guid)?.UpdateDisplay(true);
				}
				else if (XDebug.Verify((State.BreadcrumbMissions == null || State.BreadcrumbMissions.Find(ii => ii.Guid == newMission.Guid) == null) &&
					BreadcrumbMissions.Find(ii => ii.Guid == newMission.Guid) == null))
				{
					//new Breadcrumb
					XList.GetAndCreateIfNull(ref State.BreadcrumbMissions).Add(newMission);
					// The state record was appended to State.BreadcrumbMissions just above, so the
					// wrapper and the state collection share it; the Verify rejects a GUID already
					// present in either breadcrumb list.
					addBreadcrumbMission(new CDailyMission(newMission));

					if ((DailyMissionsPanel.Instance).ExistsInScene())
						DailyMissionsPanel.Instance.AddBreadcrumbMission(newMission.Guid);
				}
			}

			return true;
		}

		/// <summary>
		/// A matching daily mission is emptied in place so HandleDailyMissionsAdded can refill its
		/// slot; matching breadcrumbs are dropped from their list.
		/// </summary>
		private void remove(GUID guid)
		{
			if (DailyMissions != null)
			{
				foreach (CDailyMission m in DailyMissions)
				{
					if (m.Guid == guid)
					{
						GuidToDailyMissions.Remove(guid);
						m.Clear();
						break;
					}
				}
			}

			if (BreadcrumbMissions != null)
			{
				// Walks backwards so RemoveAt does not shift an unvisited entry into the index
				// just checked.
				for (int i = BreadcrumbMissions.Count - 1; i >= 0; i--)
				{
					CDailyMission m = BreadcrumbMissions[i];
					if (m.Guid == guid)
					{
						GuidToDailyMissions.Remove(guid);
						BreadcrumbMissions.RemoveAt(i);
						m.Clear();
					}
				}
			}
		}

		/// <summary>
		/// Removes each listed mission and asks the panel to drop completed breadcrumbs once per
		/// mission.
		/// </summary>
		public bool HandleDailyMissionsRemoved(DailyMissionsRemoved_FeCl message)
		{
			if (!XDebug.Verify(message != null && DailyMissions != null)) return false;

			foreach (SDailyMissionState mission in message.Missions)
			{
				remove(mission.Guid);
				if (DailyMissionsPanel.Instance.ExistsInScene())
					DailyMissionsPanel.Instance.RemoveCompletedBreadCrumbMission();
			}

			return true;
		}

		/// <summary>
		/// Unmapping must come before setValues, because afterwards the slot holds the new GUID and
		/// the old mapping could no longer be found. If no slot matches message.Guid only
		/// LastReroll changes.
		/// </summary>
		public bool HandleDailyMissionRerollResponseMessage(DailyMissionRerollResponse_FeCl message)
		{
			if (!XDebug.Verify(DailyMissions != null && message.Mission != null)) return false;

			for (int i = 0; i < DailyMissions.Count; ++i)
			{
				if (DailyMissions[i].Guid == message.Guid)
				{
					if (DailyMissions[i].Guid.IsValid)
					{
						GuidToDailyMissions.Remove(DailyMissions[i].Guid); //remove any old guid mapping
					}

					DailyMissions[i].setValues(message.Mission);

					if (DailyMissions[i].Guid.IsValid)
					{
						GuidToDailyMissions.Add(DailyMissions[i].Guid, DailyMissions[i]);
					}

					break;
				}
			}

			State.LastReroll = message.LastReroll;

			return true;
		}

		public bool HandleDailyMissionClaimResponse(DailyMissionClaimResponse_FeCl message)
		{
			// A claim for a GUID not in the index fails and changes nothing.
			if (!XDebug.Verify(Get(message.Guid) != null)) return false;

			remove(message.Guid);
			return true;
		}

		/// <summary>
		/// Returns 0 when there is no state; otherwise the crc is chained through the state
		/// collection.
		/// </summary>
		public uint Checksum(uint crc = 0)
		{
			if (State == null)
			{
				return 0;
			}

			return State.Checksum(crc);
		}
	}

	/// <summary>
	/// Wraps one SDailyMissionState, with properties that read and write that record, and caches
	/// its DailyMissionData, which setValues looks up again after the GUID changes.
	/// </summary>
	public class CDailyMission
	{
		internal readonly SDailyMissionState State;

		public GUID Guid
		{
			get { return State.Guid; }
			internal set { State.Guid = value; }
		}

		public DailyMissionData Data { get; private set; }

		public bool IsComplete
		{
			get { return State.IsComplete; }
			set { State.IsComplete = value; }
		}

		public long CurrentValue
		{
			get { return State.CurrentValue; }
			set { State.CurrentValue = value; }
		}

		public uint Checksum(uint crc)
		{
			return State.Checksum(crc);
		}

		public CDailyMission(SDailyMissionState state)
		{
			State = state;
			// Placeholders get null Data.
			Data = state.Guid != GUID.Invalid ? MTSingleton<DailyMissionDatabase>.Instance.Get(state.Guid) : null;
		}

		internal void setValues(SDailyMissionState other)
		{
			State.SetValues(other);
			Data = State.Guid != GUID.Invalid ? MTSingleton<DailyMissionDatabase>.Instance.Get(State.Guid) : null;
		}

		/// <summary>
		/// Returns the state to placeholder values: invalid GUID, not complete, zero progress.
		/// </summary>
		public void Clear()
		{
			State.Guid = GUID.Invalid;
			State.IsComplete = false;
			State.CurrentValue = 0;
		}

		public override string ToString()
		{
			return string.Format("CDailyMission(guid:{0}, isComplete:{1}, value:{2})", Guid, IsComplete, CurrentValue);
		}
	}
}

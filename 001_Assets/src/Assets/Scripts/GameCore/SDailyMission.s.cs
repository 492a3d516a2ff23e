/*
 * Tracks a player's daily missions and one-shot breadcrumb missions in memory on top of a
 * persisted SDailyMissionStateCollection, and handles rolling, rerolling, claiming and progress
 * for them. Each add or remove updates three things together: the guid lookup, the typed lists and
 * the state's own lists, so ToPersistenceFormat and SerializeForClient reflect every change.
 * Mission definitions come from DailyMissionDatabase by guid. Each SDailyMission shares its state
 * entry with the collection's state and reports progress as outgoing messages. Random rolls draw
 * from a seed kept in the state and write the advanced seed back after each roll, so later rolls
 * continue the same sequence.
 */
using System;
using System.Collections.Generic;

using BrisaTec.Util;
using BrisaTec.Ccg;
using XDebug = BrisaTec.XDebug;

namespace BrisaTec.Ccg
{
	// daily missions + breadcrumb missions (single use missions)
	public class SDailyMissionCollection
	{
		internal ILog Log;
		internal SGameEventDispatcher GameEventDispatcher;
		
		/// <summary>
		/// Backing state passed in by the caller. The properties below read and write through to
		/// it, and adds and removes edit its lists in place, so changes land in that same object.
		/// </summary>
		private SDailyMissionStateCollection State;
		/// <summary>
		/// Guid lookup across both kinds of mission; addInternal keeps at most one entry per guid,
		/// and Count reports its size.
		/// </summary>
		private readonly Dictionary<GUID, SDailyMission> GuidToDailyMissions = new Dictionary<GUID, SDailyMission>();
		/// <summary>
		/// Holds missions whose Data.Type is Daily; any other type goes to BreadcrumbMissions.
		/// </summary>
		public readonly List<SDailyMission> DailyMissions = new List<SDailyMission>();
		public readonly List<SDailyMission> BreadcrumbMissions = new List<SDailyMission>();

		/// <summary>
		/// Cap on active daily missions used when refreshing; the client copy is also padded to
		/// this length.
		/// </summary>
		public const int MaxDailyMissions = 3;

		public SDailyMissionCollection(ILog log, SGameEventDispatcher gameEventDispatcher, SDailyMissionStateCollection state)
		{
			Log = log;
			GameEventDispatcher = gameEventDispatcher;

			GuidToDailyMissions.Clear();
			DailyMissions.Clear();
			BreadcrumbMissions.Clear();
			State = state;

			if (state.DailyMissions != null)
			{
				foreach (var dailyMissionState in state.DailyMissions)
				{
					// Daily entries with an invalid guid are skipped here but stay in
					// State.DailyMissions until ToPersistenceFormat filters them out.
					if (dailyMissionState.Guid == GUID.Invalid)
					{
						continue;
					}

					var newSDailyMission = new SDailyMission(this, dailyMissionState);
					addInternal(newSDailyMission);
				}
			}

			if (state.BreadcrumbMissions != null)
			{
				foreach (var breadcrumbMissionState in state.BreadcrumbMissions)
				{
					// Breadcrumb entries are not pre-filtered; one with no database data is
					// dropped by the Data check in addInternal.
					var newSDailyMission = new SDailyMission(this, breadcrumbMissionState);
					addInternal(newSDailyMission);
				}
			}
		}
		
		/// <summary>
		/// The rewards-refresh boundary that was last applied; RefreshDailyMissions compares it
		/// with the current boundary.
		/// </summary>
		public DateTime LastDailyMissionRefresh
		{
			get => State.LastDailyMissionRefresh;
			set => State.LastDailyMissionRefresh = value;
		}
		
		/// <summary>
		/// Time of the last successful reroll; Reroll allows a new one only once this is earlier
		/// than the latest refresh boundary.
		/// </summary>
		public DateTime LastReroll
		{
			get => State.LastReroll;
			set => State.LastReroll = value;
		}

		private ulong RollSeed
		{
			get => State.RollSeed;
			set => State.RollSeed = value;
		}
		
		public int Count
		{
			get
			{
				if (GuidToDailyMissions == null)
				{
					return 0;
				}

				return GuidToDailyMissions.Count;
			}
		}

		public IEnumerable<SDailyMission> DailyAndBreadcrumbMissions
		{
			get
			{
				if (DailyMissions != null)
				{
					foreach (var dailyMission in DailyMissions)
					{
						yield return dailyMission;
					}
				}

				if (BreadcrumbMissions != null)
				{
					foreach (var breadcrumbMission in BreadcrumbMissions)
					{
						yield return breadcrumbMission;
					}
				}
			}
		}

		/// <summary>
		/// Registers a wrapper in the lookup and the matching list only; it does not touch State
		/// lists, so callers creating a new mission must add its state entry first, as AddMission
		/// does. When a guid is already present, the first mission is kept and the new one is only
		/// logged.
		/// </summary>
		private void addInternal(SDailyMission dailyMission)
		{
			if(!XDebug.Verify(dailyMission.Data != null))
			{
				return;
			}

			if (!GuidToDailyMissions.TryGetValue(dailyMission.Guid, out var existingDailyMission))
			{
				GuidToDailyMissions.Add(dailyMission.Guid, dailyMission);

				if (dailyMission.Data.Type == DailyMissionType.Daily)
				{
					DailyMissions.Add(dailyMission);
				}
				else
				{
					BreadcrumbMissions.Add(dailyMission);
				}
			}
			else
			{
				Log.LogWarning("Duplicate daily mission existing: {0} addAttempt: {1}", existingDailyMission, dailyMission);
			}
		}

		
		/// <summary>
		/// Returns null when the guid is not active.
		/// </summary>
		public SDailyMission Get(GUID dailyMissionGuid)
		{
			if(GuidToDailyMissions.TryGetValue(dailyMissionGuid, out var result))
			{
				return result;
			}

			return null;
		}

		/// <summary>
		/// Keeps lookup, typed list and state list in step, and only acts when the guid was
		/// registered. An emptied state list is set to null, so persisted and client copies show no
		/// list instead of an empty one.
		/// </summary>
		public void Remove(SDailyMission dailyMission)
		{
			if (GuidToDailyMissions.Remove(dailyMission.Guid))
			{
				if (dailyMission.IsDaily)
				{
					DailyMissions.Remove(dailyMission);

					State.DailyMissions.Remove(dailyMission.State);
					if (State.DailyMissions.Count == 0)
					{
						State.DailyMissions = null;
					}
				}
				else
				{
					BreadcrumbMissions.Remove(dailyMission);

					State.BreadcrumbMissions.Remove(dailyMission.State);
					if (State.BreadcrumbMissions.Count == 0)
					{
						State.BreadcrumbMissions = null;
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the client copy. Daily entries are padded with placeholders up to
		/// MaxDailyMissions: with 1 active mission the result is 1 real entry plus 2 placeholders,
		/// and with 3 or more there is no padding. RollSeed and CompletedBreadcrumbMissions are not
		/// copied.
		/// </summary>
		public static SDailyMissionStateCollection SerializeForClient(SDailyMissionStateCollection state)
		{
			if (!XDebug.Verify(state != null))
			{
				return null;
			}

			var clientState = new SDailyMissionStateCollection();
			clientState.DailyMissions = new List<SDailyMissionState>(MaxDailyMissions);

			int i = 0;
			if (state.DailyMissions != null)
			{
				foreach (var dailyMission in state.DailyMissions)
				{
					clientState.DailyMissions.Add(dailyMission.SerializeForClient());
					i++;
				}
			}

			while (i < MaxDailyMissions)
			{
				clientState.DailyMissions.Add(SDailyMissionState.SerializeForClientPlaceholder());
				i++;
			}

			if (state.BreadcrumbMissions != null)
			{
				clientState.BreadcrumbMissions = new List<SDailyMissionState>();
				foreach (var breadcrumbMission in state.BreadcrumbMissions)
				{
					clientState.BreadcrumbMissions.Add(breadcrumbMission.SerializeForClient());
				}
			}

			clientState.LastDailyMissionRefresh = state.LastDailyMissionRefresh;
			clientState.LastReroll = state.LastReroll;

			return clientState;
		}

		public SDailyMissionStateCollection SerializeForClient()
		{
			return SerializeForClient(State);
		}


		/// <summary>
		/// Checks run in order: the mission exists, it is complete, and a breadcrumb has not been
		/// claimed before. On success, the returned list holds follow-up additions, reward messages
		/// and finally the claim response.
		/// </summary>
		public XResult<List<NetMessage> > TryClaim(ulong token, GUID dailyMissionGuid, IPlayerData playerData, SRewardsController rewardsController, ref PersistenceTableAsFlags changedTables)
		{
			// find mission
			var dailyMission = Get(dailyMissionGuid);
			if (dailyMission == null)
			{
				Log.LogWarning("Failed find daily or breadcrumb mission guid: {0} on account: {1}[{2}] for claiming reward", dailyMissionGuid, playerData.Name, playerData.AccountId);
				return XResult<List<NetMessage> >.FromError("DailyMissionNotFound");
			}

			if (!dailyMission.IsComplete)
			{
				Log.LogWarning("Failed to claim incomplete mission guid: {0} on account: {1}[{2}]", dailyMissionGuid, playerData.Name, playerData.AccountId);
				return XResult<List<NetMessage>>.FromError("DailyMissionIncomplete");
			}
			
			//double check that we haven't already collected this breadcrumb missions reward somehow.
			// daily missions are already removed from the list upon collection so we don't need to double check that (and we don't track a completed list for daily missions anyway)
			if (!dailyMission.IsDaily && State.CompletedBreadcrumbMissions != null && State.CompletedBreadcrumbMissions.Contains(dailyMission.Guid))
			{
				// The stale breadcrumb is removed and the Player table is flagged, so the removal
				// is persisted even though the claim fails.
				Log.LogWarning("Failed to claim breadcrump mission guid: {0} on account: {1}[{2}]. Already claimed", dailyMissionGuid, playerData.Name, playerData.AccountId);
				changedTables |= PersistenceTableAsFlags.Player;
				Remove(dailyMission);
				return XResult<List<NetMessage>>.FromError("ErrorAlreadyClaimed");
			}
			
			changedTables |= PersistenceTableAsFlags.Player;

			// messages to be sent to client after successfully completing reward
			var returnListToClient = new List<NetMessage>();

			// remove daily mission and add the follow up daily mission (if it exists)
			Remove(dailyMission);

			// Follow-ups and the completed-guid record apply only to breadcrumbs; a claimed daily
			// just disappears until the next refresh rolls a replacement.
			if (!dailyMission.IsDaily)
			{
				// add any follow up daily missions
				if (dailyMission.Data.FollowedByGuid != null)
				{
					var newMissionStatesForClient = new List<SDailyMissionState>();

					// A follow-up is skipped when it is already completed, already active or
					// missing from the database. AddMission can still return null, and then
					// nothing is sent for that follow-up.
					foreach (var followedByGuid in dailyMission.Data.FollowedByGuid)
					{
						// check to verify we haven't already completed the followed by missions
						if (State.CompletedBreadcrumbMissions != null && State.CompletedBreadcrumbMissions.Contains(followedByGuid))
						{
							Log.LogWarning($"Breadcrumb mission guid: {dailyMissionGuid} on " +
											$"account: {playerData.Name}[{playerData.AccountId}] skipping adding followed by " +
											$"breadcrumb mission: {followedByGuid} because it's already been completed.");
							continue;
						}

						// verify we haven't already started a followed by daily mission of this same guid
						if (GuidToDailyMissions.TryGetValue(followedByGuid, out var existingDailyMission))
						{
							Log.LogWarning($"Breadcrumb mission guid: {dailyMissionGuid} on " +
											$"account: {playerData.Name}[{playerData.AccountId}] skipping adding followed by " +
											$"breadcrumb mission: {followedByGuid} because it's already been added");
							continue;
						}

						var followedByMission = MTSingleton<DailyMissionDatabase>.Instance.Get(followedByGuid);
						if (followedByMission != null)
						{
							var newDailyMission = AddMission(followedByGuid);
							if (newDailyMission != null)
								newMissionStatesForClient.Add(newDailyMission.State.SerializeForClient());
						}
						else
						{
							Log.LogWarning("Failed to find followed by guid: {0}", followedByGuid);
						}
					}

					// send a list of new missions to the client - if we added any
					if (newMissionStatesForClient.Count > 0)
					{
						// One message carries all new follow-ups together with the current refresh
						// time.
						returnListToClient.Add(new DailyMissionsAdded_FeCl(newMissionStatesForClient, LastDailyMissionRefresh));
					}
				}

				// mark the completed guid
				XList.GetAndCreateIfNull(ref State.CompletedBreadcrumbMissions).Add(dailyMission.Guid);
			}

			// The only reward is gold from Data.RewardGold. Apply appends its own messages to
			// returnListToClient and returns the tables it changed, which are merged into
			// changedTables.
			var rewards = new Rewards();
			rewards.AddGold(dailyMission.Data.RewardGold);

			var rewardsApplyFlags = rewardsController.Apply(rewards, ref returnListToClient, MatchType.None, $"DailyMission_{dailyMissionGuid}");
			changedTables |= rewardsApplyFlags;

			returnListToClient.Add(new DailyMissionClaimResponse_FeCl(token, dailyMissionGuid));

			SMetrics.Instance.BeginWrite(new SMetricsDailyMissionClaim(playerData.AccountId, dailyMissionGuid));

			return XResult<List<NetMessage> >.FromResult(returnListToClient);
		}
		
		/// <summary>
		/// Returns null when nothing is added, otherwise the new missions' client states; that list
		/// can be shorter than planned if a roll fails. dailyMissionsModified is true whenever the
		/// refresh time advanced, even if no mission could be added.
		/// </summary>
		public List<SDailyMissionState> RefreshDailyMissions(IPlayerData playerData, IServerSettings serverSettings, out bool dailyMissionsModified)
		{
			var now = DateTime.UtcNow;
			dailyMissionsModified = false;

			if (!XDebug.Verify(playerData != null && serverSettings != null))
			{
				return null;
			}

			// Daily missions require flag
			if ((playerData.Flags & PlayerDataStatusFlags.DailyMissionsUnlocked) == 0)
			{
				return null;
			}
			
			// has it been long enough since the last refresh?
			var lastRewardsRefreshTime = serverSettings.GameSettings.GetLastRewardsRefreshTime(now);
			// Counts the refresh periods missed, rounded up. Example: the last refresh was 2
			// boundaries ago, giving 2 days, and 1 mission is active, so toAdd = min(2, 3-1) = 2.
			// If LastDailyMissionRefresh already equals the boundary, the result is 0 and nothing
			// happens.
			var daysBehind = (int)Math.Ceiling((lastRewardsRefreshTime - LastDailyMissionRefresh).TotalDays);
			if (daysBehind <= 0)
			{
				return null;
			}

			// if so, roll some new daily missions
			LastDailyMissionRefresh = lastRewardsRefreshTime;
			dailyMissionsModified = true;

			var currentCount = DailyMissions?.Count ?? 0;

			// try to add up to MaxDailyMissions
			var toAdd = MaxDailyMissions - currentCount;
			toAdd = Math.Min(daysBehind, toAdd);

			if (toAdd <= 0)
			{
				return null;
			}

			var newMissionStateList = new List<SDailyMissionState>();
			for (int i = 0; i < toAdd; ++i)
			{
				var newDailyMission = AddDailyMission(playerData.Level);
				if (newDailyMission == null)
				{
					break;
				}
				newMissionStateList.Add(newDailyMission.SerializeForClient());

				SMetrics.Instance.BeginWrite(new SMetricsDailyMissionAdd(playerData.AccountId, newDailyMission.Guid));
			}

			return newMissionStateList;
		}

		/// <summary>
		/// One reroll per refresh period: once it succeeds, LastReroll is set to now, which is at
		/// or after the current boundary, and that blocks rerolls until the next boundary passes.
		/// </summary>
		public XResult<SDailyMission> Reroll(GameSettings gameSettings, IPlayerData playerData, GUID missionGuid)
		{
			SDailyMission newDailyMission = null;

			var lastRewardsRefreshTime = gameSettings.GetLastRewardsRefreshTime(DateTime.UtcNow);
			// first check on cooldown to reroll
			if (LastReroll < lastRewardsRefreshTime)
			{
				var missionToReroll = Get(missionGuid);
				if (missionToReroll != null)
				{
					// Tags are gathered before the removal, so the rerolled mission's own name and
					// tags are still excluded and the new pick differs from it.
					var exlusiveTags = GetExclusiveTags();
					
					// remove the mission
					Remove(missionToReroll);

					// roll a new mission - same as other add flow - but force certain tag exclusions to get a non-identical mission
					newDailyMission = AddDailyMission(playerData.Level, exlusiveTags);
					if (newDailyMission != null)
					{
						// update our lastReroll if we successfully rolled a new mission.
						LastReroll = DateTime.UtcNow;
						SMetrics.Instance.BeginWrite(new SMetricsDailyMissionReroll(playerData.AccountId, missionGuid));
						SMetrics.Instance.BeginWrite(new SMetricsDailyMissionAdd(playerData.AccountId, newDailyMission.Guid));
					}
					else
					{
						return XResult<SDailyMission>.FromError("InternalError");
					}
				}
				else
				{
					Log.LogWarning("Failed to reroll mission guid {0} on {1}[{2}]: Not found", missionGuid, playerData.Name, playerData.AccountId);
					return XResult<SDailyMission>.FromError("DailyMissionNotFound");
				}
			}
			else
			{
				Log.LogWarning("Failed to reroll mission guid {0}: On cooldown. LastReroll: {1}.", missionGuid, LastReroll);
				return XResult<SDailyMission>.FromError("DailyMissionsRerollUnavailable");
			}

			return XResult<SDailyMission>.FromResult(newDailyMission);
		}
		
		/// <summary>
		/// Excludes the names and tags of every active daily mission.
		/// </summary>
		private SDailyMission AddDailyMission(int minLevel)
		{
			var exclusiveTags = GetExclusiveTags();
			return AddDailyMission(minLevel, exclusiveTags);
		}

		/// <summary>
		/// A candidate must be a Daily type whose MinLevel is at most the passed value (callers
		/// pass the player level). It must also have neither its name in exclusiveTags nor any tag
		/// overlapping it. One candidate is then picked with weights from PickWeight.
		/// </summary>
		private SDailyMission AddDailyMission(int minLevel, HashSet<string> exclusiveTags)
		{
			SDailyMission newlyRolledMission = null;
			var pendingDailyMissions = new Picker<DailyMissionData>(GetWeight);

			foreach (var dailyMission in MTSingleton<DailyMissionDatabase>.Instance.ByGuid.Values)
			{
				// add candidates for daily missions
				if (dailyMission.Type == DailyMissionType.Daily
					&& minLevel >= dailyMission.MinLevel)
				{
					// make sure the player doesn't already have a version of this mission (either same exact mission or another exclusive mission)
					if (exclusiveTags.Contains(dailyMission.Name))
					{
						continue;
					}
					else if (dailyMission.ExclusiveTags != null && dailyMission.ExclusiveTags.Overlaps(exclusiveTags))
					{
						continue;
					}

					// mission is a daily mission, and it's a valid level for the player
					pendingDailyMissions.Add(dailyMission);
				}
			}

			// The Rng is seeded from the low 32 bits of RollSeed, and the advanced seed is saved
			// even when no candidate was picked.
			var rng = new Rng((uint)RollSeed);
			var dailyMissionData = pendingDailyMissions.Pick(rng);
			if (Log.Verify(dailyMissionData != null))
			{
				newlyRolledMission = AddMission(dailyMissionData.Guid);
			}
			
			RollSeed = rng.seed;
			return newlyRolledMission;
		}

		/// <summary>
		/// Creates a state entry in the State list that matches the data type, creating the list if
		/// it is null, then wraps and registers it. Returns null for a guid that is already active
		/// or unknown. It does not enforce MaxDailyMissions.
		/// </summary>
		public SDailyMission AddMission(GUID guid)
		{
			if (GuidToDailyMissions.TryGetValue(guid, out var existingDailyMission))
			{
				Log.LogError(string.Format("Duplicate mission found in player mission collection. " +
											"guid:{0};" +
											" existing:{1};", 
					guid, 
					existingDailyMission.ToString()));

				return null;
			}
			else
			{
				SDailyMission addedMission = null;
				var data = MTSingleton<DailyMissionDatabase>.Instance.Get(guid);
				if (data != null)
				{
					var state = new SDailyMissionState(guid);

					if (data.Type == DailyMissionType.Daily)
					{
						XList.GetAndCreateIfNull(ref State.DailyMissions);
						State.DailyMissions.Add(state);
					}
					else
					{
						XList.GetAndCreateIfNull(ref State.BreadcrumbMissions);
						State.BreadcrumbMissions.Add(state);
					}

					addedMission = new SDailyMission(this, state);
					addInternal(addedMission);
				}
				else
				{
					Log.LogWarning("Failed to find daily or breadcrumb mission guid: {0}", guid);
				}

				return addedMission;
			}
		}

		/// <summary>
		/// Returns null rather than an empty list when no incomplete mission matches the match
		/// type.
		/// </summary>
		public List<GUID> GetActiveDailyAndBreadcrumbMissionGuids(MatchType matchType)
		{
			var results = new List<GUID>();
			foreach (var dailyMission in DailyAndBreadcrumbMissions)
			{
				// check whether it's still in progress
				var data = MTSingleton<DailyMissionDatabase>.Instance.Get(dailyMission.Guid);
				if (data != null)
				{
					if (!dailyMission.IsComplete &&
						GameScript.MatchesConditionContext(matchType, data.ConditionContext))
					{
						results.Add(dailyMission.Guid);
					}
				}
				else
				{
					Log.LogWarning("Failed to find daily mission guid: {0}", dailyMission.Guid);
				}
			}

			return (results.Count > 0) ? results : null;
		}

		// we want to limit processing to only the daily missions if possible
		// so callers should first get the type that the daily mission collection is interested in
		public void OnGameEvent(ref List<NetMessage> updateMessages, GameScriptEventSet gameEvent, MatchType matchType, object context, int value)
		{
			// Completed missions can still match and keep increasing CurrentValue. The flags
			// returned by IncrementProgress are not used here; changes surface only through
			// updateMessages.
			foreach (var dailyMission in DailyAndBreadcrumbMissions)
			{
				if (dailyMission.MatchesContext(gameEvent, matchType, context))
				{
					dailyMission.IncrementProgress(ref updateMessages, value);
				}
			}
		}

		/// <summary>
		/// Mission names and exclusive tag strings share one set, and breadcrumbs do not
		/// contribute. Example: an active daily named A with tags {x} blocks any candidate named A
		/// and any candidate whose tags include x.
		/// </summary>
		private HashSet<string> GetExclusiveTags()
		{
			// Get list of exclusive missions to ignore when rolling a new mission (exclusive in terms of not to have 2 daily missions active at the same time that are interchangable (eg; rolled mission was a special one but you already have that one)
			var exclusiveTags = new HashSet<string>();
			if (DailyMissions != null)
			{
				foreach (var dailyMission in DailyMissions)
				{
					// as though rolled - add the mission itself as it's own entry
					exclusiveTags.Add(dailyMission.Data.Name);

					// and then add any exclusive missions as well
					if (dailyMission.Data.ExclusiveTags != null)
					{
						exclusiveTags.UnionWith(dailyMission.Data.ExclusiveTags);
					}
				}
			}
			return exclusiveTags;
		}

		/// <summary>
		/// Weight function handed to the Picker; a larger PickWeight makes a mission more likely to
		/// be picked.
		/// </summary>
		static int GetWeight(DailyMissionData data)
		{
			return data.PickWeight;
		}
		
		/// <summary>
		/// Builds a copy for storage by cloning each entry, so later in-memory changes do not alter
		/// the result. Daily entries with invalid guids are dropped, and DailyMissions stays null
		/// if none are valid; breadcrumbs are copied unfiltered.
		/// </summary>
		public SDailyMissionStateCollection ToPersistenceFormat()
		{
			var playerFormat = new SDailyMissionStateCollection();

			if (State.DailyMissions != null)
			{
				foreach (var dailyMissionState in State.DailyMissions)
				{
					// invalid daily missions could come in from missing mission data in DB, throw them out
					if (dailyMissionState.Guid.IsValid)
					{
						XList.GetAndCreateIfNull(ref playerFormat.DailyMissions).Add(dailyMissionState.Clone());
					}
				}
			}

			if (State.BreadcrumbMissions != null)
			{
				playerFormat.BreadcrumbMissions = new List<SDailyMissionState>();
				foreach (var breadcrumbMission in State.BreadcrumbMissions)
				{
					playerFormat.BreadcrumbMissions.Add(breadcrumbMission.Clone());
				}
			}
			
			if (State.CompletedBreadcrumbMissions != null)
			{
				playerFormat.CompletedBreadcrumbMissions = new List<GUID>(State.CompletedBreadcrumbMissions);
			}

			playerFormat.LastDailyMissionRefresh = State.LastDailyMissionRefresh;
			playerFormat.LastReroll = State.LastReroll;
			playerFormat.RollSeed = State.RollSeed;

			return playerFormat;
		}

		// this is better suited as a client action so that missions can be sequenced properly.
		public static void RefreshDailyMissions()
		{
			// Client-side entry point: it does nothing without a ClientController or when IsMob is
			// set. Standalone mode refreshes locally, and otherwise the request goes to the
			// server.
			if (!ClientController.IsInstantiated || ClientController.Instance.IsMob)
			{
				return;
			}

			if (ClientController.Instance.IsStandAlone)
			{
				ClientController.Instance.RefreshStandaloneDailyMissions();
				return;
			}
			ClientController.Instance.Send(new DailyMissionGenerateNext_ClFe());
		}
	}

	/// <summary>
	/// Pairs one state entry with its database definition. The state object is the same one held in
	/// the collection's State lists, so progress written here goes into the persisted data.
	/// </summary>
	public class SDailyMission
	{
		readonly SDailyMissionCollection Collection;
		internal readonly SDailyMissionState State;
		private ILog Log => Collection.Log;

		public GUID Guid => State.Guid;
		public DailyMissionData Data { get; private set; }
		public bool IsComplete
		{
			get => State.IsComplete;
			set => State.IsComplete = value;
		}

		public bool IsDaily => Data.Type == DailyMissionType.Daily;

		public long CurrentValue
		{
			get => State.CurrentValue;
			set => State.CurrentValue = value;
		}

		public SDailyMission(SDailyMissionCollection collection, SDailyMissionState state)
		{
			Collection = collection;
			State = state;
			// Data is null for an invalid guid or for one missing from the database; IsDaily and
			// the progress methods read Data directly.
			Data = state.Guid != GUID.Invalid ? MTSingleton<DailyMissionDatabase>.Instance.Get(state.Guid) : null;
		}

		/// <summary>
		/// Data is resolved again after copying, because the copied values may carry a different
		/// guid.
		/// </summary>
		public void SetValues(SDailyMissionState other)
		{
			State.SetValues(other);
			Data = State.Guid != GUID.Invalid ? MTSingleton<DailyMissionDatabase>.Instance.Get(State.Guid) : null;
		}

		/// <summary>
		/// Covers missions triggered by completing a specific mission that the player has already
		/// finished: progress jumps to Threshold, and a progress update message is appended.
		/// </summary>
		public void RecheckCompletion(ref List<NetMessage> updateMessages, IPlayerData playerData)
		{
			// daily mission was created during a story event that gave rewards
			if (Data.GameScriptEvent.HasFlags(GameScriptEvent.CompleteMission) && GUID.TryParse(Data.TriggerConditionEvalStr, out var missionGuid) && playerData.MissionState.IsComplete(missionGuid))
			{
				SetProgress(ref updateMessages, Data.Threshold);
				XList.GetAndCreateIfNull(ref updateMessages).Add(new DailyMissionProgressUpdate_FeCl(Guid, CurrentValue, IsComplete));
			}
		}

		/// <summary>
		/// Progress is not clamped: with Threshold 5 and value 4, adding 3 gives 7 and completes
		/// the mission.
		/// </summary>
		public PersistenceTableAsFlags IncrementProgress(ref List<NetMessage> updateMessages, long amount)
		{
			return SetProgress(ref updateMessages, CurrentValue + amount);
		}

		/// <summary>
		/// The completion event fires only on the change from incomplete to complete, and setting a
		/// lower value never clears IsComplete. A message is queued and the Player table flagged
		/// only when the value or the completion state changed.
		/// </summary>
		public PersistenceTableAsFlags SetProgress(ref List<NetMessage> updateMessages, long value)
		{
			var changedTables = PersistenceTableAsFlags.None;

			var oldValue = CurrentValue;
			var oldComplete = IsComplete;

			// take update
			CurrentValue = value;

			// does this complete it?
			if (CurrentValue >= Data.Threshold && !oldComplete)
			{
				IsComplete = true;
				Collection.GameEventDispatcher.Fire(ref updateMessages, GameScriptEvent.CompleteDailyMission);
			}

			if (oldValue != CurrentValue || oldComplete != IsComplete)
			{
				XList.GetAndCreateIfNull(ref updateMessages).Add(new DailyMissionProgressUpdate_FeCl(Guid, CurrentValue, IsComplete));
				changedTables |= PersistenceTableAsFlags.Player;
			}

			return changedTables;
		}

		/// <summary>
		/// Three filters apply in turn: the event flags overlap, the match type fits the condition
		/// context, and for mission-completion events the completed guid matches
		/// TriggerConditionEvalStr. An empty TriggerConditionEvalStr accepts any completed mission.
		/// </summary>
		public bool MatchesContext(GameScriptEventSet gameEvent, MatchType matchType, object context)
		{
			if (!(Data.GameScriptEvent & gameEvent).HasAnyFlags)
			{
				return false;
			}

			if (!GameScript.MatchesConditionContext(matchType, Data.ConditionContext))
			{
				return false;
			}

			if (gameEvent.HasFlags(GameScriptEvent.CompleteMission))
			{
				// TriggerConditionEvalStr is a string representation of guid for a mission
				if (!Log.Verify(context is GUID))
				{
					return false;
				}

				GUID completedMissionGuid = ((GUID)context);

				if (!string.IsNullOrEmpty(Data.TriggerConditionEvalStr))
				{
					if (!GUID.TryParse(Data.TriggerConditionEvalStr, out var missionToSearchFor))
					{
						Log.LogWarning("Failed to parse {0} as mission guid in daily mission: {1}[{2}]", Data.TriggerConditionEvalStr, Data.Name, Data.Guid);
						return false;
					}

					// The GUID of the mission that was just completed does not match what we're searching for
					if (missionToSearchFor != completedMissionGuid)
					{
						return false;
					}
				}
			}

			return true;
		}

		public SDailyMissionState SerializeForClient()
		{
			return State.SerializeForClient();
		}

		public override string ToString()
		{
			return string.Format("SDailyMission(guid:{0},isComplete:{1},value:{2})", Guid, IsComplete, CurrentValue);
		}
	}
}

// The game server's stand-in (not the real server rebuilt): the missions in the games. A story game is set up from the
// account's mission state as the stand-alone start sets it up (MissionController.BuildGameSetup, with the mission's
// script); its end gives the mission's rewards and completion (BaseGameMode.GetRewards, applied by SRewardsController).
// Each game that the server sets up gets the script of each of its players' active daily missions of the player's match
// type (SDailyMissionState.InitializeScript, as the stand-alone story start adds them); at the game's end each mission
// progresses by what the script counted for the player (SDailyMissionState.GetProgressVariableName), the client told.
using System.Collections.Generic;
using System.Linq;
using BrisaTec.Util;

namespace BrisaTec.Ccg.ServerStandIn
{
	public partial class GameServer
	{
		// The story mission asked for (the account's first in progress when none is named), once it is in progress or complete.
		private GameSetup storySetup(PlayerData data, GUID missionGuid, string locale)
		{
			MissionState missions = data.Missions;
			MissionData mission = missionGuid.IsValid ? MTSingleton<WorldDatabase>.Instance.GetMission(missionGuid) : missions?.GetFirstInProgress(true);
			if (mission == null || missions == null || !(missions.IsInProgress(mission.Guid) || missions.IsComplete(mission.Guid)))
			{
				return null;
			}
			return MissionController.BuildGameSetup(rng, serverSettings.GameSettings, data.AccountId, data.Level, data.Difficulty, mission, locale);
		}

		// The game's script gets each player's active daily missions of the player's match type.
		private static void addDailyMissions(SGame sgame, Account[] players)
		{
			GameSetup setup = sgame.GameSetup;
			ScenarioScript script = sgame.ScenarioScript ?? setup.Scenario ?? new ScenarioScript();
			int added = 0;
			foreach (Account account in players)
			{
				PlayerSetup seat = setup.players.Find(player => player.id == account.Data.AccountId && !player.isAi);
				List<GUID> missions = seat != null ? ((IPlayerData)account.Data).DailyMissionCollection?.GetActiveDailyAndBreadcrumbMissionGuids(seat.MatchType) : null;
				foreach (GUID mission in missions ?? new List<GUID>())
				{
					SDailyMissionState.InitializeScript(script, setup, seat, mission);
					++added;
				}
			}
			if (added > 0)
			{
				setup.Scenario = script;
				if (sgame.players.Count > 0)
				{
					// a game under way (a puzzle's) runs the script from here on
					sgame.SetScenarioScript(script);
				}
			}
		}

		// The game is over: the account's daily missions progress by what the game's script counted for its seat.
		private void progressDailyMissions(Account account, SGame sgame)
		{
			Dictionary<string, object> counted = sgame.ScenarioScript?.KeyValueStore;
			SDailyMissionCollection missions = ((IPlayerData)account.Data).DailyMissionCollection;
			int seat = sgame.GameSetup.FindPlayerIndex(account.Data.AccountId);
			foreach (SDailyMission mission in missions?.DailyAndBreadcrumbMissions.ToList() ?? new List<SDailyMission>())
			{
				object amount;
				if (counted != null && counted.TryGetValue(SDailyMissionState.GetProgressVariableName(seat, mission.Guid), out amount) && amount is long)
				{
					progressDailyMission(account, mission.Guid, (long)amount);
				}
			}
		}
	}
}

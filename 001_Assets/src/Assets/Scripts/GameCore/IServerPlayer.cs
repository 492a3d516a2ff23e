/*
 * Adds long progress amounts to a player's daily missions and achievements by GUID.
 */
namespace BrisaTec.Ccg {
	public interface IServerPlayer {
		void DailyMissionProgressIncrement(GUID dailyMissionGuid, long incrementAmount);
		void AchievementProgressIncrement(GUID achievementGuid, long incrementAmount);
	}
}

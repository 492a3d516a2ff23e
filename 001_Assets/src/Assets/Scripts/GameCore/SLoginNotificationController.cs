using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The server side of the login notifications (a stand-alone client runs it): which ones the player has seen.</summary>
	public static class SLoginNotificationController
	{
		/// <summary>Marks the notification as seen by the player, so that it is not shown again.</summary>
		public static void AcknowledgeNotification(ILog log, GUID loginNotificationGuid, IPlayerData playerData)
		{
			if (!loginNotificationGuid.IsValid || playerData == null)
			{
				log.Log(LogLevel.Warning, "AcknowledgeNotification: no notification or player");
				return;
			}
			if (playerData.PlayerLoginNotificationData == null)
			{
				playerData.PlayerLoginNotificationData = new Dictionary<GUID, PlayerLoginNotificationData>();
			}
			PlayerLoginNotificationData data;
			if (!playerData.PlayerLoginNotificationData.TryGetValue(loginNotificationGuid, out data))
			{
				data = new PlayerLoginNotificationData();
				playerData.PlayerLoginNotificationData.Add(loginNotificationGuid, data);
			}
			data.Acknowledged = true;
		}
	}
}

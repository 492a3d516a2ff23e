using System;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The notifications that the device shows while the game is not running (a reminder of the story mission). Each is
	/// kept by its id until it fires, is canceled or all are cleared; the device's own notification service is not
	/// rebuilt: a notification that comes due is logged.
	/// </summary>
	public class LocalNotificationController : GlobalSingleton<LocalNotificationController>
	{
		/// <summary>A button of a notification.</summary>
		public class Action
		{
			public string Identifier;
			public string Title;
		}

		private class Scheduled
		{
			public DateTime FireDateUtc;
			public string Title;
			public string Body;
		}

		private readonly Dictionary<int, Scheduled> scheduled = new Dictionary<int, Scheduled>();

		/// <summary>Schedules the notification with this id (in place of the one that had it) for the fire date.</summary>
		public void SendNotification(int id, DateTime fireDate, string title, string body, NotificationImportance importance, Color32? color, bool sound, bool vibrate, bool lights, string bigIcon, string soundName, string channel, Action[] actions)
		{
			scheduled[id] = new Scheduled { FireDateUtc = fireDate.ToUniversalTime(), Title = title, Body = body };
			XDebug.Log("Notification {0} scheduled for {1:u}: {2}", id, fireDate.ToUniversalTime(), body);
		}

		public void CancelNotification(int id)
		{
			scheduled.Remove(id);
		}

		public void ClearNotifications()
		{
			scheduled.Clear();
		}

		private void Update()
		{
			if (scheduled.Count == 0)
			{
				return;
			}
			DateTime now = DateTime.UtcNow;
			List<int> due = null;
			foreach (var entry in scheduled)
			{
				if (entry.Value.FireDateUtc <= now)
				{
					(due ?? (due = new List<int>())).Add(entry.Key);
				}
			}
			if (due == null)
			{
				return;
			}
			foreach (int id in due)
			{
				XDebug.Log("Notification {0}: {1} - {2}", id, scheduled[id].Title, scheduled[id].Body);
				scheduled.Remove(id);
			}
		}
	}
}

using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The player's daily and breadcrumb missions (and the weekly chest), shown in the escape menu's boxed submenu: one
	/// tile per mission of the client's daily mission collection, updated as the server reports progress.
	/// </summary>
	public class DailyMissionsPanel : XPanel
	{
		/// <summary>The display of one mission: its progress as last shown.</summary>
		public class MissionTile
		{
			public GUID Guid;
			public bool TileInteractable = true;
			public long CurrentValue;
			public bool IsComplete;

			/// <summary>Shows the mission's progress from the client's collection again.</summary>
			public void UpdateDisplay(bool animate)
			{
				var collection = GlobalSingleton<ClientController>.Instance.DailyMissionCollection;
				CDailyMission mission = collection != null ? collection.Get(Guid) : null;
				if (mission == null)
				{
					return;
				}
				CurrentValue = mission.CurrentValue;
				IsComplete = mission.IsComplete;
			}
		}

		public static DailyMissionsPanel Instance { get; private set; }

		public static bool IsInstantiated
		{
			get { return Instance != null; }
		}

		public readonly MissionTile WeeklyChestMission = new MissionTile();
		private readonly List<MissionTile> tiles = new List<MissionTile>();

		public IEnumerable<MissionTile> DailyAndBreadcrumbMissions
		{
			get { return tiles; }
		}

		/// <summary>Shows the panel under the parent (making it there the first time) with the missions of now.</summary>
		public static void Show(Transform parent)
		{
			if (Instance == null)
			{
				var go = new GameObject("DailyMissionsPanel");
				go.transform.SetParent(parent, false);
				Instance = go.AddComponent<DailyMissionsPanel>();
			}
			else if (Instance.transform.parent != parent)
			{
				Instance.transform.SetParent(parent, false);
			}
			Instance.Reinitialize();
			Instance.Show(false);
		}

		/// <summary>One tile per mission of the collection; the player has now seen these missions.</summary>
		public void Reinitialize()
		{
			tiles.Clear();
			var client = GlobalSingleton<ClientController>.Instance;
			if (!client.HasDailyMissionCollection)
			{
				return;
			}
			foreach (var mission in client.DailyMissionCollection.DailyAndBreadcrumbMissions)
			{
				AddBreadcrumbMission(mission.Guid);
			}
			client.LastViewedDailyMissions = client.CurrentDailyMissionsChecksum;
		}

		public void UpdateProgress(GUID missionGuid)
		{
			MissionTile tile = tiles.Find(t => t.Guid == missionGuid);
			if (tile != null)
			{
				tile.UpdateDisplay(true);
			}
		}

		public void AddBreadcrumbMission(GUID missionGuid)
		{
			if (tiles.Exists(t => t.Guid == missionGuid))
			{
				return;
			}
			var tile = new MissionTile { Guid = missionGuid };
			tile.UpdateDisplay(false);
			tiles.Add(tile);
		}

		/// <summary>Takes off the tiles of the missions that left the collection.</summary>
		public void RemoveCompletedBreadCrumbMission()
		{
			var collection = GlobalSingleton<ClientController>.Instance.DailyMissionCollection;
			tiles.RemoveAll(t => collection == null || collection.Get(t.Guid) == null);
		}

		protected override void OnDestroy()
		{
			if (Instance == this)
			{
				Instance = null;
			}
			base.OnDestroy();
		}
	}
}

using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The player's daily and breadcrumb missions (and the weekly chest), shown by the main menu's Missions button and in
	/// the escape menu's boxed submenu: one tile per mission of the client's daily mission collection, each with its
	/// display (GameDatabase's DailyMission, made under MissionContainer) whose claim button claims a complete mission and
	/// whose reroll button rerolls an incomplete one; updated as the server reports progress. Shown, it asks the server for
	/// the missions due.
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
			/// <summary>The mission's display in the panel; none for the weekly chest.</summary>
			public DailyMission Display;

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
				if (Display != null)
				{
					Display.Initialize(mission);
					Display.RerollButtonAvailable = !IsComplete;
				}
			}
		}

		/// <summary>Where the missions' displays are made (the panel itself when none is set).</summary>
		public Transform MissionContainer;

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
			Instance.Show(false);
		}

		protected override void Awake()
		{
			base.Awake();
			if (Instance == null)
			{
				Instance = this;
			}
		}

		/// <summary>Shows the missions of now, and asks the server for the ones due.</summary>
		public override void Show(bool immediate = false)
		{
			base.Show(immediate);
			Reinitialize();
			SDailyMissionCollection.RefreshDailyMissions();
		}

		/// <summary>One tile per mission of the collection; the player has now seen these missions.</summary>
		public void Reinitialize()
		{
			tiles.ForEach(destroyDisplay);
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
			if (XDebug.Verify(GameDatabase.Instance.prefabs.DailyMission != null, "DailyMissionsPanel: no DailyMission prefab"))
			{
				tile.Display = Instantiate(GameDatabase.Instance.prefabs.DailyMission, MissionContainer != null ? MissionContainer : transform, false);
				ProxyButton.VerifySetButtonClickHandler(tile.Display.ClaimButton, () => claim(tile));
				ProxyButton.VerifySetButtonClickHandler(tile.Display.RerollButton, () => reroll(tile));
				tile.Display.AnimateIn();
			}
			tile.UpdateDisplay(false);
			tiles.Add(tile);
		}

		/// <summary>Takes off the tiles of the missions that left the collection.</summary>
		public void RemoveCompletedBreadCrumbMission()
		{
			var collection = GlobalSingleton<ClientController>.Instance.DailyMissionCollection;
			tiles.FindAll(t => collection == null || collection.Get(t.Guid) == null).ForEach(destroyDisplay);
			tiles.RemoveAll(t => collection == null || collection.Get(t.Guid) == null);
		}

		// The claim of a complete mission: the server gives its rewards and takes it out of the collection.
		private void claim(MissionTile tile)
		{
			tile.Display.IsClaimEnabled = false;
			GlobalSingleton<ClientController>.Instance.ClaimDailyMissionReward(tile.Guid, this, (message, context) => Reinitialize());
		}

		// The reroll of a mission: the server puts another in its place (once a day).
		private void reroll(MissionTile tile)
		{
			tile.Display.RerollButtonAvailable = false;
			GlobalSingleton<ClientController>.Instance.DailyMissionReroll(tile.Guid, (message, context) => Reinitialize());
		}

		private static void destroyDisplay(MissionTile tile)
		{
			if (tile.Display != null)
			{
				Destroy(tile.Display.gameObject);
			}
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

using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The player's daily and breadcrumb missions (and the weekly chest), shown by the main menu's Missions button and in
	/// the escape menu's boxed submenu: one tile per mission slot of the client's daily mission collection (a daily slot
	/// stays empty until the server gives it a mission), each with its display (GameDatabase's DailyMission, made under
	/// MissionContainer) whose claim button claims the mission once complete and whose reroll button has the server put
	/// another in its place; updated as the server reports progress. Shown, it asks the server for the missions due.
	/// </summary>
	public class DailyMissionsPanel : XPanel
	{
		/// <summary>The display of one mission slot: its mission's progress as last shown.</summary>
		public class MissionTile
		{
			/// <summary>The collection's mission in the slot (its guid changes as the server fills, rerolls or clears it).</summary>
			public CDailyMission Mission;
			public bool TileInteractable = true;
			public long CurrentValue;
			public bool IsComplete;
			/// <summary>The mission's display in the panel; none for the weekly chest.</summary>
			public DailyMission Display;

			public GUID Guid
			{
				get { return Mission != null ? Mission.Guid : GUID.Invalid; }
			}

			/// <summary>Shows the slot's mission again: its progress, its claim and reroll; an empty slot shows nothing.</summary>
			public void UpdateDisplay(bool animate)
			{
				if (Mission == null)
				{
					return;
				}
				CurrentValue = Mission.CurrentValue;
				IsComplete = Mission.IsComplete;
				if (Display == null)
				{
					return;
				}
				Display.gameObject.SetActive(Guid.IsValid);
				if (Guid.IsValid)
				{
					var client = GlobalSingleton<ClientController>.Instance;
					Display.Initialize(Mission);
					Display.RerollButtonAvailable = !IsComplete && client.DailyMissionCollection.IsRerollAvailable(client.GameSettings, client.ServerTimeUtc);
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

		/// <summary>One tile per mission slot of the collection; the player has now seen these missions.</summary>
		public void Reinitialize()
		{
			tiles.ForEach(destroyDisplay);
			tiles.Clear();
			var client = GlobalSingleton<ClientController>.Instance;
			if (!client.HasDailyMissionCollection)
			{
				return;
			}
			client.DailyMissionCollection.DailyMissions.ForEach(addTile);
			client.DailyMissionCollection.BreadcrumbMissions.ForEach(addTile);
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
			var collection = GlobalSingleton<ClientController>.Instance.DailyMissionCollection;
			CDailyMission mission = collection != null ? collection.Get(missionGuid) : null;
			if (mission != null && !tiles.Exists(t => t.Guid == missionGuid))
			{
				addTile(mission);
			}
		}

		/// <summary>Takes off the tiles of the breadcrumb missions that left the collection; a daily slot left empty shows nothing.</summary>
		public void RemoveCompletedBreadCrumbMission()
		{
			var collection = GlobalSingleton<ClientController>.Instance.DailyMissionCollection;
			foreach (MissionTile tile in tiles.FindAll(t => collection == null || !collection.DailyMissions.Contains(t.Mission) && !collection.BreadcrumbMissions.Contains(t.Mission)))
			{
				destroyDisplay(tile);
				tiles.Remove(tile);
			}
			updateDisplays();
		}

		private void addTile(CDailyMission mission)
		{
			var tile = new MissionTile { Mission = mission };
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

		// The claim of a complete mission: the server gives its rewards and takes it out of its slot.
		private void claim(MissionTile tile)
		{
			tile.Display.IsClaimEnabled = false;
			GlobalSingleton<ClientController>.Instance.ClaimDailyMissionReward(tile.Guid, this, (message, context) => updateDisplays());
		}

		// The reroll of a mission: the server puts another in its slot (and allows no other reroll for the day).
		private void reroll(MissionTile tile)
		{
			tile.Display.RerollButtonAvailable = false;
			GlobalSingleton<ClientController>.Instance.DailyMissionReroll(tile.Guid, (message, context) => updateDisplays());
		}

		private void updateDisplays()
		{
			tiles.ForEach(t => t.UpdateDisplay(true));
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

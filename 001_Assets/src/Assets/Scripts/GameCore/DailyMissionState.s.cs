/*
 * Holds the mission state records that CDailyMissionCollection wraps, and builds the game-script
 * trigger that advances one mission during a match. The collection checksum chains per-mission
 * CRCs over the daily list, then the breadcrumb list. Each mission adds only its GUID and
 * completion flag, and only when its GUID is valid, so progress updates and placeholders leave the
 * checksum unchanged. SetValues copies into an existing record, so every holder of that reference
 * sees the new mission.
 */
using BrisaTec.Util;
using System;

namespace BrisaTec.Ccg
{
	public class SDailyMissionStateCollection
	{
		public const int MaxDailyMissions = 3;
		public System.Collections.Generic.List<SDailyMissionState> DailyMissions;
		public System.Collections.Generic.List<SDailyMissionState> BreadcrumbMissions;
		[DoNotTransmit]
		public System.Collections.Generic.List<GUID> CompletedBreadcrumbMissions;
		public DateTime LastDailyMissionRefresh;
		public DateTime LastReroll;
		[DoNotTransmit]
		public ulong RollSeed;

		public uint Checksum(uint crc = 0)
		{
			if (DailyMissions != null)
			{
				foreach (var mission in DailyMissions)
				{
					crc = mission.Checksum(crc);
				}
			}

			if (BreadcrumbMissions != null)
			{
				foreach (var mission in BreadcrumbMissions)
				{
					crc = mission.Checksum(crc);
				}
			}

			return crc;
		}
	}

	public class SDailyMissionState
	{
		public GUID Guid;
		public long CurrentValue;
		public bool IsComplete;

		private SDailyMissionState() { }

		public SDailyMissionState(GUID guid)
		{
			Guid = guid;
		}

		/// <summary>
		/// Without mission data the Verify fails and no trigger is added. The trigger fires on the
		/// mission's events; when both a target-flag check and a trigger condition exist they are
		/// joined with AND, when only one exists it is used alone, and with neither the trigger has
		/// no condition. Its action adds ValueEval to the mission's progress.
		/// </summary>
		public static void InitializeScript(ScenarioScript script, GameSetup gameSetup, PlayerSetup playerSetup, GUID dailyMissionGuid)
		{
			var data = MTSingleton<DailyMissionDatabase>.Instance.Get(dailyMissionGuid);
			if (!XDebug.Verify(data != null)) return;

			int playerId = gameSetup.FindPlayerIndex(playerSetup.id);
			GameScriptTrigger trigger = new GameScriptTrigger()
			{
				Name = GetScriptTriggerName(playerId, dailyMissionGuid),
				Events = data.GameScriptEvent,
			};

			IEval<long> targetFlagsEval = null;
			IEval<long> triggerConditionEval = data.TriggerConditionEval;
			if (data.TargetFlags != TargetFlagPreset.None)
			{
				targetFlagsEval = new EvalCanTarget(gameSetup.FindPlayerIndex(playerSetup.id), data.TargetFlags);
			}
			if (targetFlagsEval != null && triggerConditionEval != null)
			{
				trigger.AddCondition(new GameScriptConditionEval(new EvalBoolAnd(targetFlagsEval, triggerConditionEval)));
			}
			else if (targetFlagsEval != null || triggerConditionEval != null)
			{
				trigger.AddCondition(new GameScriptConditionEval(targetFlagsEval ?? triggerConditionEval));
			}

			trigger.AddAction(new GameScriptActionDailyMissionProgressIncrement(playerSetup, dailyMissionGuid, data.ValueEval));

			script.AddSessionTrigger(trigger);
		}

		public static string GetScriptTriggerName(int playerIndex, GUID missionGuid)
		{
			return string.Format("Player[{0}].DailyMission[{1}]", playerIndex, missionGuid);
		}

		public static string GetProgressVariableName(int playerIndex, GUID missionGuid)
		{
			return string.Format("Player[{0}].DailyMission[{1}].Progress", playerIndex, missionGuid);
		}

		public SDailyMissionState Clone()
		{
			return new SDailyMissionState(Guid)
			{
				CurrentValue = CurrentValue,
				IsComplete = IsComplete,
			};
		}

		public SDailyMissionState SerializeForClient()
		{
			return new SDailyMissionState(Guid)
			{
				CurrentValue = CurrentValue,
				IsComplete = IsComplete,
			};
		}

		/// <summary>
		/// An empty slot: invalid GUID, zero progress, not complete.
		/// </summary>
		public static SDailyMissionState SerializeForClientPlaceholder()
		{
			return new SDailyMissionState(GUID.Invalid)
			{
				CurrentValue = 0,
				IsComplete = false,
			};
		}

		/// <summary>
		/// Example: a placeholder returns crc unchanged; a valid mission adds its GUID value and
		/// then IsComplete, in that order.
		/// </summary>
		public uint Checksum(uint crc)
		{
			if (Guid != GUID.Invalid)
			{
				crc = CRC32.Add(Guid.value, crc);
				crc = CRC32.Add(IsComplete, crc);
			}
			return crc;
		}

		public void SetValues(SDailyMissionState other)
		{
			Guid = other.Guid;
			CurrentValue = other.CurrentValue;
			IsComplete = other.IsComplete;
		}
	}
}

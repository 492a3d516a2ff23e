using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The action of a daily mission's trigger: adds the mission's value for the event to the player's progress (the
	/// script variable of the mission, which the server reads at the game's end); in stand-alone play the client's saved
	/// progress of the shown game as well.
	/// </summary>
	public class GameScriptActionDailyMissionProgressIncrement : IGameScriptAction
	{
		public PlayerSetup PlayerSetup;
		public GUID DailyMissionGuid;
		public IEval<long> ValueEval;

		public GameScriptActionDailyMissionProgressIncrement(PlayerSetup playerSetup, GUID dailyMissionGuid, IEval<long> valueEval)
		{
			PlayerSetup = playerSetup;
			DailyMissionGuid = dailyMissionGuid;
			ValueEval = valueEval;
		}

		public void Initialize(GameScriptTrigger trigger, bool isSessionTrigger)
		{
		}

		public void Execute(ref GameScriptContext context)
		{
			long amount = ValueEval != null ? GameScriptEval.Evaluate(ValueEval, ref context) : 1;
			if (amount <= 0 || !XDebug.Verify(PlayerSetup != null && context.SGame != null))
			{
				return;
			}
			// an event of a player (a card played, a match won) counts for that player's missions only
			int playerIndex = context.SGame.GameSetup.FindPlayerIndex(PlayerSetup.id);
			if (context.Player != null && context.Player.Index != playerIndex)
			{
				return;
			}
			if (context.KeyValueStore != null)
			{
				string name = SDailyMissionState.GetProgressVariableName(playerIndex, DailyMissionGuid);
				object progress;
				context.KeyValueStore[name] = (context.KeyValueStore.TryGetValue(name, out progress) && progress is long ? (long)progress : 0) + amount;
			}
			if (context.Presentation != null && context.Presentation.IsActive && GlobalSingleton<ClientController>.IsInstantiated
				&& GlobalSingleton<ClientController>.Instance.IsStandAlone)
			{
				GlobalSingleton<ClientController>.Instance.HandleStandaloneDailyMissionProgressIncrement(DailyMissionGuid, amount);
			}
		}
	}
}

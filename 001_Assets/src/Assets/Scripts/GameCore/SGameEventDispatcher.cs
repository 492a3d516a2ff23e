using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Hands the game events of a player (a mission completed, a daily mission completed, ...) to those who listen
	/// (the player's daily missions: SDailyMissionCollection.OnGameEvent); the messages they produce for the client are
	/// added to updateMessages.
	/// </summary>
	public class SGameEventDispatcher
	{
		public delegate void GameEventHandler(ref List<NetMessage> updateMessages, GameScriptEventSet gameEvent, MatchType matchType, object context, int value);

		public event GameEventHandler GameEvent;

		public void Fire(ref List<NetMessage> updateMessages, GameScriptEventSet gameEvent, MatchType matchType = MatchType.None, object context = null, int value = 1)
		{
			GameEvent?.Invoke(ref updateMessages, gameEvent, matchType, context, value);
		}
	}
}

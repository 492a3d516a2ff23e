/*
 * Tells the client to start a multiplayer game, with the game's setup and an account id.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A multiplayer game to start.</summary>
	[Serializable]
	public class StartMultiplayerGame_FeCl : NetMessage
	{
		public DBID AccountId;
		public GameSetup GameSetup;

		public StartMultiplayerGame_FeCl()
		{
			EMessage = EMessage.StartMultiPlayerGame;
		}
	}
}

/*
 * Carries one action of a game with checksums of the game state taken before and after it, plus
 * sync and flag values, under EMessage.GameAction.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>An action the local player played, with the game's checksums before and after it.</summary>
	[Serializable]
	public class GameActionMessage : NetMessage
	{
		public DBID GameId;
		public int Index;
		public int Player;
		public GameAction Action;
		public uint PreChecksum;
		public uint PostChecksum;
		public int GameSyncCounter;
		public int MovesConsidered;
		public int Flags;

		public GameActionMessage()
		{
			EMessage = EMessage.GameAction;
		}

		/// <summary>
		/// Chains to the parameterless constructor, so EMessage is set before Token and the fields
		/// are filled in.
		/// </summary>
		public GameActionMessage(ulong token, DBID gameId, int index, int player, GameAction action, uint preChecksum, uint postChecksum, int gameSyncCounter, int movesConsidered, int flags) : this()
		{
			Token = token;
			GameId = gameId;
			Index = index;
			Player = player;
			Action = action;
			PreChecksum = preChecksum;
			PostChecksum = postChecksum;
			GameSyncCounter = gameSyncCounter;
			MovesConsidered = movesConsidered;
			Flags = flags;
		}
	}
}

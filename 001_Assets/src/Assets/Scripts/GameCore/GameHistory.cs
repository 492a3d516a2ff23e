using System;
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The moves of a game in order, each with the player's account, the checksums of the game before and after it and
	/// its time from the start of the game; what a replay or a reconnect plays again.
	/// </summary>
	[Serializable]
	public class GameHistory
	{
		[Serializable]
		public class Node
		{
			/// <summary>Where the move stands in the history.</summary>
			public int Index;
			public ulong Token;
			public DBID AccountId;
			public GameAction Action;
			public uint PreChecksum;
			public uint PostChecksum;
			/// <summary>Milliseconds from the history's BeginTime.</summary>
			public long Time;
			[OmitIfDefault]
			public int MovesConsidered;
			/// <summary>The game after the move (kept on this machine only, for checking).</summary>
			[NonSerialized, OmitFromChecksum]
			public SGame SGame;
		}

		public List<Node> history = new List<Node>();
		/// <summary>Unix time in milliseconds at which the game began.</summary>
		public long BeginTime;

		public int Count => history.Count;
		public Node this[int index] => history[index];

		/// <summary>Starts the clock: the game began offsetMilliseconds ago.</summary>
		public void Init( long offsetMilliseconds )
		{
			BeginTime = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - offsetMilliseconds;
		}

		public void Add( ulong token, DBID accountId, GameAction action, uint preChecksum, uint postChecksum, SGame sgame, int movesConsidered )
		{
			history.Add( new Node
			{
				Index = history.Count,
				Token = token,
				AccountId = accountId,
				Action = action,
				PreChecksum = preChecksum,
				PostChecksum = postChecksum,
				Time = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - BeginTime,
				MovesConsidered = movesConsidered,
				SGame = sgame,
			} );
		}

		/// <summary>Appends a move recorded elsewhere (a replay's moves after its record), with its checksums.</summary>
		public void Add( Node node ) => history.Add( node );

		public void Clear() => history.Clear();
		public void RemoveAt( int index ) => history.RemoveAt( index );
		public int FindIndex( Predicate<Node> match ) => history.FindIndex( match );

		/// <summary>The history up to (not including) the move of that index; all of it when the index is past the end or negative.</summary>
		public GameHistory Clone( int targetAction = -1 )
		{
			int count = targetAction < 0 || targetAction > history.Count ? history.Count : targetAction;
			var clone = new GameHistory { BeginTime = BeginTime };
			clone.history.AddRange( history.GetRange( 0, count ) );
			return clone;
		}
	}
}

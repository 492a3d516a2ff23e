/*
 * Match modes, permission bits and queue kinds. MatchType.Count is 13 and includes None,
 * MatchQueueType.Last is 5, and AllowAny is AllowAi | AllowPlayer = 3.
 */
namespace BrisaTec.Ccg {
	using System;

	/// <summary>
	/// The underlying type is int.
	/// </summary>
	public enum MatchType {
		None = 0,
		Demo,
		Practice,
		Story,
		Brawl,
		Gauntlet,
		Versus,
		Ranked,
		Arena,
		TwoHG,
		Puzzle,
		Trials,
		Tourney,
		Count
	}

	[Flags]
	public enum MatchFlags {
		AllowAi = 1 << 0,
		AllowPlayer = 1 << 1,
		QMode = 1 << 2,
		AllowQmode = 1 << 3,
		AllowExpandedWindow = 1 << 4,
		AllowAny = AllowAi | AllowPlayer,
	}

	public enum MatchQueueType {
		OneV1,
		Arena,
		TwoHG,
		TwoHGvsAi,
		OneV1_AiOnly,
		Last
	}
}

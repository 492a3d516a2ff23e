using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// How one player's game ended: who it was (account, name, portrait, mob, deck, level, RP), whether it won or lost,
	/// whether its opponent was human, and the rewards it got.
	/// </summary>
	[Serializable]
	public class GameResultPlayer
	{
		public DBID AccountId;
		[OmitIfDefault]
		public PlayerSetupFlags Flags;
		public MatchType MatchType;
		public string Name;
		[OmitIfDefault]
		public GUID Portrait;
		[OmitIfDefault]
		public GUID MobGuid;
		[OmitIfDefault]
		public DBID DeckId;
		[OmitIfDefault]
		public int RP;
		[OmitIfDefault]
		public int Level;
		public bool IsWinner;
		public bool IsLoser;
		public bool HadHumanOpponent;
		public Rewards Rewards;

		GameResultPlayer()
		{
		}

		public GameResultPlayer( DBID accountId, PlayerSetupFlags flags, MatchType matchType, string name, GUID portrait, GUID mobGuid, DBID deckId, int rp, int level,
			bool isWinner, bool isLoser, bool hadHumanOpponent, Rewards rewards )
		{
			AccountId = accountId;
			Flags = flags;
			MatchType = matchType;
			Name = name;
			Portrait = portrait;
			MobGuid = mobGuid;
			DeckId = deckId;
			RP = rp;
			Level = level;
			IsWinner = isWinner;
			IsLoser = isLoser;
			HadHumanOpponent = hadHumanOpponent;
			Rewards = rewards;
		}

		public override string ToString()
		{
			return string.Format( "GameResultPlayer({0} {1}{2})", Name, AccountId, IsWinner ? " won" : IsLoser ? " lost" : " tied" );
		}
	}
}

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

		/// <summary>The kind of game that a deck's record counts this one as: casual (practice, versus, 2v2) or ranked,
		/// against a human or the AI; Invalid for the other modes, whose decks keep no record.</summary>
		public CompactGameMode CompactGameMode
		{
			get
			{
				switch ( MatchType )
				{
					case MatchType.Ranked:
						return HadHumanOpponent ? CompactGameMode.RHu : CompactGameMode.RAi;
					case MatchType.Practice:
					case MatchType.Versus:
					case MatchType.TwoHG:
						return HadHumanOpponent ? CompactGameMode.CHu : CompactGameMode.CAi;
					default:
						return CompactGameMode.Invalid;
				}
			}
		}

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

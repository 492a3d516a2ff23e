/*
 * Builds and scores practice matches, in which the local player faces an AI opponent and earns no
 * rewards. BuildGameSetup checks that both players have decks, initializes each one through
 * initializePlayer and makes player 2 an AI controlled by player 1, copying player 1's portrait
 * and level. Any failed step returns null. GetRewards returns null, and the preview reports zero
 * for everything.
 */
namespace BrisaTec.Ccg {
  using BrisaTec.Util;

  public class Practice : BaseGameMode {
    public static GameSetup BuildGameSetup(IRng rng, GameSettings gameSettings, PlayerSetup player1, PlayerSetup player2, string locale) {
      if (!XDebug.Verify(player1 != null && player2 != null && player1.deck != null && player2.deck != null)) {
        return null;
      }

      player1.MatchType = MatchType.Practice;
      if (!initializePlayer(gameSettings, player1)) {
        return null;
      }
      player1.TurnTime = 0;

      // Player 2's ID uses a fixed incrementor of 1 rather than one derived from player 1.
      player2.id = DBID.Generate(DBID.Class.Player, 1);
      player2.portrait = player1.portrait;
      player2.Level = player1.Level;
      player2.MatchType = MatchType.Practice;
      if (!initializePlayer(gameSettings, player2)) {
        return null;
      }
      player2.TurnTime = 0;
      player2.controller = player1.id;
      player2.isAi = true;
      
      player2.AIData = new AIData();
      player2.AIData.aiType = AIType.Default;
      player2.AIData.Initialize();

      GameSetup setup = new GameSetup(DBID.Generate(DBID.Class.Game), 0, MatchType.Practice, GameMode.FreeForAll) {
        players = { player1, player2 },
        // Practice games have no set Rng.
      };
      return setup;
    }

    public static Rewards GetRewards(IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult) {
      return null;
    }

    public static void GetRewardsPreview(IServerSettings serverSettings, IPlayerData playerData, out int Coin, out bool BonusCoin, out int Xp, out int EmblemChance, out int SingleCardReward) {
      Coin = 0;
      BonusCoin = false;
      Xp = 0;
      EmblemChance = 0;
      SingleCardReward = 0;
    }
  }
}

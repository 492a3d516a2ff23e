/*
 * Static rules for the puzzle game mode. Progress is a map from puzzle group to a 64-bit mask in
 * which bit subindex is set once that puzzle is completed. A puzzle is unlocked if completed, if
 * its group has no positive rule in the puzzle database, or if the previous group has at least the
 * rule's number of completed puzzles. Games are built from a loaded SGame cached on the PuzzleData
 * and cloned per match, and rewards are only granted while the puzzle is not yet completed.
 */
namespace BrisaTec.Ccg {
  using BrisaTec.Util;
  using System.Collections.Generic;

  public class Puzzle : BaseGameMode {
    /// <summary>
    /// False below level 2; with no progress yet, any puzzle in the database counts as a cue;
    /// otherwise a puzzle whose cue level is reached and that is unlocked but not completed is
    /// needed.
    /// </summary>
    public static bool PuzzleHasCue(
      Dictionary<int, ulong> puzzleProgress,
      int playerLevel
    ) {
      if(playerLevel < 2) {
        return false;
      }

      var dbase = WorldDatabase.PuzzleDatabase;
      if(!XDebug.Verify(dbase != null)) {
        return false;
      }

      if(puzzleProgress == null) {
        return dbase.Data != null && dbase.Data.Count > 0;
      }

      foreach(var d in dbase.Data) {
        if(playerLevel >= d.cue && IsUnlocked(puzzleProgress, d.guid) && !IsCompleted(puzzleProgress, d.guid)) {
          return true;
        }
      }
      return false;
    }
    

    public static bool HasNextPuzzle(GUID guid) {
      var puzzleData = WorldDatabase.GetPuzzleData(guid);
      if(!XDebug.Verify(puzzleData != null)) {
        return false;
      }

      var dbase = WorldDatabase.PuzzleDatabase;
      if(!XDebug.Verify(dbase != null)) {
        return false;
      }

      // Next puzzle means the next row by index, regardless of group or unlock state.
      return puzzleData.index+1 < dbase.Data.Count;
    }

    public static bool IsUnlocked(Dictionary<int, ulong> puzzleProgress, GUID guid) {
      var puzzleData = WorldDatabase.GetPuzzleData(guid);
      if(!XDebug.Verify(puzzleData != null)) {
        return false;
      }

      // Completed puzzles are unlocked.
      if(puzzleProgress != null && puzzleProgress.ContainsKey(puzzleData.group) && ((puzzleProgress[puzzleData.group]) & (1ul<<puzzleData.subindex)) != 0) {
        return true;
      }

      if(!XDebug.Verify(WorldDatabase.Instance.puzzledb.Rules != null)) {
        return false;
      }

      // A group without a rule, or with a rule of 0 or less, needs nothing from the previous
      // group.
      if(!WorldDatabase.Instance.puzzledb.Rules.ContainsKey(puzzleData.group)) {
        return true;
      }

      var n = WorldDatabase.Instance.puzzledb.Rules[puzzleData.group];
      if(n <= 0) {
        return true;
      }

      if(puzzleProgress == null || !puzzleProgress.ContainsKey(puzzleData.group-1)) {
        return false;
      }

      // With a rule of 3 and a previous-group mask of 0b1011, three bits are set, so the puzzle is
      // unlocked.
      return BitMath.CountSetBits(puzzleProgress[puzzleData.group-1]) >= n;
    }

    public static bool IsCompleted(Dictionary<int, ulong> puzzleProgress, GUID guid) {
      if(puzzleProgress == null) {
        return false;
      }

      var puzzleData = WorldDatabase.GetPuzzleData(guid);
      if(!XDebug.Verify(puzzleData != null)) {
        return false;
      }

      if(!puzzleProgress.ContainsKey(puzzleData.group)) {
        return false;
      }

      return ((puzzleProgress[puzzleData.group]) & (1ul<<puzzleData.subindex)) != 0;
    }

    // Returns true if the puzzle was not completed.
    public static bool Complete(IPlayerData playerData, GUID guid) {
      if(!XDebug.Verify(playerData != null && guid != GUID.Invalid)) {
        return false;
      }

      var puzzleData = WorldDatabase.GetPuzzleData(guid);
      // C# masks a ulong shift count to its low six bits, so a subindex of 64 or more would alias
      // a lower puzzle's bit.
      if(!XDebug.Verify(puzzleData != null && puzzleData.subindex < 64)) {
        return false;
      }

      if(playerData.PuzzleProgress == null) {
        playerData.PuzzleProgress = new Dictionary<int, ulong>();
      }

      // Subindex 3 gives flag 8; an existing mask of 5 becomes 13.
      var flag = 1ul << puzzleData.subindex;
      if(!playerData.PuzzleProgress.ContainsKey(puzzleData.group)) {
        playerData.PuzzleProgress.Add(puzzleData.group, flag);
        return true;
      }

      var value = playerData.PuzzleProgress[puzzleData.group];
      if((value & flag) != 0u) {
        return false;
      }

      playerData.PuzzleProgress[puzzleData.group] = value | flag;
      return true;
    }

    public static GUID GetNextPuzzle(GUID guid) {
      var puzzleData = WorldDatabase.GetPuzzleData(guid);
      if(!XDebug.Verify(puzzleData != null)) {
        return GUID.Invalid;
      }

      var dbase = WorldDatabase.PuzzleDatabase;
      if(!XDebug.Verify(dbase != null)) {
        return GUID.Invalid;
      }

      if(puzzleData.index+1 >= dbase.Data.Count) {
        return GUID.Invalid;
      }

      return dbase.Data[puzzleData.index+1].guid;
    }

    public static SGame LoadGame(PuzzleData puzzleData) {
      var sgame = Json.FromJsonResouceFile<SGame>("Puzzles/"+puzzleData.name, true, Json.OptionFlags.PerformVersioning);
      if(sgame?.GameSetup != null) {
        sgame.GameSetup.MissionGuid = puzzleData.guid;
      }
      return sgame;
    }

    public static SGame BuildGame(BrisaTec.Util.IRng rng, PuzzleData puzzleData, DBID accountId, string locale) {
      if(!XDebug.Verify(puzzleData != null)) {
        return null;
      }
      var source = puzzleData.sgame;
      if(source == null) {
        source = LoadGame(puzzleData);
        if(!XDebug.Verify(source != null && source.GameSetup != null)) {
          return null;
        }
        // If another thread cached a source first, its copy is used, so all builds share one
        // cached SGame.
        lock(puzzleData) {
          if(puzzleData.sgame == null) {
            puzzleData.sgame = source;
          } else {
            source = puzzleData.sgame;
          }
        }
      }

      // The clone and its GameSetup copy are edited below rather than the cached source.
      var sgame = source.Clone(false, false, -1, false);
      sgame.CloneGameSetup();
      if(!XDebug.Verify(sgame.GameSetup != null 
        && sgame.GameSetup.players != null
        && sgame.GameSetup.players.Count > 0
        && sgame.GameSetup.players[0] != null
        && sgame.players != null
        && sgame.players.Count == sgame.GameSetup.players.Count)) {
        return null;
      }

      // Each build gets a fresh game id, and one account becomes controller of every player seat.
      sgame.GameSetup.id = DBID.Generate(DBID.Class.Game);
      sgame.GameSetup.players[0].id = accountId;

      for(var i=0; i<sgame.GameSetup.players.Count; ++i) {
        var playerSetup = sgame.GameSetup.players[i];
        playerSetup.controller = accountId;

        var playerData = sgame.players[i];
        playerData.SetupData = playerSetup;

        if(playerData.hand != null) {
          // Hands are shuffled per build with the supplied rng so replays of a puzzle need not
          // start with the same order.
          Algorithm.Shuffle(playerData.hand, rng, 0, -1);
        }
      }

      return sgame;
    }

    public static Rewards GetRewards(BrisaTec.Util.IRng rng, GameSetup gameSetup, IServerSettings serverSettings, IPlayerData playerData, GameResult gameResult) {
      var puzzleGuid = gameSetup.MissionGuid;
      if(!XDebug.Verify(puzzleGuid.IsValid)) {
        return null;
      }

      // An already completed puzzle yields no rewards at all.
      if(!XDebug.Verify(playerData != null) || IsCompleted(playerData.PuzzleProgress, puzzleGuid)) {
        return null;
      }

      var rewards = new Rewards();

      // A loss still returns a Rewards object, empty, that records the puzzle guid with the
      // completed flag false.
      var isPuzzleCompleted = gameResult.IsWinner(playerData.AccountId);
      if(isPuzzleCompleted) {
        var puzzle = WorldDatabase.GetPuzzleData(puzzleGuid);
        if(XDebug.Verify(puzzle != null) && puzzle.Rewards != null) {
          rewards = puzzle.Rewards.Clone();
        }
      }

      rewards.AddPuzzleGuid(puzzleGuid, isPuzzleCompleted);

      return rewards;
    }

    public static string ApplyEndTurnAction(
        SGame sgame,
        GameAction action,
        Presentation presentation,
        bool isLocalUIAction
      ) {
      // This mode returns this message for every end turn action.
      return "invalid end turn action";
    }

    public static void OnClickEndTurn(int playerIndex) {
      var player = GameController.Instance.FrontPlayer;

      // The end turn button in a puzzle issues a retry action with a localized concede text
      // instead of ending the turn.
      var action = GameAction.BuildRetry(player, Localization.GetWeightedIndex("PuzzleConcede"));
      GamePerformer.Instance.Perform(player, action);
    }
  }
}

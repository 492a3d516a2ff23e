/*
 * Runs the end-of-match screen: WinLose decides tie, win or loss from the front player's relation
 * to the winner, shows the result text and animation, and hides the players' hands and gauges. Two
 * timed paths then converge. When game results are in, or none are expected, rewards are shown
 * after RewardsDelay and the button panel follows. Otherwise a failsafe coroutine opens the button
 * panel after FailsafeDelay. The panel's buttons depend on the match type and outcome, and most
 * exits pass through end(), which stops combat, plays the click-off animation and fades out before
 * running the chosen next step.
 */
using System.Collections;
using UnityEngine;
using TMPro;
using System;
using System.Collections.Generic;
using Moona;
using BrisaTec.Util;
using System.Linq;
using System.Security.Policy;
using static BrisaTec.Ccg.WinLoseController;

namespace BrisaTec.Ccg {
  /// <summary>
  /// Driven by WinLose, which the game calls once the winner is known; later steps are scheduled as
  /// coroutines on this component.
  /// </summary>
  public class WinLoseController : MonoBehaviour { 
    // --- Public: Inspector ---

    public float RewardsDelay = 3.0f;  // Delay before showing Rewards (if any)
    /// <summary>
    /// Also used as the wait inside ShowTapToContinueDelayed and as the wait at the top of
    /// ShowButtonPanel, so the panel opens this long after rewards finish or after the failsafe
    /// fires.
    /// </summary>
    public float Delay = 1.5f; // Delay before showing button panel (and TapToContinue if no rewards)
    /// <summary>
    /// Counted from the WinLose call; the failsafe only acts if ReceivedGameResults is still false
    /// when it runs out.
    /// </summary>
    public float FailsafeDelay = 15f;  // Time to wait before failsafe show of button panel (in case we don't get back the Rewards)

    public TextMeshProUGUI Text;
    /// <summary>
    /// Set back to 0 proportion and switched on by ShowTapToContinueDelayed, and switched off by
    /// end().
    /// </summary>
    public LerpToggleTypogenic TapToContinueText;
    /// <summary>
    /// In live games against humans, show() opens this at once; otherwise it is snapped shut and
    /// ShowButtonPanel opens it later.
    /// </summary>
    public LerpToggleBase LerpToggleButtonPanel; // LerpToggle associated with opening outro button panel (replay, nextgame, etc)
    public LerpToggleBase LerpToggleButtonBackground; // Second lerp to activate along with button panel, hitting the background

    /// <summary>
    /// Each of these gets its label and click action from initButton; a null key hides the button,
    /// so every panel layout sets all three.
    /// </summary>
    public ProxyButton ButtonLeft; // Three buttons corresponding to panel buttons and their locations on screen.
    public ProxyButton ButtonRight;
    public ProxyButton ButtonCenter;
    /// <summary>
    /// Its parent object is the one shown or hidden, so any frame around the button toggles with
    /// it.
    /// </summary>
    public ProxyButton HideButton; // button to close WinLose panel and continue to view the field
    /// <summary>
    /// Shown only in live games against humans, and set to play the GoodGame emote.
    /// </summary>
    public ProxyButton GoodGameButton; // Button to clear modal and show GG emote over field

    // --- Public ---

    public Transform StartTarget;
    /// <summary>
    /// Together with StartTarget, gives the two keyframes of the result text's path animation in
    /// show().
    /// </summary>
    public Transform EndTarget;
    public Animator Animator;
    public SocialNotification SocialNotification;

    // --- Private ---

    private enum Type {
      /// <summary>
      /// Set by WinLose and read by the text, animation and button-panel selectors; Win is the
      /// default used until WinLose runs.
      /// </summary>
      Tie = 0,
      Lose = 1,
      Win = 2,
    }

    /// <summary>
    /// Time.time at the moment show() ran; ShowRewardsDelayed measures RewardsDelay from here
    /// rather than from when results arrive.
    /// </summary>
    float showTimestamp = 0;
    /// <summary>
    /// Set by ShowRewardsDelayed; when true, ShowTapToContinueDelayed clears the GameEnd modal
    /// right after arming it.
    /// </summary>
    bool hadRewards = false; // Did we have rewards to show?
    /// <summary>
    /// Once set, a late OnGameResultsReceived no longer starts the rewards sequence, so the panel
    /// is not opened a second time through rewards.
    /// </summary>
    bool failsafe = false; // Have we hit the failsafe delayed time-out?
    /// <summary>
    /// Only HandlePlayAgain and requestRematch read this; when it is null both skip their button
    /// updates.
    /// </summary>
    ProxyButton playAgainButton = null;

    Coroutine showRewardsCoroutine;
    Coroutine failsafeCoroutine;

    /// <summary>
    /// Returns the Animator trigger that show() fires to play the result; Tie gives "draw" and Lose
    /// gives "lose", and Win or any other value gives "win".
    /// </summary>
    private string getAnimation() {
      switch (type) {
      case Type.Tie:
        return "draw";
      case Type.Lose:
        return "lose";
      case Type.Win:
      default:
        return "win";
      }
    }

    /// <summary>
    /// Returns the clip name that hideGraphic looks up to measure the click-off length; losses have
    /// their own clip, while ties and wins share one.
    /// </summary>
    private string getClickOffAnimation() {
      switch (type) {
      case Type.Tie:
        return "ClickOff";
      case Type.Lose:
        return "ClickOffLose";
      case Type.Win:
      default:
        return "ClickOff";
      }
    }

    private Type type = Type.Win;

    /// <summary>
    /// Four-player games name the winning pair, the back player and its ally on a loss or the front
    /// player and its ally on a win. Live two-player games show plain "You Lose"/"You Win", and
    /// other games name the winner alone. When a required player is missing, the verification fails
    /// and the text is empty.
    /// </summary>
    private string getText() {
      switch (type) {
      case Type.Tie:
        return Localization.Get("Tie");
      case Type.Lose:
        // The inner braces only scope 'player' so the same name can be declared again below.
        if (GameController.Instance.IsFourPlayer) {
          {
            var player = GameController.Instance.BackPlayer;
            Player alliedPlayer = player != null ? GameController.Instance.GetAlliedPlayer(player.Index) : null;
            if (!XDebug.Verify(player != null && alliedPlayer != null))
              return "";
            return Localization.GetFormatted("2PlayerWins", player.Name, alliedPlayer.Name);
          }
        }

        if (GameController.Instance.IsLive)
          return Localization.Get("You Lose");

        {
          var player = GameController.Instance.BackPlayer;
          if (!XDebug.Verify(player != null))
            return "";
          return Localization.GetFormatted("PlayerWins", player.Name);
        }
      case Type.Win:
      default:
        if (GameController.Instance.IsFourPlayer) {
          {
            var player = GameController.Instance.FrontPlayer;
            var alliedPlayer = player != null ? GameController.Instance.GetAlliedPlayer(player.Index) : null;
            if (!XDebug.Verify(player != null && alliedPlayer != null))
              return "";
            return Localization.GetFormatted("2PlayerWins", player.Name, alliedPlayer.Name);
          }
        }

        if (GameController.Instance.IsLive)
          return Localization.Get("You Win");

        if (!XDebug.Verify(GameController.Instance.FrontPlayer != null))
          return "";

        return Localization.GetFormatted("PlayerWins", GameController.Instance.FrontPlayer.Name);
      }
    }

    /// <summary>
    /// Entry point at game end. A negative winnerIndex, or an index with no player, is treated as a
    /// tie. The returned string is only a log line and is not shown to the player.
    /// </summary>
    public string WinLose(int winnerIndex) {
      // Done before the result is shown; the first steps also stop hints and make sure the panel
      // object is active.
      SocialNotification.Initialize();
      GameController.Instance.DisableHints();

      gameObject.SetActive(true);

      string debugString;
      Player p = null;
      if (winnerIndex >= 0) {
        p = GameController.GetPlayer(winnerIndex);
        XDebug.Verify(p != null);
      }

      if (p == null) {
        debugString = "Game End: Tie";
        type = Type.Tie;
      }
      else {
        debugString = string.Format("Game End: {0} wins.", p.Name);

        // The outcome is seen from the front player: a hostile relation to the winner means a
        // loss, and anything else counts as a win, which covers an allied winner in team games.
        if (GameController.Instance.GetRelation(GameController.Instance.FrontPlayerIdx, winnerIndex).IsRelationHostile())
          type = Type.Lose;
        else
          type = Type.Win;
      }

      // to prevent tooltips showing when they're stormed with winlose okay.
      CardTooltipController.HideAll();
      // Puts the UI in the GameEnd modal state; OnGameResultsReceived checks that state and skips
      // rewards if it has already ended.
      ModalStates.Instance.Set(ModalState.GameEnd, null, null);

      // Must run before results are processed, because it records showTimestamp, which
      // ShowRewardsDelayed uses to time the rewards.
      show();

      // Check whether we've got results yet.
      if (GameController.Instance.ReceivedGameResults || GameController.Instance.DontExpectResults) {
        // Results that are already in, or not needed, go straight to the rewards step, so no
        // failsafe coroutine is started.
        OnGameResultsReceived();
      }
      else {
        // Nope. Start failsafe coroutine in case we don't get back results for whatever reason.
        failsafeCoroutine = StartCoroutine(FailsafeExit());
      }

      return debugString;
    }

    /// <summary>
    /// Called from WinLose and presumably by the game when results arrive later. It does nothing
    /// once the GameEnd modal is gone or the failsafe has already opened the panel.
    /// </summary>
    public void OnGameResultsReceived() {
      // Make sure we're still displaying
      if (!ModalStates.Instance.IsActive(ModalState.GameEnd))
        return;

      // Delay before showing rewards
      if (!failsafe)
        showRewardsCoroutine = StartCoroutine(ShowRewardsDelayed());
    }

    /// <summary>
    /// Runs only when WinLose found no results. If they arrive in time, OnGameResultsReceived has
    /// already scheduled rewards and this coroutine ends without acting.
    /// </summary>
    IEnumerator FailsafeExit() {
      // Probably due to an error, we didn't receive game results.
      // Don't bother the player for too long just because we're waiting for stuff we may not get.

      yield return new WaitForSeconds(FailsafeDelay);

      if (!GameController.Instance.ReceivedGameResults) {
        // Setting this before opening the panel makes results that arrive late skip the rewards
        // sequence.
        failsafe = true;
        StartCoroutine(ShowButtonPanel());
      }
    }

    /// <summary>
    /// Waits until RewardsDelay after show(). For example, with show() at 10 s, results at 11 s and
    /// RewardsDelay 3, it waits 2 s. If results come at 14 s the computed wait is negative, so no
    /// extra delay is added.
    /// </summary>
    IEnumerator ShowRewardsDelayed() {
      yield return new WaitForSeconds((showTimestamp + RewardsDelay) - Time.time);

      if (Text != null)
        Text.gameObject.SetActive(false);

      // Null and empty rewards both go on to InstantiateAndShow; the clickRewards trigger fires
      // only when there is something to show.
      Rewards rewards = GameController.Instance.GetRewards();
      XDebug.Log("ShowRewardsDelayed: {0}", rewards == null ? "null" : rewards.Count.ToString());
      hadRewards = rewards != null && !rewards.Empty;
      if (hadRewards) {
        if (XDebug.Verify(Animator != null))
          Animator.SetTrigger("clickRewards");
      }

      // OnRewardsShown is the callback that continues the sequence into the button panel.
      RewardsController.InstantiateAndShow(null, rewards, OnRewardsShown);
    }

    /// <summary>
    /// Closes the rewards view, tells the Animator rewards are over, and starts ShowButtonPanel,
    /// which waits Delay first.
    /// </summary>
    void OnRewardsShown() {
      if (RewardsController.Instance != null)
        RewardsController.Instance.Hide();
      if (XDebug.Verify(Animator != null))
        Animator.SetTrigger("rewardsComplete");
      StartCoroutine(ShowButtonPanel());
    }

    /// <summary>
    /// Shows "tap to continue" after Delay and makes a tap on the GameEnd modal run exitGame as its
    /// end function. With rewards, the modal is cleared immediately, which leads to that end
    /// function.
    /// </summary>
    IEnumerator ShowTapToContinueDelayed() {
      yield return new WaitForSeconds(Delay);

      if (XDebug.Verify(TapToContinueText != null)) {
        TapToContinueText.gameObject.SetActive(true);
        TapToContinueText.Initialize();
        // Starting from proportion 0 makes the text lerp in from hidden, even if it was left
        // partly on.
        TapToContinueText.ConversionProportion = 0f;
        TapToContinueText.IsOn = true;
      }

      ModalStates.Instance.SetEndFunction(ModalState.GameEnd, exitGame);
      ModalStates.Instance.EnableClickToClear(ModalState.GameEnd); 
      // Regarding this clear at modal end - it should be captured by the modal end function.
      if (hadRewards)
        ModalStates.Instance.Clear(ModalState.GameEnd);
    }

    /// <summary>
    /// A non-null key shows the button and passes the key as its Text with the given action. The
    /// empty string still shows the button, as the hide and GG buttons use. Null hides the button
    /// and leaves its action untouched.
    /// </summary>
    static void initButton(ProxyButton proxyButton, string key, UnityEngine.Events.UnityAction action = null) {
      if (XDebug.Verify(proxyButton != null)) {
        if (key != null) {
          proxyButton.gameObject.SetActive(true);
          proxyButton.Text = key;
          proxyButton.Instance.SetClickAction(action);
        }
        else
          proxyButton.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Same as initButton but turns LocalizeText off first, so already-formatted text is displayed
    /// as given.
    /// </summary>
    static void initButtonLocalized(ProxyButton proxyButton, String text, UnityEngine.Events.UnityAction action = null) {
      if (XDebug.Verify(proxyButton != null)) {
        if (text != null) {
          proxyButton.gameObject.SetActive(true);
          proxyButton.LocalizeText = false;
          proxyButton.Text = text;
          proxyButton.Instance.SetClickAction(action);
        }
        else
          proxyButton.gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// Shows the coin-limit warning for the next mission; only if the player continues does it end
    /// this game and begin that mission. If they decline, the panel stays as it is.
    /// </summary>
    void nextStoryMission(GUID nextMission) {
      Transform canvas = SceneSingleton<OverlayCamera>.Instance?.Canvas?.transform;
      StoryPanel.ShowCoinLimitWarningIfNeeded(nextMission, canvas, continueAnyway => {
        if (continueAnyway) {
          // The chapter comes from the current scene's IntValue, or 0 when there is no current
          // scene.
          int chapter = GlobalSingleton<ClientController>.Instance.CurrentScene != null ? GlobalSingleton<ClientController>.Instance.CurrentScene.IntValue : 0;
          end(() => GlobalSingleton<ClientController>.Instance.BeginStoryMission(nextMission, chapter));
        }
      });
    }

    /// <summary>
    /// Missing mission data still starts the retry, but with GUID.Invalid; the chapter is worked
    /// out as in nextStoryMission.
    /// </summary>
    void retryStoryMission() {
      var missionData = getCurrentMissionData();
      var missionGuid = missionData != null ? missionData.Guid : GUID.Invalid;
      int chapter = GlobalSingleton<ClientController>.Instance.CurrentScene != null ? GlobalSingleton<ClientController>.Instance.CurrentScene.IntValue : 0;
      end(() => GlobalSingleton<ClientController>.Instance.RetryStoryMission(missionGuid, chapter));
    }

    /// <summary>
    /// As with the other "play again" paths, nothing happens unless the coin-limit warning callback
    /// returns true.
    /// </summary>
    void anotherBrawl() {
      Transform canvas = SceneSingleton<OverlayCamera>.Instance?.Canvas?.transform;
      BrawlPanel.ShowCoinLimitWarningIfNeeded(canvas, continueAnyway => {
        if (continueAnyway)
          end(() => GlobalSingleton<ClientController>.Instance.BeginSinglePlayerBrawl());
      });
    }

    /// <summary>
    /// Replays with the stored practice deck; initButtonPanelPractice only offers this when that
    /// deck id is valid.
    /// </summary>
    void anotherPractice() {
      Transform canvas = SceneSingleton<OverlayCamera>.Instance?.Canvas?.transform;
      DeckManager.ShowCoinLimitWarningIfNeeded(canvas, continueAnyway => {
        if (continueAnyway)
          end(() => GlobalSingleton<ClientController>.Instance.BeginSinglePlayerPractice(GlobalSingleton<ClientController>.Instance.PracticeDeckId));
      });
    }

    /// <summary>
    /// Unlike most exits this skips end(), so there is no click-off animation or fade; combat ends
    /// and the next arena bout begins at once.
    /// </summary>
    void requeueArena() {
      GlobalSingleton<ClientController>.Instance.EndCombat();
      GlobalSingleton<ClientController>.Instance.BeginArenaBout(0);
    }

    /// <summary>
    /// Also skips end(): after the coin-limit check it ends combat and joins the matchmaking queue
    /// with the same match type and deck.
    /// </summary>
    void requeueVersus(MatchType matchType, DBID deckId) {
      Transform canvas = SceneSingleton<OverlayCamera>.Instance?.Canvas?.transform;
      RankedPanel.ShowCoinLimitWarningIfNeeded(matchType, canvas, continueAnyway => {
        if (continueAnyway) {
          GlobalSingleton<ClientController>.Instance.EndCombat();
          GlobalSingleton<ClientController>.Instance.JoinMatchmakingQueue(matchType, 0, null, deckId);
        }
      });
    }

    /// <summary>
    /// Direct exit without the fade; the panel buttons use exitGame, which goes through end().
    /// </summary>
    void exitToMainMenu() {
      GlobalSingleton<ClientController>.Instance.EndCombat();
      GameController.Instance.ExitGame();
    }

    /// <summary>
    /// False when the game is invalid or its mission guid is invalid; otherwise Puzzle decides
    /// whether a next puzzle exists.
    /// </summary>
    bool hasNextPuzzle {
      get {
        if (!GameController.IsGameValid)
          return false;

        var missionGuid = GameController.Instance.SGame.GameSetup.MissionGuid;
        if (!XDebug.Verify(missionGuid != GUID.Invalid))
          return false;

        return Puzzle.HasNextPuzzle(missionGuid);
      }
    }

    /// <summary>
    /// Retries the same puzzle by its mission guid; when the game or guid is invalid it falls back
    /// to a normal exit, so the button never stalls.
    /// </summary>
    void retryPuzzle() {
      if (!XDebug.Verify(GameController.IsGameValid)) {
        end(exitGame);
        return;
      }

      var puzzleGuid = GameController.Instance.SGame.GameSetup.MissionGuid;
      if (!XDebug.Verify(puzzleGuid != GUID.Invalid)) {
        end(exitGame);
        return;
      }
      end(() => GlobalSingleton<ClientController>.Instance.BeginPuzzleGame(puzzleGuid));
    }

    /// <summary>
    /// Finds the next puzzle from the current one, falling back to exitGame on any invalid step,
    /// then runs the coin-limit check before starting it.
    /// </summary>
    void nextPuzzle() {
      if (!XDebug.Verify(GameController.IsGameValid)) {
        end(exitGame);
        return;
      }

      var curPuzzleGuid = GameController.Instance.SGame.GameSetup.MissionGuid;
      var puzzleGuid = Puzzle.GetNextPuzzle(curPuzzleGuid);

      if (!XDebug.Verify(puzzleGuid != GUID.Invalid)) {
        end(exitGame);
        return;
      }

      Transform canvas = SceneSingleton<OverlayCamera>.Instance?.Canvas?.transform;
      PuzzlePanel.ShowCoinLimitWarningIfNeeded(puzzleGuid, canvas, continueAnyway => {
        if (continueAnyway) {
          end(() => GlobalSingleton<ClientController>.Instance.BeginPuzzleGame(puzzleGuid));
        }
      });
    }

    /// <summary>
    /// Only ends the game and returns to the menu, even though the button is labelled as the next
    /// bout.
    /// </summary>
    void nextTrial() { // Same for now as player has completed all trials
      end(exitGame);
    }

    /// <summary>
    /// The next bout is requested after the fade. On success the "Gauntlet" combat scene loads; on
    /// failure combat is ended and the game exits.
    /// </summary>
    void nextGauntletBout() {
      end(() => {
        GlobalSingleton<ClientController>.Instance.BeginGauntletBout(success => {
          if (success)
            GlobalSingleton<ClientController>.Instance.LoadCombatScene("Gauntlet");
          else {
            GlobalSingleton<ClientController>.Instance.EndCombat();
            GameController.Instance.ExitGame();
          }
        });
      });
    }

    // Retrieves the current MissionData for Story and Puzzle games.
    MissionData getCurrentMissionData() {
      // Each missing link (no SGame, no setup, invalid mission guid) returns null, which callers
      // treat as "no mission".
      if (!XDebug.Verify(GameController.Instance.SGame != null))
        return null;
      var gameSetup = GameController.Instance.SGame.GameSetup;
      if (!XDebug.Verify(gameSetup != null))
        return null;
      if (!XDebug.Verify(gameSetup.MissionGuid != GUID.Invalid))
        return null;
      return MTSingleton<WorldDatabase>.Instance.GetMission(gameSetup.MissionGuid);
    }

    /// <summary>
    /// Closes the panel and the X button, plays click-off, then after the fade plays the mission's
    /// outro story sequence. When it ends, or if there is no StoryController,
    /// onStorySequenceOutroEnd brings the panel back.
    /// </summary>
    void showStorySequenceOutro(GUID missionGuid, StoryTriggerEvent storyTriggerEvent) {
      if (LerpToggleButtonPanel != null)
        LerpToggleButtonPanel.IsOn = false;
      if (Animator != null) {
        Animator.SetTrigger("clickOff");
      }
      showHideButton(false);
      // fadeOut also stops music and ambience, so the story sequence starts in silence.
      fadeOut(1f, () => {
        if (XDebug.Verify(GameController.Instance.StoryController != null))
          GameController.Instance.StoryController.Show(missionGuid, storyTriggerEvent, () => onStorySequenceOutroEnd(), false);
        else
          onStorySequenceOutroEnd();
      });
    }

    /// <summary>
    /// Toggles the parent of the X button, not the button itself.
    /// </summary>
    void showHideButton(bool value) {
      if (XDebug.Verify(HideButton != null && HideButton.transform.parent != null))
        HideButton.transform.parent.gameObject.SetActive(value);
    }

    /// <summary>
    /// Also rebinds the button to goodGame with an empty label each time it is shown or hidden.
    /// </summary>
    void showGoodGameButton(bool value) {
      if (XDebug.Verify(GoodGameButton != null && GoodGameButton.transform.parent != null)) {
        GoodGameButton.transform.parent.gameObject.SetActive(value);
        initButton(GoodGameButton, "", goodGame);
      }
    }
    /// <summary>
    /// Uses the overload that ignores story sequences, so returning from the outro cannot offer the
    /// same Continue again. The background is snapped fully on before the panel reopens.
    /// </summary>
    void onStorySequenceOutroEnd() {
      MissionData m = getCurrentMissionData();
      initButtonPanelStoryMode(m);

      if (LerpToggleButtonPanel != null && LerpToggleButtonBackground != null) {
        LerpToggleButtonBackground.SnapTo(1f);
        LerpToggleButtonPanel.IsOn = true;
      }
    }

    /// <summary>
    /// A win with a follow-up mission shows a single centered Next Mission button for early
    /// missions (chapter 1 or less, episode 2 or less) whose follow-up isn't complete yet. For
    /// example, chapter 1 episode 3 gets Main Menu plus Next Mission. A win with no follow-up gets
    /// Main Menu only, and a loss or tie gets Main Menu plus Retry.
    /// </summary>
    void initButtonPanelStoryMode(MissionData missionData) {
      if (type == Type.Win) {
        if (missionData != null && missionData.FollowedBy != GUID.Invalid) {
          if (missionData.Chapter <= 1 && missionData.Episode <= 2 && // does not have a review
              !GlobalSingleton<ClientController>.Instance.MissionState.IsComplete(missionData.FollowedBy)) {
            initButton(ButtonCenter, "WinLose_NextMission", () => nextStoryMission(missionData.FollowedBy));
            initButton(ButtonLeft, null);
            initButton(ButtonRight, null);
          }
          else {
            initButton(ButtonCenter, null);
            initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
            initButton(ButtonRight, "WinLose_NextMission", () => nextStoryMission(missionData.FollowedBy));
          }
        }
        else {
          initButton(ButtonCenter, "WinLose_MainMenu", exitGame);
          initButton(ButtonLeft, null);
          initButton(ButtonRight, null);
        }
      }
      else {
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        initButton(ButtonRight, "WinLose_Retry", retryStoryMission);
      }
    }

    /// <summary>
    /// If the mission has an outro sequence for this outcome (OutroWin or OutroLose), the only
    /// button is Continue, which plays it; otherwise the normal story layout is used.
    /// </summary>
    void initButtonPanelStoryMode() {
      MissionData missionData = getCurrentMissionData();

      // win or lose, this mission (if any) may have a StorySequence to be followed
      StorySequence seq = null;
      StoryTriggerEvent evt = type == Type.Win ? StoryTriggerEvent.OutroWin : StoryTriggerEvent.OutroLose;
      if (missionData != null && missionData.Guid != GUID.Invalid)
        seq = MTSingleton<WorldDatabase>.Instance.storydb.GetStorySequence(missionData.Guid, evt);
      if (seq != null) {
        initButton(ButtonCenter, "WinLose_Continue", () => showStorySequenceOutro(missionData.Guid, evt));
        initButton(ButtonLeft, null);
        initButton(ButtonRight, null);
        return;
      }

      // otherwise show default button panel
      initButtonPanelStoryMode(missionData);
    }

    /// <summary>
    /// Play Again is only offered when a practice deck id was stored; otherwise the right button is
    /// hidden.
    /// </summary>
    void initButtonPanelPractice() {
      initButton(ButtonCenter, null);
      initButton(ButtonLeft, "WinLose_MainMenu", exitGame);

      if (GlobalSingleton<ClientController>.Instance.PracticeDeckId != DBID.Invalid)
        initButton(ButtonRight, "WinLose_PlayAgain", anotherPractice);
      else
        initButton(ButtonRight, null);
    }

    void initButtonPanelBrawl() {
      initButton(ButtonCenter, null);
      initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
      initButton(ButtonRight, "WinLose_PlayAgain", anotherBrawl);
    }

    /// <summary>
    /// Only a win with another bout offers the next bout. The label key carries the stage number
    /// until the last stage: Stage 1 of 4 gives "WinLose_NextBout1" and Stage 3 of 4 gives
    /// "WinLose_FinalBout". Anything else gets the default layout.
    /// </summary>
    void initButtonPanelGauntlet() {
      GauntletState gauntletState = GlobalSingleton<ClientController>.Instance.GauntletState;

      if (type == Type.Win &&
          XDebug.Verify(gauntletState != null, "WinLoseController - null gauntlet state") &&
          gauntletState.HasNextBout) {
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        var rightText = gauntletState.Stage < gauntletState.StageCount - 1 ? $"WinLose_NextBout{gauntletState.Stage}" : "WinLose_FinalBout";
        initButton(ButtonRight, rightText, nextGauntletBout);
      }
      else
        initButtonPanelDefault();
    }

    /// <summary>
    /// After a win with more bouts, Requeue switches its own button off before requeuing so a
    /// second tap cannot start another bout.
    /// </summary>
    void initButtonPanelArena() {
      ArenaState arenaState = GlobalSingleton<ClientController>.Instance.ArenaState;

      if (type == Type.Win &&
          XDebug.Verify(arenaState != null, "WinLoseController - null arena state") &&
          arenaState.HasNextBout) {
        initButton(ButtonCenter, "WinLose_MainMenu", exitGame);
        initButton(ButtonLeft, null);
        initButton(ButtonRight, "WinLose_Requeue", () => {
          ProxyButton.VerifySetButtonActive(ButtonRight, false);
          requeueArena();
        });
      }
      else
        initButtonPanelDefault();
    }

    /// <summary>
    /// A valid match group id means the players came as a group, so only Main Menu is offered.
    /// Otherwise Requeue keeps Ranked as Ranked and maps every other type to Versus, with the same
    /// deck.
    /// </summary>
    void initButtonPanelVersus() {
      PlayerSetup versusSetup = GameController.Instance.FrontPlayerSetup;
      if (versusSetup.MatchGroupId.IsValid) {
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        initButton(ButtonRight, null);
      }
      else {
        MatchType matchType = versusSetup.MatchType == MatchType.Ranked ? MatchType.Ranked : MatchType.Versus;
        DBID deckId = versusSetup.deckId;
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        initButton(ButtonRight, "WinLose_Requeue", () => {
          ProxyButton.VerifySetButtonActive(ButtonRight, false);
          requeueVersus(matchType, deckId);
        });
      }
    }

    /// <summary>
    /// Grouped 2HG games get the default panel; solo-queued ones can requeue into TwoHG with the
    /// same deck.
    /// </summary>
    void initButtonPanelTwoHG() {
      PlayerSetup twoHGSetup = GameController.Instance.FrontPlayerSetup;
      if (twoHGSetup.MatchGroupId.IsValid) {
        initButtonPanelDefault();
      }
      else {
        DBID deckId = twoHGSetup.deckId;
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        initButton(ButtonRight, "WinLose_Requeue", () => {
          ProxyButton.VerifySetButtonActive(ButtonRight, false);
          requeueVersus(MatchType.TwoHG, deckId);
        });
      }
    }

    /// <summary>
    /// A loss or tie offers Retry, and a win with a next puzzle offers the next one; a win on the
    /// last puzzle falls back to the default panel.
    /// </summary>
    void initButtonPanelPuzzle() {
      if (type != Type.Win || hasNextPuzzle) {
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        if (type != Type.Win)
          initButton(ButtonRight, "WinLose_Retry", retryPuzzle);
        else
          initButton(ButtonRight, "WinLose_Puzzle", nextPuzzle);
      }
      else
        initButtonPanelDefault();
    }

    /// <summary>
    /// Trial bouts go to nextTrial, which only exits; the label uses the stage number unless this
    /// is the final bout.
    /// </summary>
    void initButtonPanelTrials() {
      Trials trials = GlobalSingleton<ClientController>.Instance.Trials;

      if (type == Type.Win
        && XDebug.Verify(trials != null)
        && trials.HasNextBout) {
        initButton(ButtonCenter, null);
        initButton(ButtonLeft, "WinLose_MainMenu", exitGame);
        var rightText = !trials.IsFinalBout ? $"WinLose_NextBout{trials.Stage}" : "WinLose_FinalBout";
        initButton(ButtonRight, rightText, nextTrial);
      }
      else
        initButtonPanelDefault();
    }

    /// <summary>
    /// Main Menu alone, centered; used for offline games, demos, unhandled types and fallbacks in
    /// the mode layouts.
    /// </summary>
    void initButtonPanelDefault() {
      initButton(ButtonCenter, "WinLose_MainMenu", exitGame);
      initButton(ButtonLeft, null);
      initButton(ButtonRight, null);
    }

    /// <summary>
    /// Reached from OnRewardsShown or the failsafe. After Delay it fills the three buttons for the
    /// match type, which applies only to live games, sets up the X button and opens the panel.
    /// </summary>
    IEnumerator ShowButtonPanel() {
      yield return new WaitForSeconds(Delay);

      if (XDebug.Verify(GameController.IsInstantiated && LerpToggleButtonPanel != null &&
        ButtonLeft != null && ButtonRight != null && ButtonCenter != null)) {

        // In the StoryMode case, the exit button is replaced with a Continue.
        // You can always hit the X on the screen to clear the modal and resume the fade-out, arriving at the MainMenu.
        bool hideButtonVisible = true;

        // Fill in panel with buttons corresponding to this game mode
        if (GameController.Instance.IsLive) {
          // Ranked is handled with Versus here, and the logged warning records that this type was
          // unexpected.
          switch (GameController.Instance.MatchType) {
          case MatchType.Story:
            initButtonPanelStoryMode();
            break;
          case MatchType.Practice:
            initButtonPanelPractice();
            break;
          case MatchType.Brawl:
            initButtonPanelBrawl();
            break;
          case MatchType.Gauntlet:
            initButtonPanelGauntlet();
            break;
          case MatchType.Arena:
            initButtonPanelArena();
            break;
          case MatchType.Versus:
          case MatchType.Ranked:
            if (GameController.Instance.MatchType == MatchType.Ranked)
              XDebug.LogWarning("Ranked games should have a match type of versus!");
            initButtonPanelVersus();
            break;
          case MatchType.Demo:
            initButtonPanelDefault();
            break;
          case MatchType.TwoHG:
            initButtonPanelTwoHG(); break;
          case MatchType.Puzzle:
            initButtonPanelPuzzle();
            break;
          case MatchType.Trials:
            initButtonPanelTrials();
            break;
          default:
            XDebug.LogError("Unhandled match type.");
            initButtonPanelDefault();
            break;
          }
        }
        else
          initButtonPanelDefault();

        // Hide Button
        if (XDebug.Verify(HideButton != null)) {
          showHideButton(hideButtonVisible);

          // The X button's action is hideWinLose, which leaves the game screen visible instead of
          // exiting.
          if (hideButtonVisible)
            initButton(HideButton, "", hideWinLose);
        }

        // Hit background to get panel to open. Lazy version of COPY!
        if (XDebug.Verify(LerpToggleButtonBackground != null)) {

          // When show() already opened the panel (live games against humans), the background
          // animates in; otherwise it snaps fully on with no animation.
          if (LerpToggleButtonPanel.IsOn)
            LerpToggleButtonBackground.IsOn = true;
          else
          {
            LerpToggleButtonBackground.SnapTo(1.0f);
          }
        }
        LerpToggleButtonPanel.IsOn = true;
      }
    }

    /// <summary>
    /// Suppresses the GameEnd modal rather than clearing it, plays click-off, restores the hands
    /// and gauges, and shows a game-over instruction so the field can be inspected.
    /// </summary>
    void hideWinLose() {
      ModalStates.Instance.Suppress(ModalState.GameEnd);
      showHideButton(false);
      hideGraphic();
      // Show cards to make way for GA log
      setHandsVisible(true);

      GameController.Instance.DisplayInstruction(Localization.Get("WinLose_GameOver"));
    }

    /// <summary>
    /// Disables the GG button so the emote is sent once, then performs it as the front player with
    /// a weighted random phrase index; this only happens in live games.
    /// </summary>
    void goodGame() {
      if (GameController.IsInstantiated && GameController.Instance.IsLive) {
        GoodGameButton.Interactable = false;
        int playerIdx = GameController.Instance.FrontPlayerIdx;
        var emoteType = EmoteClass.GoodGame;
        int phraseIdx = Localization.GetWeightedIndex($"EmoteText_GG");
        GamePerformer.Instance.Perform(new EmoteEvent(playerIdx, (int)emoteType, phraseIdx), true);
      }
    }

    /// <summary>
    /// Same pattern as goodGame with the PlayAgain emote, disabling the rematch button if there is
    /// one.
    /// </summary>
    void requestRematch() { 
      if (GameController.IsInstantiated && GameController.Instance.IsLive) {
        if (playAgainButton != null)
          playAgainButton.Interactable = false;
        int playerIdx = GameController.Instance.FrontPlayerIdx;
        var emoteType = EmoteClass.PlayAgain;
        int phraseIdx = Localization.GetWeightedIndex($"EmoteText_PlayAgain");
        GamePerformer.Instance.Perform(new EmoteEvent(playerIdx, (int)emoteType, phraseIdx), true);
      }
    }

    /// <summary>
    /// Stops music and ambience with the shared fade time and raises the WinLoseBlackout modal,
    /// then runs the action after delay plus the scene fade-out time. For example, delay 1 with a
    /// fade time of 0.5 waits 1.5 s.
    /// </summary>
    void fadeOut(float delay, Action action) {
      GlobalSingleton<AudioData>.Instance.MusicController.Stop(GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
      GlobalSingleton<AudioData>.Instance.GameplayCombatSceneAmbient?.Stop(MUtil.StopMode.FadeOut, GlobalSingleton<AudioData>.Instance.MusicFadeOutTime);
      
      // Seemingly unrelated, but fade out the blackout that appears behind when fading out.
      ModalStates.Instance.Set(ModalState.WinLoseBlackout);

      this.DoAfterDelay(delay + GameDatabase.UiData.SceneFadeOutTime, action);
    }

    /// <summary>
    /// For every player it toggles the mana bar and bubble, power display, end-turn button and
    /// hand; each part is checked separately so a missing one doesn't stop the rest.
    /// </summary>
    void setHandsVisible(bool visible) {
      foreach (var player in GameController.Instance.Players) {
        if (XDebug.Verify(player.ManaBar != null)) {
          player.ManaBar.Show(visible);

          if (XDebug.Verify(player.ManaBar.ManaBubble != null))
            player.ManaBar.ManaBubble.gameObject.SetActive(visible);
        }

        if (XDebug.Verify(player.Power != null))
          player.Power.gameObject.SetActive(visible);

        if (XDebug.Verify(player.endTurnButton != null))
          player.endTurnButton.gameObject.SetActive(visible);

        if (XDebug.Verify(player.Hand != null)) {
          player.Hand.Show(visible);
        }
      }
    }

    /// <summary>
    /// Stamps showTimestamp for the rewards timing and restores normal time scale so the end
    /// animations play at full speed. It then hides the hands, sets up the panels, and fills and
    /// animates the result text.
    /// </summary>
    void show() {
      if (GameController.IsInstantiated) {
        GameController.Instance.ReplayUi.Hide(false);
        GameController.Instance.TimeScale = 1f; // So that the winlose events aren't slooow
      }

      showTimestamp = Time.time;
      setHandsVisible(false);

      gameObject.SetActive(true);

      if (XDebug.Verify(LerpToggleButtonPanel != null && LerpToggleButtonBackground != null)) {
        LerpToggleButtonBackground.SnapTo(0f);
        // Only live games against humans open the panel and GG button straight away; other games
        // keep the panel closed until ShowButtonPanel runs.
        if (GameController.Instance.IsLive && GameController.Instance.IsVsHuman) { // but not in offline modes
          LerpToggleButtonPanel.IsOn = true; // Slow-out new version. COPY!
          showGoodGameButton(true);
        }
        else {
          LerpToggleButtonPanel.SnapTo(0f); // Old version.
          showGoodGameButton(false);
        }
      }

      if (XDebug.Verify(Text != null)) {
        Text.text = getText();
        if (StartTarget != null && EndTarget != null) {
          // The text moves from StartTarget's position, rotation and scale to EndTarget's, with
          // the second node at 0.6 on the path's timeline.
          var nodes = new AnimPath.Node[2];
          nodes[0] = new AnimPath.Node(StartTarget.position, StartTarget.rotation, StartTarget.localScale, 0f);
          nodes[1] = new AnimPath.Node(EndTarget.position, EndTarget.rotation, EndTarget.localScale, 0.6f);
          AnimPath.Animate(Text.gameObject, nodes, null, AnimPath.PathFlags.Default);
        }
      }

      if (Animator != null) {
        Animator.gameObject.SetActive(true);
        // "winner" is true only for a win, so ties and losses both set false, and the
        // outcome-specific trigger then picks the animation.
        Animator.SetBool("winner", type == Type.Win);
        Animator.SetTrigger(getAnimation());
      }
    }

    /// <summary>
    /// The default exit: end() plays click-off and fades out before returning through
    /// GameController.ExitGame.
    /// </summary>
    void exitGame() {
      end(() => {

        // Bring back
        GameController.Instance.ExitGame();
      });
    }

    /// <summary>
    /// Fires clickOff and returns the length of this outcome's click-off clip, found by name among
    /// the controller's clips. The result is 0 without an Animator or a matching clip.
    /// </summary>
    float hideGraphic() {
      float delay = 0;

      if (Animator != null) {
        Animator.SetTrigger("clickOff");
        var anim = Array.Find(Animator.runtimeAnimatorController.animationClips, ii => string.Compare(ii.name, getClickOffAnimation()) == 0);
        if (XDebug.Verify(anim != null))
          delay = anim.length;
      }

      return delay;
    }

    /// <summary>
    /// Shared exit path: it ends combat first, closes tap-to-continue and the panel, plays
    /// click-off, and then fades out for 1 s plus the scene fade time before endAction runs.
    /// </summary>
    void end(Action endAction) {
      GlobalSingleton<ClientController>.Instance.EndCombat();

      if (TapToContinueText != null)
        TapToContinueText.IsOn = false;
      if (LerpToggleButtonPanel != null)
        LerpToggleButtonPanel.IsOn = false;

      hideGraphic();

      if (XDebug.Verify(endAction != null))
        fadeOut(1f, endAction);
    }
    
    /// <summary>
    /// The button display is a bit complicated since the local player could have disconnected from the group
    /// prior to the game ending. 
    /// 
    /// If a player is disconnected they can not request a rematch. They will have to find a new game or go back to the main menu
    /// 
    /// There's a failsafe where if we are not able to update the displayed information from the host (usually due to a disconnect from the host)
    /// we will not update the button text
    /// </summary>
    public void HandlePlayAgain(int cur, int total, bool allPresent) {
      // Does nothing until a play-again button has been assigned.
      if (playAgainButton != null) {
        if (allPresent) {
          initButtonLocalized(playAgainButton, Localization.GetFormatted("WinLose_PlayAgainX", cur, total), requestRematch);
        }
        else {
          //This is an edge case and most players will not see this. However, if a player has left the 
          //group prior to the game end, update the button display to show that the rematch to not 
          //possible
          playAgainButton.Interactable = false;
          // Localization is switched off here too, so the assigned string is displayed as given.
          playAgainButton.LocalizeText = false;
          playAgainButton.Text = "WinLose_PlayAgain";

        }
      }
    }
  }
}

using BrisaTec.Util;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Debug = UnityEngine.Debug;

namespace BrisaTec.Ccg {

/// <summary>Base class for all AI players</summary>
public abstract class SAIBase {
  public interface IActionEvaluator {
    IRng Rng { get; }
    void Init(SGame sg, SPlayer pl);
    AIDecisionType GetNextDecisionType();

    bool EvalBurn(SGame sg, SPlayer pl, SCard card);
    bool EvalSummon(SGame sg, SPlayer pl, SCard card, int lane);
    bool EvalCastSpell(SGame sg, SPlayer pl, SCard card);
    uint EvalCastSpell(SGame sg, SPlayer pl, SCard card, ISEntity target, out float scoremod);
    bool EvalCastLane(SGame sg, SPlayer pl, SCard card, int lane);
    uint EvalMove(SGame sg, SPlayer pl, SCreature creature, out float scoremod);

    bool EvalActivateAbility(SGame sg, SPlayer pl, SCreature creature, SCardAbility ability);
    uint EvalActivateAbility(SGame sg, SPlayer pl, SCreature creature, SCardAbility ability, ISEntity target, out float scoremod);
    bool EvalActivateAbility(SGame sg, SPlayer pl, SPlayerModifier artifact, SCardAbility ability);
    uint EvalActivateAbility(SGame sg, SPlayer pl, SPlayerModifier artifact, SCardAbility ability, ISEntity target, out float scoremod);
    bool EvalActivateAbility(SGame sg, SPlayer pl, SRelic srelic, SCardAbility ability);
    uint EvalActivateAbility(SGame sg, SPlayer pl, SRelic srelic, SCardAbility ability, ISEntity target, out float scoremod);
    bool EvalActivateTriggeredAbility(SGame sg, SPlayer pl, ISEntity sentity, SCardAbility ability);
    uint EvalActivateTriggeredAbility(SGame sg, SPlayer pl, ISEntity sentity, SCardAbility ability, ISEntity target, out float scoremod);

    uint EvalEndTurn(SGame sg, SPlayer pl, out float scoremod);

    void AddAction(SGame sg, SPlayer pl, GameAction action, uint weight, float scoreModifier);
  }

  protected static uint DefaultEvalWeight = 10;
  protected static uint DefaultMoveWeight = 3;
  protected static uint DefaultVeryLowWeight = 1;
  protected static float DefaultMoveModifier = -0.1F;

  //----------------
  // Data members
  protected AIData aiData;
  protected int me;
  protected GameAction bestAction;
  protected float bestScore;
  protected volatile bool isThinking;//flag to let caller know when our stuff is computed
  protected volatile bool hasBestAction;
  protected volatile bool ready;//done thinking ready to work
  protected Exception thinkError;
  //
  // Game state memory - ignore too-friendly moves that lead to previously occurring game states
  protected SAILongTermMemory longTermMemory;
  //----------------
  // diagnosig data
  private bool isThreaded;
  private long memoryAtStart;
  private long maxMemory;
  private long timeSpent;
  protected long totalMovesConsidered;
  protected int[] movesConsidered;
  protected int movesRejected;
  protected int duplicateStates;
  protected int[] turnsConsidered;
  public int bestDepth;

  protected float scoreModifier;
  protected String moveList;

  protected SAIBase(AIData aiData, SGame gs, int me, SAILongTermMemory longtermMemory) {
    init(aiData, gs, me, longtermMemory);
  }

  public virtual void Init(AIData aiData, SGame gs, int me, SAILongTermMemory longtermMemory) {
    init(aiData, gs, me, longtermMemory);
  }

  private void init(AIData aiData, SGame gs, int me, SAILongTermMemory longtermMemory) {
    this.aiData = aiData;
    this.me = me;
    longTermMemory = longtermMemory;
    //
    SPlayer curp = gs.players[me];
    if (!curp.EndTurnReady) {
      bestAction = GameAction.BuildEndTurn(curp, EndTurnStage.Ready);
      hasBestAction = true;
    } else {
      hasBestAction = false;
    }
    ready = false;
    initDiagnosticData();
  }

  public bool IsReady { get { return ready; } }
  public GameAction BestAction {  get { return bestAction; } }
  public bool HasBestAction { get { return hasBestAction; } }

  //----------------
  // Diagnostic connectivity
  public long MaxMemory { get { return maxMemory - memoryAtStart; } }
  public long TimeSpent { get { return timeSpent; } }
  public long MovesConsidered { get { return totalMovesConsidered; } }
  public long FirstMovesImproved { get; protected set; }
  public Exception ThinkError { get { return thinkError; } }

  public virtual void Clear() {
    ready = false;
    hasBestAction = false;
    thinkError = null;
  }

  private void initDiagnosticData() {
    maxMemory = memoryAtStart = GC.GetTotalMemory(false);
    timeSpent = 0;
    totalMovesConsidered = 0;
    FirstMovesImproved = 0;
    movesConsidered = new int[aiData.halfDepths + 1];
    turnsConsidered = new int[aiData.halfDepths + 1];
    for (int i = 0; i < aiData.halfDepths; i++) {
      movesConsidered[i] = 0;
      turnsConsidered[i] = 0;
    }
    movesRejected = 0;
    duplicateStates = 0;
    bestDepth = 0;
    scoreModifier = 0;
    //
    moveList = null;
  }

  //----------------
  // Base Operation
  protected abstract bool Think();
  /// <summary>Do the inner loop, catching and recording any exceptions</summary>
  public bool innerThink() {
    try {
      TrackMemoryUsage();
      if (!Think()) return false;
    } catch (Exception e) {
      XDebug.LogWarning("AI exception {0}", e);
      thinkError = e;
      return false;
    }
    return true;
  }
  protected abstract bool ChooseAction();
  public void chooseAction() {
    try {
      if (ChooseAction()) hasBestAction = true;
    } catch (Exception e) {
      XDebug.LogWarning("AI exception {0}", e);
      thinkError = e;
    }
  }
  /// <summary>calls innerThink until thinkTime expires</summary>
  public void Think(long thinktime, long mincount, CancellationToken cancellationToken) {
    Stopwatch timer = new Stopwatch();
    timer.Start();
    isThinking = true;
    isThreaded = true;
    while (!cancellationToken.IsCancellationRequested) {
      bool ok = innerThink();
      if (!ok || timer.ElapsedMilliseconds >= thinktime && totalMovesConsidered >= mincount) break;
    }
    chooseAction();
    isThinking = false;
    timer.Stop();
    timeSpent += timer.ElapsedMilliseconds;
    Thread.MemoryBarrier();  // so that ready isn't set before the possible assignment of bestAction
    ready = true;
  }
  /// <summary>
  /// If approriate, this is a workable coroutine implementation, a cruder but easier approach to using threads.
  /// </summary>
  public IEnumerator ThinkCoroutine(long thinktime, long mincount, long timeSlice) {
    Stopwatch timer = new Stopwatch();
    timer.Start();
    isThinking = true;
    isThreaded = false;
    bool ok = true;
    while (ok && (timer.ElapsedMilliseconds < thinktime || totalMovesConsidered < mincount)) {
      long startTimeMs = timer.ElapsedMilliseconds;
      long numrounds = 0;  // we are linear - time is not affected except for by the number of rounds
      while (timer.ElapsedMilliseconds - startTimeMs <= timeSlice) {
        if (!innerThink()) {
          XDebug.Log("innerThink returned false");
          ok = false;
          break;
        }
        ++numrounds;
      }
      yield return null;
    }
    chooseAction();
    isThinking = false;
    timer.Stop();
    timeSpent += timer.ElapsedMilliseconds;
    ready = true;
  }

  //----------------
  // Diagnostics
  public virtual String GetDiagnostics() {
    StringBuilder sb = new StringBuilder();
    sb.AppendFormat("Threaded:{0}  Max memory used:{1:n0}  Time spent thinking:{2:n0} msec  Best score:{3}  Score modifier:{4}  Best depth:{5}\n",
      isThreaded, MaxMemory, timeSpent, bestScore, scoreModifier, bestDepth
    );
    sb.AppendFormat(" Moves rejected: {0:n0}   Duplicate game states discarded: {1:n0}\n", movesRejected, duplicateStates);
    for (int i = 0; i <= aiData.halfDepths; i++) {
      sb.AppendFormat(" {0}: Moves considered: {1:n0}  Turns considered: {2:n0}\n", i, movesConsidered[i], turnsConsidered[i]);
    }
    sb.AppendFormat("First moves improved:{0}\n", FirstMovesImproved);
    if (moveList != null)
      sb.Append(moveList);
    return sb.ToString();
  }

  protected void TrackMemoryUsage() {
    var memStats = MemoryChecker.UpdateMemoryStats("AI");
    if (memStats.usedMemorySize > maxMemory)
      maxMemory = memStats.usedMemorySize;
  }

  //----------------
  // Action processing
  protected void ListActions(SGame gs, IActionEvaluator evaluator) {
    if (gs.IsPlayersTurn(me)) ListActions(gs, me, evaluator, aiData);
    else {
      for (int i = 0; i < gs.players.Count; i++) {
        if (gs.IsPlayersTurn(i)) ListActions(gs, i, evaluator, aiData);
      }
    }
  }

  private static bool isMultiTargetSpell(SGame gs, SCard scard, out int minTargets, out int maxTargets) {
    XDebug.Verify(gs.ActingPlayer == scard.owner);
    SActivationContext context = new SActivationContext(gs, scard, Trigger.CastSpell, NullSEntity.Instance, null);
    bool multi = false;
    maxTargets = minTargets = 1;
    SCardAbility[] abilities = scard.Abilities.GetAbilitiesForTrigger(scard.CardData, Trigger.CastSpell);
    foreach (SCardAbility ability in abilities) {
      int max = (int)ability.TargetsMax.Evaluate(ref context);
      int min = (int)ability.TargetsMin.Evaluate(ref context);
      if (max > 1 || min > 1) {
        multi = true;
        if (max > maxTargets) maxTargets = max;
        if (min > minTargets) minTargets = min;
      }
    }
    return multi;
  }

  public static void ListActions(SGame gs, int playerIndex, IActionEvaluator evaluator, AIData aiData) {
    if (!XDebug.Verify(playerIndex >= 0 && playerIndex < gs.players.Count)) return;
    //
    SPlayer player = gs.players[playerIndex];
    // Init the evaluator to the initial state
    evaluator.Init(gs, player);
    // Add any allowable actions for the AI to consider
    //
    if (player.EndTurnReady && (!gs.IsFourPlayer || gs.GamePhase == GamePhaseT.EndTurn)) {
      if (player.hand.Count > player.HandCountMax) listDiscardChoices(gs, player, evaluator, true);
      else evaluator.AddAction(gs, player, GameAction.BuildEndTurn(player, EndTurnStage.Hard), DefaultEvalWeight, 0);
      return;
    }
    switch (gs.GamePhase) {
      case GamePhaseT.Divination:
      case GamePhaseT.DivinationAndDraw:
        listDivinationChoices(gs, player, evaluator);
        return;
      case GamePhaseT.DrawCardAndShuffle:
        listDrawCardAndShuffleChoices(gs, player, evaluator);
        return;
      case GamePhaseT.ActivateTargetedAbility:
        listActivateTargetedAbilityChoices(gs, player, evaluator);
        return;
      case GamePhaseT.Pillage:
        listPillageChoices(gs, player, evaluator);
        return;
      case GamePhaseT.DiscardEffect:
        listDiscardEffectChoices(gs, player, evaluator);
        return;
      case GamePhaseT.PlayCardOutOfTurn:
        while (evaluator.GetNextDecisionType() != AIDecisionType.None)
          listPlayCardOutOfTurnActions(gs, player, evaluator);
        evaluator.AddAction(gs, player, GameAction.BuildNoActionOutOfTurn(player), DefaultEvalWeight, 1f);
        return;
      case GamePhaseT.GameOver:
        // do nothing!
        return;
      default: {
        XDebug.LogError("Need to implement AI handling");
        return;
      }
      case GamePhaseT.Play: {
        if (!gs.CanPerformNormalTurnActions(playerIndex)) return;
        gs.ActingPlayer = playerIndex;
        if (gs.IsPlayerAlive(playerIndex)) {
          AIDecisionType nextType = evaluator.GetNextDecisionType();
          while (nextType != AIDecisionType.None) {
            switch (nextType) {
              case AIDecisionType.Burn: listBurnActions(gs, player, evaluator); break;
              case AIDecisionType.Play: listPlayActions(gs, player, evaluator); break;
              case AIDecisionType.Act: 
                listCreatureActions(gs, player, evaluator, aiData);
                listArtifactActions(gs, player, evaluator);
                listRelicActions(gs, player, evaluator);
                break;
            }
            nextType = evaluator.GetNextDecisionType();
          }
        }
        float scoreMod;
        uint weight = evaluator.EvalEndTurn(gs, player, out scoreMod);
        EndTurnStage endStage = gs.IsFourPlayer ? EndTurnStage.Soft : EndTurnStage.Hard;
        evaluator.AddAction(gs, player, GameAction.BuildEndTurn(player, endStage), weight, scoreMod);
      } return;
    }
  }
  private static void listDiscardChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator, bool endOfTurn) {
    for (int i = 0; i < curp.hand.Count; i++) {
      ActionTarget target = ActionTarget.BuildCard(curp.hand[i]);
      GameAction action = GameAction.BuildDiscard(curp, new ActionTarget[] { target }, endOfTurn);
      evaluator.AddAction(gs, curp, action, DefaultEvalWeight, 0);
    }
  }
  private static void listDivinationChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    DivinationPhaseState state = gs.CurrentPhaseState as DivinationPhaseState;
    if (!XDebug.Verify(state != null && state.Candidates != null && state.Candidates.Count > 0)) return;
    SPlayer actingPlayer = gs.GetPlayer(state.actingPlayerIndex);
    if (!XDebug.Verify(actingPlayer != null)) return;
    // list possible actions for a Divination post-death trigger
    foreach (SCard candidate in state.Candidates) {
      evaluator.AddAction(gs, actingPlayer, GameAction.BuildDivinationChoice(actingPlayer, candidate), DefaultEvalWeight, 0);
    }
  }
  private static void listDrawCardAndShuffleChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    DrawCardAndShufflePhaseState state = gs.CurrentPhaseState as DrawCardAndShufflePhaseState;
    if (!XDebug.Verify(state != null && state.minCount > 0 && state.maxCount >= state.minCount)) return;
    if (!XDebug.Verify(gs.GetPlayer(state.actingPlayerIndex) != null)) return;
    SPlayer targetPlayer = gs.GetPlayer(state.targetPlayerIndex);
    if (!XDebug.Verify(targetPlayer != null)) return;
    if (!XDebug.Verify(targetPlayer.hand.Count >= state.minCount)) return;

    if (state.minCount == 1 && state.maxCount == 1) {
      List<SCard> list = new List<SCard>(1);
      for (int i = 0; i < targetPlayer.hand.Count; i++) {
        list.Clear();
        list.Add(targetPlayer.hand[i]);
        GameAction action = GameAction.BuildShuffleHandCardsIntoLibrary(targetPlayer, list);
        evaluator.AddAction(gs, targetPlayer, action, DefaultEvalWeight, 0);
      }
    }
    else {
      List<int> indexList = new List<int>(targetPlayer.hand.Count);
      for (int i = 0; i < targetPlayer.hand.Count; i++) {
        indexList.Add(i);
      }
      List<SCard> list = new List<SCard>(state.maxCount);
      for (int k = 0; k < targetPlayer.hand.Count; k++) {
        int count = evaluator.Rng.GenerateInt(state.minCount, state.maxCount);
        list.Clear();
        Algorithm.Shuffle(indexList, evaluator.Rng);
        for (int i = 0; i < count; i++) {
          list.Add(targetPlayer.hand[indexList[i]]);
        }
        GameAction action = GameAction.BuildShuffleHandCardsIntoLibrary(targetPlayer, new List<SCard>(list));
        evaluator.AddAction(gs, targetPlayer, action, DefaultEvalWeight, 0);
      }
    }
  }
  private static void listActivateTargetedAbilityChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    ActivateTargetedAbilityPhaseState state = gs.CurrentPhaseState as ActivateTargetedAbilityPhaseState;
    if (!XDebug.Verify(state != null)) return;
    SPlayer actingPlayer = gs.GetPlayer(state.actingPlayerIndex);
    if (!XDebug.Verify(actingPlayer != null)) return;
    ISEntity sactor = gs.GetEntity(state.actorIID);
    if (sactor == null) sactor = state.BuildUntypedSource();
    int abilityIndex = sactor.Abilities.GetFirstAbilityWithGuid(sactor.CardData, state.ability.Data.guid);
    if (!XDebug.Verify(abilityIndex >= 0)) return;

    SCardAbility ability = state.ability;
    if (evaluator.EvalActivateTriggeredAbility(gs, actingPlayer, sactor, ability)) {
      considerActivateTriggeredAbilityActions(gs, actingPlayer, sactor, ability, abilityIndex, evaluator);
    }
  }
  private static void listPillageChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    PillagePhaseState state = gs.CurrentPhaseState as PillagePhaseState;
    if (!XDebug.Verify(state != null)) return;
    SPlayer targetPlayer = gs.GetPlayer(state.actingPlayerIndex);
    ISEntity sourceEntity = gs.GetEntity(state.SourceIid);
    ISEntity playerModifierEntity = gs.GetEntity(state.TargetPlayerModifierIid);
    if (!XDebug.Verify(targetPlayer != null)) return;
    if (!XDebug.Verify(sourceEntity != null)) return;
    if (!XDebug.Verify(playerModifierEntity != null)) return;

    for (int i = 0; i < targetPlayer.PlayerModifiers.Length; i++) {
      evaluator.AddAction(gs, targetPlayer, GameAction.BuildPillage(sourceEntity.BuildActionTarget(), playerModifierEntity.BuildActionTarget(), i),
        DefaultEvalWeight, 0);
    }
  }
  private static void listDiscardEffectChoices(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    DiscardEffectPhaseState state = gs.CurrentPhaseState as DiscardEffectPhaseState;
    if (!XDebug.Verify(state != null)) return;
    SPlayer actingPlayer = gs.GetPlayer(state.actingPlayerIndex);
    SPlayer targetPlayer = gs.GetPlayer(state.targetPlayerIndex);
    if (!XDebug.Verify(actingPlayer != null)) return;
    if (!XDebug.Verify(targetPlayer != null)) return;
    if (state.count == 1) {
      foreach (SCard scard in targetPlayer.hand) {
        evaluator.AddAction(gs, actingPlayer, GameAction.BuildDiscardEffect(actingPlayer, new ActionTarget[] { scard.BuildActionTarget() }), DefaultEvalWeight, 0);
      }
    }
    else {
      Relation relation = gs.GetRelation(curp.Index, targetPlayer);
      List<SCard> cards = new List<SCard>(targetPlayer.hand);
      if (relation.IsRelationFriendly()) {
        cards.Sort(SCardComparerRankingAscending);
      }
      else if (relation.IsRelationHostile()) {
        cards.Sort(SCardComparerRankingDescending);
      }
      ActionTarget[] targets = new ActionTarget[state.count];
      for (int i = 0; i < state.count; i++) targets[i] = cards[i].BuildActionTarget();
      evaluator.AddAction(gs, actingPlayer, GameAction.BuildDiscardEffect(actingPlayer, targets.ToArray()), DefaultEvalWeight, 0);
    }
  }
  private static int SCardComparerRankingAscending(SCard a, SCard b) {
    int mult = 10000;
    return (int)((a.CardData.rating - b.CardData.rating) * mult);
  }
  private static int SCardComparerRankingDescending(SCard a, SCard b) {
    return SCardComparerRankingAscending(b, a);
  }
  private static void listBurnActions(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    if (!curp.IsBurnActionAvailable || !curp.CanAddManaGem) return;
    for (int i = 0; i < curp.hand.Count; i++) {
      if (!SCard.IsValid(curp.hand[i])) continue;//ignore it
      if (!curp.hand[i].IsCardFaceRevealed(curp.Index)) continue;//ignore it
      if (!curp.hand[i].IsBurnable) continue;
      if (!curp.CanAddManaGemOfType(curp.hand[i].CardData.burn)) continue;
      if (!evaluator.EvalBurn(gs, curp, curp.hand[i])) continue;
      evaluator.AddAction(gs, curp, GameAction.BuildBurn(curp.hand[i]), DefaultEvalWeight, 0);
    }
  }
  private static void listPlayActions(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    gs.ActingPlayer = curp.Index;//Make sure we choose the appropriate targets!
    STeam myteam = curp.Team;
    for (int i = 0; i < curp.hand.Count; i++) {
      SCard scard = curp.hand[i];
      if (!SCard.IsValid(scard)) continue;//ignore it
      if (!scard.IsCardFaceRevealed(curp.Index)) continue;//ignore it
      if (!curp.CanPayCastingCost(scard)) continue;
      if (scard.CardData.type == CardType.Creature) {
        int startLane, endLane;
        curp.GetLaneIndexes(out startLane, out endLane);
        for (int j = startLane; j <= endLane; j++) {
          if (SCard.IsValid(myteam.lanes[j].creature)) continue;
          if (!evaluator.EvalSummon(gs, curp, scard, j)) continue;
          evaluator.AddAction(gs, curp, GameAction.BuildSummon(scard, myteam.TeamIndex, j), DefaultEvalWeight, 0);
        }
        continue;
      }
      if (scard.CardData.type == CardType.Spell || scard.CardData.type == CardType.Item) {
        // make an inital decision, then find ways that we can target
        if (evaluator.EvalCastSpell(gs, curp, scard)) {
          int maxtargets, mintargets;
          bool multitarget = isMultiTargetSpell(gs, scard, out mintargets, out maxtargets);
          if (!multitarget || mintargets <= 1) {
            Trigger trigger;
            if (!scard.CardData.TryGetCastSpellOrItemTrigger(out trigger)) {
              continue;
            }
            IEnumerable<ISEntity> targets = gs.GetTargets(scard, trigger);
            foreach (ISEntity starget in targets) {
              uint weight = evaluator.EvalCastSpell(gs, curp, scard, starget, out float scoremod);
              if (weight > 0) {
                evaluator.AddAction(gs, curp, GameAction.BuildCastSpell(scard, starget.BuildActionTarget()), weight, scoremod);
              }
            }
            continue;
          } else {
            XDebug.LogError("NYI - handle multitarget spells");
            continue;
          }
        }
      }
      if (scard.CardData.type == CardType.LaneEnchantment) {
        int startLane, endLane;
        curp.GetLaneIndexes(out startLane, out endLane);
        for (int j = startLane; j <= endLane; j++) {
          SLaneEnchantment laneEnchantment = myteam.lanes[j].enchantment;
          if (SCard.IsValid(laneEnchantment) && !scard.CanClobber(laneEnchantment)) continue;
          if (!evaluator.EvalCastLane(gs, curp, scard, j)) continue;
          evaluator.AddAction(gs, curp, GameAction.BuildEnchantLane(scard, curp.TeamIndex, j), DefaultEvalWeight, 0);
        }
        continue;
      }
      if (scard.CardData.type == CardType.Artifact) {
        int modifierSlotIndex = curp.GetCastPlayerModifierSlotIndex(scard);
        if (modifierSlotIndex < 0) {
          for (int j = 0; j < curp.PlayerModifiersMax; j++) {
            evaluator.AddAction(gs, curp, GameAction.BuildCastArtifact(scard, curp.PlayerModifierSlots[j]), DefaultEvalWeight, 0);
          }
        }
        else {
          evaluator.AddAction(gs, curp, GameAction.BuildCastArtifact(scard, curp.PlayerModifierSlots[modifierSlotIndex]), DefaultEvalWeight, 0);
        }
      }
    }
  }
  private static void listPlayCardOutOfTurnActions(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    gs.ActingPlayer = curp.Index;//Make sure we choose the appropriate targets!
    STeam myteam = curp.Team;
    for (int i = 0; i < curp.hand.Count; i++) {
      SCard scard = curp.hand[i];
      if (!SCard.IsValid(scard)) continue;//ignore it
      if (!scard.IsCardFaceRevealed(curp.Index)) continue;//ignore it
      if (!curp.CanPayCastingCost(scard)) continue;
      if (scard.CardData.type == CardType.Creature) {
        int startLane, endLane;
        curp.GetLaneIndexes(out startLane, out endLane);
        for (int j = startLane; j <= endLane; j++) {
          if (SCard.IsValid(myteam.lanes[j].creature)) continue;
          if (!evaluator.EvalSummon(gs, curp, scard, j)) continue;
          evaluator.AddAction(gs, curp, GameAction.BuildSummonOutOfTurn(scard, myteam.TeamIndex, j), DefaultEvalWeight, 0);
        }
        continue;
      }
      if (scard.CardData.type == CardType.Spell || scard.CardData.type == CardType.Item) {
        // make an inital decision, then find ways that we can target
        if (evaluator.EvalCastSpell(gs, curp, scard)) {
          int maxtargets, mintargets;
          bool multitarget = isMultiTargetSpell(gs, scard, out mintargets, out maxtargets);
          if (!multitarget || mintargets <= 1) {
            Trigger trigger;
            if (!scard.CardData.TryGetCastSpellOrItemTrigger(out trigger)) {
              continue;
            }
            IEnumerable<ISEntity> targets = gs.GetTargets(scard, trigger);
            foreach (ISEntity starget in targets) {
              uint weight = evaluator.EvalCastSpell(gs, curp, scard, starget, out float scoremod);
              if (weight > 0) {
                evaluator.AddAction(gs, curp, GameAction.BuildCastSpellOutOfTurn(scard, starget.BuildActionTarget()), weight, scoremod);
              }
            }
            continue;
          }
          else {
            XDebug.LogError("NYI - handle multitarget spells");
            continue;
          }
        }
      }
      if (scard.CardData.type == CardType.LaneEnchantment) {
        int startLane, endLane;
        curp.GetLaneIndexes(out startLane, out endLane);
        for (int j = startLane; j <= endLane; j++) {
          SLaneEnchantment laneEnchantment = myteam.lanes[j].enchantment;
          if (SCard.IsValid(laneEnchantment) && !scard.CanClobber(laneEnchantment)) continue;
          if (!evaluator.EvalCastLane(gs, curp, scard, j)) continue;
          evaluator.AddAction(gs, curp, GameAction.BuildEnchantLaneOutOfTurn(scard, curp.TeamIndex, j), DefaultEvalWeight, 0);
        }
        continue;
      }
      if (scard.CardData.type == CardType.Artifact) {
        int modifierSlotIndex = curp.GetCastPlayerModifierSlotIndex(scard);
        if (modifierSlotIndex < 0) {
          for (int j = 0; j < curp.PlayerModifiersMax; j++) {
            evaluator.AddAction(gs, curp, GameAction.BuildCastArtifactOutOfTurn(scard, curp.PlayerModifierSlots[j]), DefaultEvalWeight, 0);
          }
        }
        else {
          evaluator.AddAction(gs, curp, GameAction.BuildCastArtifactOutOfTurn(scard, curp.PlayerModifierSlots[modifierSlotIndex]), DefaultEvalWeight, 0);
        }
      }
    }
  }
  private static void listCreatureActions(SGame gs, SPlayer curp, IActionEvaluator evaluator, AIData aiData) {
    if (!XDebug.Verify(gs != null && curp != null)) return;
    //
    STeam myteam = curp.Team;
    if (!XDebug.Verify(myteam != null && myteam.lanes.IsValid)) return;
    int startLane, endLane;
    curp.GetLaneIndexes(out startLane, out endLane);
    if (!XDebug.Verify(startLane >= 0 && endLane < myteam.lanes.Count)) return;
    for (int i = startLane; i <= endLane; i++) {
      SCreature creature = myteam.lanes[i].creature;
      if (!SCreature.IsValid(creature)) continue;
      listCreatureActions(gs, curp, creature, evaluator, aiData);
    }
  }
  private static void listArtifactActions(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    for (int i = 0; i < curp.PlayerModifiers.Length; i++) {
      SPlayerModifier modifier = curp.PlayerModifiers[i];
      if (modifier == null) continue;
      SCardAbility[] abilities = modifier.Abilities.GetAbilities(modifier.CardData);
      for (int u = 0; u < abilities.Length; u++) {
        SCardAbility ability = abilities[u];
        if (!ability.Data.triggerFlags.HasTrigger(Trigger.Activate) || !modifier.CanActivateAbility(gs, ability)) continue;
        if (!evaluator.EvalActivateAbility(gs, curp, modifier, ability)) continue;
        considerActivateAbilityActions(gs, curp, modifier, ability, u, evaluator);
      }
    }
  }
  private static void listRelicActions(SGame gs, SPlayer curp, IActionEvaluator evaluator) {
    SRelic pwr = curp.Power;
    if (pwr == null) return;
    SCardAbility[] abilities = pwr.Abilities.GetAbilities(pwr.CardData);
    for (int u = 0; u < abilities.Length; u++) {
      SCardAbility ability = abilities[u];
      if (!ability.Data.triggerFlags.HasTrigger(Trigger.Activate) || !pwr.CanActivateAbility(gs, ability)) continue;
      if (!evaluator.EvalActivateAbility(gs, curp, pwr, ability)) continue;
      considerActivateAbilityActions(gs, curp, pwr, ability, u, evaluator);
    }
  }
  private static void listCreatureActions(SGame gs, SPlayer curp, SCreature creature, IActionEvaluator evaluator, AIData aiData) {
    if (!XDebug.Verify(aiData != null && SCreature.IsValid(creature))) return;
    // see if we should move
    if (aiData.considerMoving && creature.CanMove(gs)) {
      uint weight = evaluator.EvalMove(gs, curp, creature, out float scoremod);
      if (weight > 0) {
        STeam myteam = curp.Team;
        IEnumerable<int> lanes = creature.GetMoveDestinations(gs);
        foreach (int lane in lanes) {
          SCreature occupant = myteam.lanes[lane].creature;
          if (occupant == null) {
            evaluator.AddAction(gs, curp, GameAction.BuildMove(creature, myteam.TeamIndex, lane), weight, scoremod);
          }
          else if (occupant.CanMove(gs)) {
            weight = (weight + evaluator.EvalMove(gs, curp, occupant, out float scoremod2)) / 2;
            if (weight > 0) {
              evaluator.AddAction(gs, curp, GameAction.BuildSwapMove(creature, occupant), weight, (scoremod + scoremod2) * 0.5F);
            }
          }
        }
      }
    }
    // see if we should use an activated ability
    SCardAbility[] abilities = creature.Abilities.GetAbilities(creature.CardData);
    if (XDebug.Verify(abilities != null)) {
      for (int abilityIndex = 0; abilityIndex < abilities.Length; abilityIndex++) {
        SCardAbility ability = abilities[abilityIndex];
        if (!creature.CanActivateAbility(gs, curp, ability, abilityIndex, false)) continue;
        if (!evaluator.EvalActivateAbility(gs, curp, creature, ability)) continue;
        considerActivateAbilityActions(gs, curp, creature, ability, abilityIndex, evaluator);
      }
    }
    // see if we should attack
    if (creature.CanAttack(gs)) {
      considerAttackActions(gs, curp, creature, evaluator);
    }
  }
  private static void considerAttackActions(SGame gs, SPlayer player, SCreature attacker, IActionEvaluator evaluator) {
    #if !NO_ENEMY_COMBOS
    int oppplayerindex = gs.GetOppositePlayerIndex(player.Index);
    int lanei = attacker.lane;
    SPlayer oppp = gs.players[oppplayerindex];
    STeam oppTeam = oppp.Team;
    if (attacker.CanAttackLane(gs, oppTeam.TeamIndex, lanei))
      evaluator.AddAction(gs, player, GameAction.BuildAttack(attacker, SGame.GetAttackTarget(oppp, lanei)), DefaultEvalWeight, 0);
    if (attacker.CanAttackLane(gs, oppTeam.TeamIndex, lanei-1))
      evaluator.AddAction(gs, player, GameAction.BuildAttack(attacker, SGame.GetAttackTarget(oppp, lanei-1)), DefaultEvalWeight, 0);
    if (attacker.CanAttackLane(gs, oppTeam.TeamIndex, lanei+1))
      evaluator.AddAction(gs, player, GameAction.BuildAttack(attacker, SGame.GetAttackTarget(oppp, lanei+1)), DefaultEvalWeight, 0);
    #endif
  }
  private static void considerActivateAbilityActions(SGame gs, SPlayer curp, SCreature creature, SCardAbility ability, int abilityIndex, IActionEvaluator evaluator) {
    IEnumerable<ISEntity> targets = gs.GetTargets(curp, creature, ability, abilityIndex);
    foreach (ISEntity target in targets) {
      uint weight = evaluator.EvalActivateAbility(gs, curp, creature, ability, target, out float scoremod);
      if (weight != 0) {
        evaluator.AddAction(gs, curp,
          GameAction.BuildActivateAbility(creature, target.BuildActionTarget(), abilityIndex), weight, scoremod);
      }
    }
  }

  private static void considerActivateTriggeredAbilityActions(SGame gs, SPlayer curp, ISEntity sactor, SCardAbility ability, int abilityIndex,
      IActionEvaluator evaluator)
  {
    SValueStore? paramValues = (gs.CurrentPhaseState as ActivateTargetedAbilityPhaseState)?.ValueStore;
    IEnumerable<ISEntity> targets = gs.GetTargets(curp, sactor, ability, abilityIndex, paramValues);
    foreach (ISEntity target in targets) {
      uint weight = evaluator.EvalActivateTriggeredAbility(gs, curp, sactor, ability, target, out float scoremod);
      if (weight > 0) {
        evaluator.AddAction(gs, curp, GameAction.BuildActivateTriggeredAbility(
            sactor.BuildActionTarget(), target.BuildActionTarget(), abilityIndex), weight, scoremod);
      }
    }
  }

  private static void considerActivateAbilityActions(SGame gs, SPlayer curp, SPlayerModifier artifact, SCardAbility ability, int abilityIndex, IActionEvaluator evaluator) {
    IEnumerable<ISEntity> targets = gs.GetTargets(curp, artifact, ability, abilityIndex);
    foreach (ISEntity target in targets) {
      uint weight = evaluator.EvalActivateAbility(gs, curp, artifact, ability, target, out float scoremod);
      if (weight > 0) {
        evaluator.AddAction(gs, curp, GameAction.BuildActivateAbility(artifact, target.BuildActionTarget(), abilityIndex), weight, scoremod);
      }
    }
  }

  private static void considerActivateAbilityActions(SGame gs, SPlayer curp, SRelic relic, SCardAbility ability, int abilityIndex, IActionEvaluator evaluator) {
    IEnumerable<ISEntity> targets = gs.GetTargets(curp, relic, ability, abilityIndex);
    foreach (ISEntity target in targets) {
      uint weight = evaluator.EvalActivateAbility(gs, curp, relic, ability, target, out float scoremod);
      if (weight > 0) {
        evaluator.AddAction(gs, curp, GameAction.BuildActivateAbility(relic, target.BuildActionTarget(), abilityIndex), weight, scoremod);
      }
    }
  }

  //----------------
  // Game state evaluation
  protected float EvalScore(SGame gs, int pov) {
    float score = 0;
    //
    for (int pi = 0; pi < gs.players.Count; pi++) {
      SPlayer player = gs.players[pi];
      Relation relation = gs.GetRelation(pov, pi);
      bool isPov = relation == Relation.Owner;
      bool friendly = relation == Relation.Owner || relation == Relation.Ally;
      bool opponent = relation == Relation.Opponent;
      if (!gs.IsPlayerAlive(player.Index)) {
        if (isPov) score += aiData.scoreIfDead;
        else if (opponent) score += aiData.scoreIfOpponentDead;
        continue;//dead - no scoring;
      }
      if (isPov) {
        int curh = XMath.Max(0, player.CurHealth);
        score += aiData.scorePerHealthM * XMath.Pow(curh, aiData.scorePerHealthP) + aiData.scorePerHealthB;
      }
      else if (opponent) {
        int curh = XMath.Max(0, player.CurHealth);
        score += aiData.scorePerOppHealthM * XMath.Pow(curh, aiData.scorePerOppHealthP) + aiData.scorePerOppHealthB;
      }
      float playerScore = 0;
      playerScore += evalScoreForMana(player);
      playerScore += evalScoreForCardsInHand(player);
      playerScore += evalScoreForPlayerModifiers(player);
      if (isPov || opponent) {
        playerScore += evalScoreForLanes(player);
      }
      score += friendly ? playerScore : -playerScore;
    }
    return score;
  }
  private float evalScoreForMana(SPlayer curp) {
    float score = 0;
    //extra bonus for having greater potential in hand
    for (int i = 0; i < 7; i++) {
      int count = curp.GetMaxMana((ManaType)i);
      score += aiData.scorePerManaGemM * XMath.Pow(count, aiData.scorePerManaGemP) + aiData.scorePerManaGemB;
    }
    return score;
  }
  private float evalScoreForCardsInHand(SPlayer curp) {
    float score = 0;
    //score for cards in hand
    for (int i = 0; i < curp.HandCount; i++) {
      SCard scard = curp.hand[i];
      CardData card = curp.hand[i].CardData;
      if (card != null && card != CardData.Invalid) {
        if (curp.CanPayCastingCost(curp.hand[i])) {
          score += aiData.scorePerPlayableCard * aiData.GetRating(curp.hand[i].CardData) * 0.2f;
        }
        else
          score += aiData.scorePerUnplayableCard * aiData.GetRating(curp.hand[i].CardData) * 0.2f;
      }
      else
        score += (aiData.scorePerPlayableCard + aiData.scorePerUnplayableCard) / 2f * aiData.scorePerUnknownCard * 0.2f;
    }
    return score;
  }

  private float evalScoreForPlayerModifiers(SPlayer player) {
    float score = 0;
    if (player.PlayerModifiers != null) {
      float cardMult = aiData.scorePerCardInLane;
      for (int i = 0; i < player.PlayerModifiers.Length; i++) {
        for (SPlayerModifier pmod = player.PlayerModifiers[i]; pmod != null && pmod.HasCard; pmod = pmod.SubEntity as SPlayerModifier) {
          CardData curCard = pmod.CardData;
          float cardScore = cardMult * aiData.GetRating(curCard) * 0.2f;
          score += cardScore;
        }
      }
    }
    return score;
  }
  private float evalScoreForLanes(SPlayer player) {
    float score = 0;
    float cardMult = aiData.scorePerCardInLane;
    STeam team = player.Team;
    for (int i = 0; i < team.lanes.Count; i++) {
      SCreature scard = team.lanes[i].creature;
      if (SCard.IsValid(scard)) {
        float cardRating = aiData.GetRating(scard.scard.CardData);
        // encourage healthy Creatures
        float oopsHealth = scard.CurHealth - scard.CardData.health;
        float oopsAttack = scard.Attack - scard.CardData.attack;
        cardRating += oopsHealth * aiData.scorePerCreatureHealthBuff;
        cardRating += oopsAttack * aiData.scorePerCreatureAttackBuff;
        cardRating += scard.Energy * aiData.scorePerEnergy;
        cardRating = Math.Max(cardRating, 0.5F);//well - it's a creature. It's good.
        score += cardMult * cardRating * 0.2f;
      }
      //
      SLaneEnchantment laneEnchantment = team.lanes[i].enchantment;
      if (SCard.IsValid(laneEnchantment)) {
        float cardScore = cardMult * aiData.GetRating(laneEnchantment.scard.CardData) * 0.2f;
        if (scard != null) {
          // well - this isn't precise, but it encourages cards like spell dampening to be played onto lanes without creatures in order to be safe
          if (laneEnchantment.scard.CardData.AiStyle == AiStyle.NoOccupy) {
            cardScore += laneEnchantment.scard.CardData.AiQuant;
          }
          else
            cardScore += cardMult * aiData.scorePerOccupiedEnchantment * 0.2f;
        }
        score += cardScore;
      }
    }
    return score;
  }
}
}

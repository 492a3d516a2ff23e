/*
 * Validates game actions against the synchronized game state, applies them to a cloned state,
 * checks the checksums, records them in the game history and hands the new state to the game
 * controller. In true client-server mode, a live local action is only validated and sent to the
 * server. Game events are routed the same way: sent when they are local and live, then performed.
 * Checksum and validation errors that come back are logged with the matching client and server
 * states, or the UI is rolled back for the failed action. Each frame, Update drives the
 * presentation queue and, once that queue drains and creatures are idle after a perform, runs a
 * two-way consistency check between presentation entities and simulation entities.
 */
namespace BrisaTec.Ccg {
using System.Text;

using UnityEngine;

using BrisaTec.Util;

[System.Serializable]
public class GamePerformer
{
	#region Singleton Support

	/// <summary>
	/// Set by the constructor, so the most recently constructed performer is the one that the
	/// static helpers such as ResetEffectInvocationBase act on.
	/// </summary>
	static public GamePerformer Instance { get; private set; }
	static public bool IsInstantiated { get { return Instance != null; } }

	public GamePerformer()
	{
		// Constructing a second performer silently replaces the first as Instance.
		Instance = this;
	}
	#endregion

	/// <summary>
	/// This appends an GameAction to the Game History.  The order in which these are
	/// performed must always replicate the order in which they were originally applied to
	/// the game state.  It must also be the case that Actions are never applied to the
	/// game state without being recorded first.  This requirement isn't handled
	/// gracefully in the code; instead, please just try not to expose any public ways to
	/// circumvent this rule.
	/// </summary>
	public void TransmitAndRecordAction(bool isReplay, Player player, GameAction gameAction, uint prechecksum, uint postchecksum, SGame sgame, int movesConsidered = 0)
	{
		// Stays 0 when the action is not sent (remote player, replay, true client-server, or not
		// in a game), and that 0 is what the history records as the token.
		ulong token = 0;

		if (player.IsLocal && !isReplay)
		{
			// In true client-server mode this path never sends; Perform's server branch sends such
			// actions itself without recording them.
			if (!GlobalSingleton<ClientController>.Instance.TrueClientServer && GlobalSingleton<ClientController>.Instance.IsInGame)
			{
				// Taken before History.Add, so it is the position this action will occupy, e.g.
				// with 5 recorded actions the new one is sent as index 5.
				int index = SceneSingleton<GameController>.Instance.History.Count;
				token = GlobalSingleton<ClientController>.Instance.SendGameAction(index, player.Index, gameAction, prechecksum, postchecksum, movesConsidered);
			}
		}

		// Every call records, including replays and remote actions; sgame is the state the action
		// was applied to, so each history node holds its pre-action state.
		SceneSingleton<GameController>.Instance.History.Add(token, player.AccountId, gameAction, prechecksum, postchecksum, sgame, movesConsidered);
	}

	/// <summary>
	/// Returns null if the action is valid, otherwise an error message.
	/// </summary>
	public string ValidateAction(Player player, GameAction gameAction)
	{
		if (!XDebug.Verify(player != null)) { return "null player"; }
		// Only validates against the synchronized state; the validated game and predicted checksum
		// are discarded here, so nothing is mutated or recorded.
		SGame sgame = SceneSingleton<GameController>.Instance.SynchedSGame;
		SGame validatedGame;
		uint    postchecksum;
		return GameSimulator.ValidateAction(sgame, player.Index, gameAction, out validatedGame, out postchecksum);
	}

	/// <summary>
	/// Null is returned if the action was performed, else a string containing an error message is
	/// returned.
	/// </summary>
	public string Perform(Player player, GameAction gameAction, bool isLocalAction = true, bool isLocalUIAction = true, uint expectedPreChecksum = 0, uint expectedPostChecksum = 0, bool isReplay = false, int movesConsidered = 0)
	{
		if (!XDebug.Verify(player != null)) { return "Argument null: player"; }

		SGame sgame = SceneSingleton<GameController>.Instance.SynchedSGame;

		SGame validatedGame;
		uint postchecksum;
		// ValidateAction does not touch sgame, and its outputs are kept: validatedGame is used for
		// the mismatch dump and postchecksum is the value the applied clone must reproduce.
		string error = GameSimulator.ValidateAction(sgame, player.Index, gameAction, out validatedGame, out postchecksum);
		if (error != null)
		{
			error = string.Format("GamePerformer.Perform action {0} validate failed: {1}", gameAction, error);
			XDebug.LogWarning(error);
			return error;
		}

		// Looked up from the pre-action state so Metrics.PerformAction sees the player as it was
		// before the action.
		SPlayer playerState = sgame.GetPlayer(player.Index);

		// Set before the checksum checks, so even a perform that fails after validation still
		// schedules a presentation check in the next Update.
		needsValidatePresentation = true;

		uint prechecksum = sgame.Checksum(0);
		// The check only applies to non-local actions with a nonzero expectation; 0 means no
		// expectation. E.g. a remote action expecting 0x1234 while the local state hashes to
		// 0x1235 reports the error to the server and returns without applying anything.
		if (!XDebug.Verify(isLocalAction || expectedPreChecksum == 0 || prechecksum == expectedPreChecksum, "Prechecksum mismatch. GameId:{0}  Player:{1}  Action:{2}  PreChecksum:{3}  Expected:{4}", sgame.GameId, player, gameAction, prechecksum, expectedPreChecksum))
		{
			// The report carries the current history count as the index, the local prechecksum,
			// and 0 for the postchecksum because nothing was applied yet.
			GlobalSingleton<ClientController>.Instance.Send(new GameErrorMessage_ClFe(
				0, 
				sgame.GameId,
				SceneSingleton<GameController>.Instance.History.Count,
				prechecksum,
				0,
				GlobalSingleton<ClientController>.Instance.GameSyncCounter));
			return "Checksum mismatch";
		}
		// The action is simulated locally when it is remote, a replay, or the client is not in
		// true client-server mode; a live local action in true client-server mode only goes to the
		// server.
		if (!isLocalAction || isReplay || !GlobalSingleton<ClientController>.Instance.TrueClientServer)
		{
			SGame performedGame = sgame.Clone(false); // To make sure we don't corrupt the course of events, apply first to a clone.
			error = GameSimulator.ApplyAction(performedGame, player.Index, gameAction, isLocalUIAction);
			if (!XDebug.Verify(error == null))
			{
				error = string.Format("GamePerformer.Perform action {0} ApplyAction failed: {1}", gameAction, error);
				XDebug.LogError(error);
				return error;
			}
			// Determinism check: applying the action must give the same checksum that validation
			// predicted. On a mismatch both states are dumped and the action is neither recorded
			// nor applied.
			if (!XDebug.Verify(performedGame.Checksum(0) == postchecksum))
			{
				StringBuilder sb = new StringBuilder();
				if (validatedGame != null)
				{
					sb.Append("Validation Game:");
					validatedGame.Print(sb);
				}
				sb.Append("Applied Game:");
				performedGame.Print(sb);
				XDebug.LogWarning(sb.ToString());
				return "Validate checksum didn't match Apply checksum";
			}
			// Only after local apply and validate agree is the result compared with the sender's
			// postchecksum, again skipped for local actions or an expectation of 0.
			if (!XDebug.Verify(isLocalAction || expectedPostChecksum == 0 || postchecksum == expectedPostChecksum, "Postchecksum mismatch. GameId:{0}  Player:{1}  Action:{2}  PreChecksum:{3}  Expected:{4}", sgame.GameId, player, gameAction, postchecksum, expectedPostChecksum))
			{
				GlobalSingleton<ClientController>.Instance.Send(new GameErrorMessage_ClFe(
				0, 
				sgame.GameId,
				SceneSingleton<GameController>.Instance.History.Count,
				prechecksum,
				postchecksum,
				GlobalSingleton<ClientController>.Instance.GameSyncCounter));
				return "Checksum mismatch";
			}
		
			XDebug.Log("GamePerformer.Perform: {0}, Index={1}, Action={2}, PreChecksum={3}, PostChecksum={4}, isLocalAction={5}, MovesConsidered={6}",
				player,
				SceneSingleton<GameController>.Instance.History.Count,
				gameAction,
				prechecksum,
				postchecksum,
				isLocalAction,
				movesConsidered);

			// Runs while sgame is still the pre-action state, before SetNextGameState swaps it.
			SceneSingleton<GameController>.Instance.Metrics.PerformAction(sgame, playerState, gameAction);

			// Recording comes before SetNextGameState, which keeps the rule from
			// TransmitAndRecordAction's summary that an action is never applied without being
			// recorded first.
			TransmitAndRecordAction(isReplay, player, gameAction, prechecksum, postchecksum, sgame, movesConsidered);

			// This is where SGame is practically mutated.
			SceneSingleton<GameController>.Instance.SetNextGameState(performedGame);
			SceneSingleton<GameController>.Instance.AddVisualHistory(player.AccountId, gameAction);
			SceneSingleton<GameController>.Instance.OnApplyAction();

			// Only players driven by an AI get the resulting state.
			if (player.AI != null)
			{
				player.AI.OnPerformedAction(gameAction, performedGame);
			}

			// A replay that reaches game over marks that no results are expected.
			if (performedGame.IsGameOver)
			{
				if (isReplay)
				{
					SceneSingleton<GameController>.Instance.DontExpectResults = true;
				}
			}
		}
		else // server
		{
			// Nothing is applied or recorded locally here; the action goes out with the
			// validation-predicted postchecksum and the current history count as its index.
			if (GlobalSingleton<ClientController>.Instance.IsInGame)
			{
				int index = SceneSingleton<GameController>.Instance.History.Count;
				GlobalSingleton<ClientController>.Instance.SendGameAction(index, player.Index, gameAction, prechecksum, postchecksum, movesConsidered);
			}
		}

		// Null covers both the locally applied path and the send-only path.
		return null;
	}

	/// <summary>
	/// Performs an action that another player made (sent by the server, or buffered before the game began), checked
	/// against the checksums that came with it. Its presentation is shown; no tech tracker, not a validate run.
	/// </summary>
	public string Perform(Player player, GameAction gameAction, uint preChecksum, uint postChecksum, bool suppressPresentation, bool showTechTracker, bool isValidate)
	{
		XDebug.Verify(!suppressPresentation && !showTechTracker && !isValidate, "GamePerformer.Perform: only the shown, non-validate form is known");
		// Forwards as a non-local action with isLocalUIAction false, so both supplied checksums
		// are enforced; the three flags are only checked by the Verify above and are not passed
		// on.
		return Perform(player, gameAction, false, false, preChecksum, postChecksum);
	}

	public void Perform(IGameEvent gameEvent, bool isLocalEvent)
	{
		// Invalid games and null events are dropped without sending or performing.
		if (!XDebug.Verify(GameController.IsGameValid) || !XDebug.Verify(gameEvent != null))
		{
			return;
		}

		// This allows these events to happen during replay since for example the termination
		// push message that informs the playes the game is over is generated at the end of the
		// replay.
		if (!SceneSingleton<GameController>.Instance.IsLive)
		{
			if (!gameEvent.CanPerformDuringReplay)
			{
				return;
			}
		}
		else if (isLocalEvent && GlobalSingleton<ClientController>.Instance.IsInGame)
		{
			GlobalSingleton<ClientController>.Instance.SendGameEvent(gameEvent);
		}

		gameEvent.Perform();
	}

	/// <summary>
	/// Diagnoses an error reported for history position index by branching on the error's leading
	/// text. gameRecord carries the server's state, while cindex and cgame let the caller supply a
	/// client state that the history cannot give.
	/// </summary>
	public void GameError(ulong token, string error, int index, int player, GameAction action, uint preChecksum, uint postChecksum, GameRecord gameRecord, int cindex = -1, SGame cgame = null)
	{
		if (!XDebug.Verify(error != null) || !SceneSingleton<GameController>.IsInstantiated)
		{
			return;
		}

		// Without a server record in true client-server mode, there is no state to compare, so
		// only the UI is rolled back.
		if (gameRecord == null && GlobalSingleton<ClientController>.Instance.TrueClientServer)
		{
			handleClientServerGameError(token, error, index, player, action, preChecksum, postChecksum);
			return;
		}

		if (!XDebug.Verify(gameRecord != null)) { return; }
		SGame gameState = gameRecord.GameState;
		if (!XDebug.Verify(gameState != null)) { return; }

		XDebug.LogWarning(error);

		// Each branch pairs a client state with the server's gameState; for prechecksum errors,
		// the client state is the one from before the action at index.
		if (error.StartsWith("Prechecksum mismatch"))
		{
			XDebug.Log("Prechecksum mismatch (preChecksum={0:x}; postChecksum={1:x}", preChecksum, postChecksum);
			// With no history yet, the first action's pre-state is the controller's current state.
			if (index == 0 && SceneSingleton<GameController>.Instance.History.Count == 0)
			{
				SGame gcSGame = SceneSingleton<GameController>.Instance.SGame;
				if (XDebug.Verify(gameState != null && gcSGame != null))
				{
					gcSGame.DebugLog("Client game state");
					gameState.DebugLog("Server game state");
				}
			}
			else if (XDebug.Verify(index >= 0 && SceneSingleton<GameController>.Instance.History.Count > index))
			{
				// The node at index holds the state that the action at index was applied to,
				// matching what History.Add stores.
				GameHistory.Node node = SceneSingleton<GameController>.Instance.History[index];
				if (XDebug.Verify(node != null && node.SGame != null && gameState != null))
				{
					node.SGame.DebugLog("Client game state");
					gameState.DebugLog("Server game state");
					StringBuilder sb = new StringBuilder();
					node.SGame.Print(sb);
					ClientController.LogToServer(LogLevel.Warning, "Prechecksum mismatch pregamestate gameId={0} index={1} count={2}\n==============================================================\n{3}", node.SGame.GameId, index, SceneSingleton<GameController>.Instance.History.Count, sb.ToString());
					SGame gcSGame = SceneSingleton<GameController>.Instance.SGame;
					if (XDebug.Verify(gcSGame != null))
					{
						sb = new StringBuilder();
						gcSGame.Print(sb);
						ClientController.LogToServer(LogLevel.Warning, "Prechecksum mismatch local client game state gameId={0}\n==============================================================\n{1}", gcSGame.GameId, sb.ToString());
					}
				}
			}
			else // index out of range
			{
				// The index lies beyond local history, so the latest recorded pre-state is logged
				// for comparison.
				GameHistory.Node lastNode = SceneSingleton<GameController>.Instance.History[SceneSingleton<GameController>.Instance.History.Count - 1];
				if (XDebug.Verify(lastNode != null && lastNode.SGame != null && gameState != null))
				{
					lastNode.SGame.DebugLog(string.Format("Client game state for index {0}", SceneSingleton<GameController>.Instance.History.Count - 1));
					gameState.DebugLog(string.Format("Server game state for index {0}", index));
				}
			}
		}
		else if (error.StartsWith("Postchecksum mismatch."))
		{
			XDebug.Log("Postchecksum mismatch (preChecksum={0:x}; postChecksum={1:x}", preChecksum, postChecksum);
			// For postchecksum errors three states are logged: the pre-state at index, the current
			// local state, and the next node's state if present.
			if (XDebug.Verify(index >= 0 && SceneSingleton<GameController>.Instance.History.Count > index))
			{
				GameHistory.Node node = SceneSingleton<GameController>.Instance.History[index];
				if (XDebug.Verify(node != null && node.SGame != null && gameState != null))
				{
					node.SGame.DebugLog("Client game state");
					gameState.DebugLog("Server game state");
					StringBuilder sb = new StringBuilder();
					node.SGame.Print(sb);
					ClientController.LogToServer(LogLevel.Warning, "Postchecksum mismatch pregamestate gameId={0} index={1} count={2}\n==============================================================\n{3}", node.SGame.GameId, index, SceneSingleton<GameController>.Instance.History.Count, sb.ToString());
				}
				
				SGame localGameState = SceneSingleton<GameController>.Instance.SGame;
				if (XDebug.Verify(localGameState != null))
				{
					StringBuilder sb = new StringBuilder();
					localGameState.Print(sb);
					ClientController.LogToServer(LogLevel.Warning, "Postchecksum mismatch local client game state gameId={0}\n==============================================================\n{1}", localGameState.GameId, sb.ToString());
				}
				
				// The node after index holds the state produced by the action at index, i.e. the
				// local post-state.
				if (index + 1 < SceneSingleton<GameController>.Instance.History.Count)
				{
					GameHistory.Node nextNode = SceneSingleton<GameController>.Instance.History[index + 1];
					if (XDebug.Verify(nextNode != null && nextNode.SGame != null))
					{
						StringBuilder sb = new StringBuilder();
						nextNode.SGame.Print(sb);
						ClientController.LogToServer(LogLevel.Warning, "Postchecksum mismatch postgamestate gameId={0} index={1} count={2}\n==============================================================\n{3}", nextNode.SGame.GameId, index + 1, SceneSingleton<GameController>.Instance.History.Count, sb.ToString());
					}
				}
			}
			else // index out of range
			{
				GameHistory.Node lastNode = SceneSingleton<GameController>.Instance.History[SceneSingleton<GameController>.Instance.History.Count - 1];
				if (XDebug.Verify(lastNode != null && lastNode.SGame != null && gameState != null))
				{
					lastNode.SGame.DebugLog(string.Format("Client game state for index {0}", SceneSingleton<GameController>.Instance.History.Count - 1));
					gameState.DebugLog(string.Format("Server game state for index {0}", index));
					StringBuilder sb = new StringBuilder();
					lastNode.SGame.Print(sb);
					ClientController.LogToServer(LogLevel.Warning, "Postchecksum mismatch gameId={0} index={1} count={2}\n==============================================================\n{3}", lastNode.SGame.GameId, index, SceneSingleton<GameController>.Instance.History.Count, sb.ToString());
				}
			}
		}
		else if (error.StartsWith("HandleGameError"))
		{
			XDebug.Log("Server response to GameError from client (index={0}; preChecksum={1:x}; postChecksum={2:x}", index, preChecksum, postChecksum);
			// The client state falls back in order: the history node at index, the caller's cgame
			// if it is for the same index, the last history node, then the controller's current
			// state.
			if (XDebug.Verify(index >= 0) && SceneSingleton<GameController>.Instance.History.Count > index)
			{
				GameHistory.Node node = SceneSingleton<GameController>.Instance.History[index];
				if (XDebug.Verify(node != null && node.SGame != null && gameState != null))
				{
					node.SGame.DebugLog("Client game state");
				}
			}
			else if (cindex == index && cgame != null)
			{
				cgame.DebugLog(string.Format("Client game state for index {0}", cindex));
			}
			else if (SceneSingleton<GameController>.Instance.History.Count > 0)
			{
				GameHistory.Node lastNode = SceneSingleton<GameController>.Instance.History[SceneSingleton<GameController>.Instance.History.Count - 1];
				if (XDebug.Verify(lastNode != null && lastNode.SGame != null && gameState != null))
				{
					lastNode.SGame.DebugLog(string.Format("Client game state for index {0}", SceneSingleton<GameController>.Instance.History.Count - 1));
				}
			}
			else
			{
				SGame gcSGame = SceneSingleton<GameController>.Instance.SGame;
				if (XDebug.Verify(gameState != null && gcSGame != null))
				{
					gcSGame.DebugLog("Client game state");
				}
			}

			// The server state is logged whichever client state was found.
			if (gameState != null)
			{
				gameState.DebugLog(string.Format("Server game state for index {0}", index));
			}
		}
	}
	#region Game State Sync

	/// <param name="token"></param>
	/// <param name="error">Error text</param>
	/// <param name="index">HistoryIndex</param>
	public void handleClientServerGameError(ulong token, string error, int index, int playerIndex, GameAction action, uint preChecksum, uint postChecksum)
	{
		if (!XDebug.Verify(GameController.IsGameValid))
		{
			return;
		}

		Player player = GameController.GetPlayer(playerIndex);

		if (!XDebug.Verify(player != null))
		{
			return;
		}

		// Game History Invariant: There was a known action which made the game state consistent with this client, and this action has
		// been failed due to a sanity check.  The action must be reverted to those last known consisten state, and the current player
		// must be notified to redo the action.
		switch (action.type)
		{
		// Unlike the cast cases below, a burn card snaps back whenever it is still in hand,
		// without checking PendingCast.
		case GameAction.Type.Burn:
			Card burnCard = SceneSingleton<GameController>.Instance.TryGetObject<Card>(action.actor.iid);
			if (burnCard != null && burnCard.IsInHand)
			{
				burnCard.SnapBackToHand();
			}
			break;
		// Cast cards snap back only if still in hand and marked as pending cast, i.e. the UI moved
		// them before the server rejected the action.
		case GameAction.Type.CastArtifact:
			Card artifactCard = SceneSingleton<GameController>.Instance.TryGetObject<Card>(action.actor.iid);
			if (artifactCard != null && artifactCard.IsInHand && artifactCard.PendingCast)
			{
				artifactCard.SnapBackToHand();
			}
			break;
		case GameAction.Type.CastSpell:
			Card spellCard = SceneSingleton<GameController>.Instance.TryGetObject<Card>(action.actor.iid);
			if (spellCard != null && spellCard.IsInHand && spellCard.PendingCast)
			{
				spellCard.SnapBackToHand();
			}
			break;
		case GameAction.Type.Summon:
			Card creatureCard = SceneSingleton<GameController>.Instance.TryGetObject<Card>(action.actor.iid);
			if (creatureCard != null && creatureCard.IsInHand && creatureCard.PendingCast)
			{
				creatureCard.SnapBackToHand();
			}
			break;
		case GameAction.Type.EnchantLane:
			Card enchantCard = SceneSingleton<GameController>.Instance.TryGetObject<Card>(action.actor.iid);
			if (enchantCard != null && enchantCard.IsInHand && enchantCard.PendingCast)
			{
				enchantCard.SnapBackToHand();
			}
			break;
		// These actions have no single card to move back, so the phase state of every player is
		// presented again from the controller's SGame.
		case GameAction.Type.ActivateTriggeredAbility:
		case GameAction.Type.DivinationChoice:
		case GameAction.Type.ShuffleHandCardsIntoLibrary:
			{
			SGame gameState = SceneSingleton<GameController>.Instance.SGame;
			using (Presentation presentation = new Presentation("GameSimulator.ResumeGame"))
			{
				foreach (SPlayer playerState in gameState.players)
				{
					playerState.PresentPhaseState(gameState, presentation, false);
				}
			}
			break;
			}
		// Restores the player's end-turn UI stage from the simulation's value.
		case GameAction.Type.EndTurn:
			{
			SPlayer playerState = SceneSingleton<GameController>.Instance.SGame.GetPlayer(playerIndex);
			player.EndTurnStage = playerState.EndTurnStage;
			break;
			}
		// These action types have no UI change to roll back.
		case GameAction.Type.Attack:
		case GameAction.Type.ActivateAbility:
		case GameAction.Type.Move:
		case GameAction.Type.SwapMove:
			break;
		// Any type not listed is only logged.
		default:
			XDebug.LogError("Unhandled game error action type: {0}", action.type);
			break;
		}

		return;
	}

	#endregion

	/// <summary>
	/// True once every queued presentation has finished.
	/// </summary>
	public bool PresentationQueueEmpty { get { return presentationQueue.Empty; } }

	/// <summary>
	/// True only if every creature in every team's lanes is idle in play; teams with no creatures
	/// count as idle.
	/// </summary>
	private bool allIsIdle()
	{
		foreach (Team team in SceneSingleton<GameController>.Instance.Teams)
		{
			foreach (Creature creature in team.Lanes.Creatures)
			{
				if (!creature.IdleInPlay)
				{
					return false;
				}
			}
		}
		return true;
	}

	public void Update()
	{
		// The queue is advanced first so that a queue which drains this frame allows the
		// validation below to run in the same frame.
		presentationQueue.Update();
		// We need to wait until the expanding attack highlights are complete before we highlight any other cards that might change
		if (needsValidatePresentation && presentationQueue.Empty && allIsIdle())
		{
			// Runs once per batch of performs: several performs before everything goes idle cause
			// a single highlight refresh and check, after which the flag is cleared.
			SceneSingleton<GameController>.Instance.CurrentInViewPlayer.Hand.UpdateCastableHighlights();
			validatePresentation();
			needsValidatePresentation = false;
		}

		// The recorder is updated only when it is not live.
		if (!GameRecorder.IsLive)
		{
			GameRecorder.Instance.Update();
		}

		// Destruction is processed last each frame, after validation has skipped entities still
		// pending destruction.
		SceneSingleton<GameController>.Instance.ProcessDestroyQueue();
	}
	#region Presenter accessibility

	#region EffectInvocation support

	/// <summary>
	/// No-op without an instance; otherwise the base becomes the given game's EffectInvocationId,
	/// or 0 when no game is given, and the results are cleared.
	/// </summary>
	public static void ResetEffectInvocationBase(SGame sgame = null)
    {
		if (!IsInstantiated)
        {
			return;
        }

		Instance.EffectInvocationBase = (sgame != null) ? sgame.EffectInvocationId : 0;
		Instance.EffectInvocationResults.Clear();
	}

	/// <summary>
	/// Set and reset through ResetEffectInvocationBase.
	/// </summary>
	public int EffectInvocationBase = 0;
	/// <summary>
	/// Readonly reference; ResetEffectInvocationBase clears its contents rather than replacing it.
	/// </summary>
	public readonly System.Collections.Generic.List<ActivationResult> EffectInvocationResults = new System.Collections.Generic.List<ActivationResult>();
	#endregion
	
	#endregion

	/// <summary>
	/// Set by Perform, cleared by Update after the deferred validation runs.
	/// </summary>
	private bool needsValidatePresentation;

	/// <summary>
	/// Compares presentation and simulation in both directions: every presentation entity must have
	/// a simulation entity with the same Iid and target type and vice versa, and every player and
	/// team must validate against its state.
	/// </summary>
	private void validatePresentation()
	{
		// After the first mismatch, further checks are skipped for as long as the static flag
		// stays set.
		if(s_presentationMismatch)
		{
			return;
		}

		SGame sgame = SceneSingleton<GameController>.Instance.SynchedSGame;
		foreach(IEntity  p in SceneSingleton<GameController>.Instance.Entities)
		{
			// Entities queued for destruction may already be gone from one side, so they are
			// skipped in both passes.
			if(SceneSingleton<GameController>.Instance.PendingDestruction.Contains(p.Iid))
			{
				// The Entity (p) is pending destruction...skip this one for now.
				continue;
			}
			ISEntity s = sgame.GetEntity<SEntity>(p.Iid)?.ISEntity;
			if(!XDebug.Verify(
				s != null &&
				s.Iid == p.Iid &&
				s.ActionTargetType == p.ActionTargetType, 
				"SEntity lookup mismatch (Presentation:{0}  SGame:{1}", 
				p.Desc, 
				(s == null) ? "null" : s.Desc))
			{
				// Checking continues after a mismatch, so every mismatch in this pass is logged
				// before later checks are stopped.
				s_presentationMismatch = true;
			}
		}

		foreach(System.Collections.Generic.KeyValuePair<IID, SEntity> p in sgame.Entities)
		{
			ISEntity s = p.Value.ISEntity;
			if(SceneSingleton<GameController>.Instance.PendingDestruction.Contains(s.Iid))
			{
				// The Entity (s) is pending destruction...skip this one for now.
				continue;
			}
			// The second pass catches simulation entities that have no presentation object, which
			// the first pass cannot see.
			IEntity p2 = SceneSingleton<GameController>.Instance.TryGetObject<Entity>(p.Key) as IEntity;
			if(!XDebug.Verify(
					p2 != null && s.Iid == p2.Iid &&
					s.ActionTargetType == p2.ActionTargetType, 
					"Entity lookup mismatch (IID:{0}  SGame:{1}  Presentation:{2}",
					p.Key, s.Desc, (p2 == null) ? "null" : p2.Desc))
			{
				s_presentationMismatch = true;
			}
		}

		foreach(SPlayer s in sgame.players)
		{
			// A missing presentation player is logged by Verify but does not set the mismatch
			// flag.
			Player p = GameController.GetPlayer(s.Index);
			if(!XDebug.Verify(p != null))
			{
				continue;
			}
			if(!p.Validate(s))
			{
				s_presentationMismatch = true;
			}
		}

		foreach(STeam s in sgame.teams)
		{
			// Likewise, a missing team is logged but not counted as a mismatch.
			Team t = GameController.GetTeam(s.TeamIndex);
			if(!XDebug.Verify(t != null))
			{
				continue;
			}
			if(!t.Validate(s))
			{
				s_presentationMismatch = true;
			}
		}
	}

	/// <summary>
	/// Static, so it is shared by every instance and is not reset anywhere in this class.
	/// </summary>
	private static bool s_presentationMismatch = false;

	/// <summary>
	/// Owned by the performer and advanced only by Update.
	/// </summary>
	private PresentationQueue presentationQueue = new PresentationQueue();
}
}

using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Plays a recorded game back (a replay, or a game watched as a spectator): it holds the history and performs its moves
	/// one after the other at the replay's speed. While no replay runs, the game is live.
	/// </summary>
	[PrefabSingleton( "GameRecorder", true, PrefabSingletonLocation.SceneSingleton )]
	public class GameRecorder : SceneSingleton<GameRecorder>
	{
		/// <summary>Seconds between two moves of a replay at Short and Fast speed.</summary>
		public float ShortStepSeconds = 1f;
		public float FastStepSeconds = 0.25f;

		ReplayType replayType = ReplayType.Live;
		ReplaySpeed replaySpeed = ReplaySpeed.Original;
		GameHistory history;
		int stopAction;
		int replayToTurn = -1;
		bool ignoreChecksums;
		bool broadcastEnded;
		float nextStepTime;

		public static bool IsLive => !IsInstantiated || Instance.replayType == ReplayType.Live;
		public static bool IsReplay => IsInstantiated && Instance.replayType == ReplayType.Replay;
		public static bool IsSpectator => IsInstantiated && Instance.replayType == ReplayType.Spectate;

		public GameHistory History => history;

		/// <summary>How much faster than recorded the replay runs.</summary>
		public float TimeScale
		{
			get
			{
				switch ( replaySpeed )
				{
					case ReplaySpeed.Fast: return 4f;
					case ReplaySpeed.Short: return 2f;
					default: return 1f;
				}
			}
		}

		/// <summary>Back to live play, with no history.</summary>
		public void Reset()
		{
			replayType = ReplayType.Live;
			replaySpeed = ReplaySpeed.Original;
			history = null;
			stopAction = 0;
			replayToTurn = -1;
			broadcastEnded = false;
		}

		/// <summary>
		/// Starts playing the history back from the move resumeAction, the first that the board does not hold (a spectator
		/// follows the moves as they come); returns the game to show.
		/// </summary>
		public SGame BeginReplay( SGame sgame, GameHistory history, ReplayType replayType, ReplaySpeed replaySpeed, int resumeAction, int replayToTurn, DBID accountId, bool ignoreChecksums )
		{
			this.replayType = replayType;
			this.replaySpeed = replaySpeed;
			this.history = history ?? new GameHistory();
			this.stopAction = this.history.Count;
			this.replayToTurn = replayToTurn;
			this.ignoreChecksums = ignoreChecksums;
			broadcastEnded = false;
			nextStepTime = Time.time;
			return sgame;
		}

		/// <summary>A move of the watched game has arrived (none is taken once the broadcast has ended).</summary>
		public void AddHistory( int index, DBID accountId, GameAction action, uint preChecksum, uint postChecksum )
		{
			if ( broadcastEnded )
			{
				return;
			}
			if ( history == null )
			{
				history = new GameHistory();
			}
			if ( XDebug.Verify( index == history.Count, "GameRecorder.AddHistory: index {0} but {1} moves recorded", index, history.Count ) )
			{
				history.Add( 0, accountId, action, preChecksum, postChecksum, null, 0 );
				stopAction = history.Count;
			}
		}

		/// <summary>The watched game has ended: no more moves will come.</summary>
		public void EndBroadcast()
		{
			broadcastEnded = true;
		}

		/// <summary>
		/// Performs the next recorded move when its time has come and the board has shown the one before: the one after those
		/// the board has played (a replay from the start plays them all, one resumed from a move goes on from there).
		/// </summary>
		public void Update()
		{
			if ( replayType == ReplayType.Live || history == null || Time.time < nextStepTime )
			{
				return;
			}
			// the board has shown a move before the next is performed, as a player acts once it has
			var gameController = SceneSingleton<GameController>.Instance;
			if ( gameController == null || gameController.SGame == null || gameController.History == null || !gameController.IsGameStarted || !GamePerformer.Instance.PresentationQueueEmpty )
			{
				return;
			}
			int nextAction = gameController.History.Count;
			if ( nextAction >= stopAction )
			{
				return;
			}
			SGame sgame = gameController.SGame;
			if ( replayToTurn >= 0 && sgame.Turn >= replayToTurn )
			{
				return;
			}
			var node = history[nextAction];
			int playerIndex = sgame.GetPlayer( node.AccountId );
			var player = GameController.GetPlayer( playerIndex );
			if ( XDebug.Verify( player != null, "GameRecorder: no player for account {0}", node.AccountId ) )
			{
				GamePerformer.Instance.Perform( player, node.Action, false, false, ignoreChecksums ? 0 : node.PreChecksum, ignoreChecksums ? 0 : node.PostChecksum, true );
			}
			nextStepTime = Time.time + stepSeconds( node, nextAction + 1 );
		}

		float stepSeconds( GameHistory.Node node, int following )
		{
			switch ( replaySpeed )
			{
				case ReplaySpeed.Fast: return FastStepSeconds;
				case ReplaySpeed.Short: return ShortStepSeconds;
				default:
					return following < history.Count ? (history[following].Time - node.Time) / 1000f : 0f;
			}
		}
	}
}

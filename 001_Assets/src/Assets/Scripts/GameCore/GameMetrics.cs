/*
 * Tracks one game's pacing and action counts in Unity's scaled seconds (Time.time). BeginGame
 * resets the counters and stamps the start, BeginTurn and EndTurn bracket each turn so the longest
 * one is kept, PerformAction counts actions, and EndGame records the winner and the total length.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Counts how long a game and its turns last, for the game's statistics.</summary>
	public class GameMetrics
	{
		public float GameStartTime { get; private set; }
		public float GameDuration { get; private set; }
		public int Turns { get; private set; }
		public int ResumedTurns { get; private set; }
		public float TurnStartTime { get; private set; }
		public float LongestTurn { get; private set; }
		/// <summary>
		/// -1 means no winner has been recorded; BeginGame resets it to this.
		/// </summary>
		public int WinnerIndex { get; private set; } = -1;
		public int Actions { get; private set; }
		public int LocalActions { get; private set; }

		public void BeginGame(SGame sgame)
		{
			GameStartTime = Time.time;
			Turns = 0;
			ResumedTurns = 0;
			LongestTurn = 0f;
			WinnerIndex = -1;
			Actions = 0;
			LocalActions = 0;
		}

		public void BeginTurn(SGame sgame, bool resumed)
		{
			TurnStartTime = Time.time;
			Turns++;
			if (resumed)
			{
				ResumedTurns++;
			}
		}

		/// <summary>Counts an action a player performed, and the local player's actions apart.</summary>
		public void PerformAction(SGame sgame, SPlayer player, GameAction gameAction)
		{
			Actions++;
			// A null player counts toward Actions only; LocalActions also requires a valid game
			// whose player at the same index is local.
			if (player != null && GameController.IsGameValid && GameController.GetPlayer(player.Index) != null
				&& GameController.GetPlayer(player.Index).IsLocal)
			{
				LocalActions++;
			}
		}

		public void EndTurn(SGame sgame, bool resumed)
		{
			// Measured from the last BeginTurn; if none came first, TurnStartTime is still 0.
			LongestTurn = Mathf.Max(LongestTurn, Time.time - TurnStartTime);
		}

		public void EndGame(SGame sgame, int winnerIndex)
		{
			WinnerIndex = winnerIndex;
			// Depends on BeginGame having set GameStartTime earlier.
			GameDuration = Time.time - GameStartTime;
			XDebug.Log("Game over after {0} turns, {1:0.0}s, winner {2}", Turns, GameDuration, winnerIndex);
		}
	}
}

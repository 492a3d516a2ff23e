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
		public int WinnerIndex { get; private set; } = -1;

		public void BeginGame(SGame sgame)
		{
			GameStartTime = Time.time;
			Turns = 0;
			ResumedTurns = 0;
			LongestTurn = 0f;
			WinnerIndex = -1;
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

		public void EndTurn(SGame sgame, bool resumed)
		{
			LongestTurn = Mathf.Max(LongestTurn, Time.time - TurnStartTime);
		}

		public void EndGame(SGame sgame, int winnerIndex)
		{
			WinnerIndex = winnerIndex;
			GameDuration = Time.time - GameStartTime;
			XDebug.Log("Game over after {0} turns, {1:0.0}s, winner {2}", Turns, GameDuration, winnerIndex);
		}
	}
}

using System;
using Moona;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Plays one music track at a time: matchmaking, match found, and in battle one by whose turn it is and how it
	/// ended; a warning plays when the turn timer runs low.
	/// </summary>
	[Serializable]
	public class MusicController
	{
		public enum MusicModeT
		{
			None,
			Matchmaking,
			MatchFound,
			Battle,
		}

		public enum BattleModeT
		{
			YourTurn,
			OpponentsTurn,
			BattleWon,
			BattleLost,
		}

		public MSound MatchmakingMusic;
		public MSound MatchFoundMusic;
		public MSound YourTurnMusic;
		public MSound OpponentsTurnMusic;
		public MSound BattleWonMusic;
		public MSound BattleLostMusic;
		public MSound TimerWarning;
		/// <summary>The timer warning starts when fewer seconds than this are left in the turn.</summary>
		public float TimerWarningSec = 10.0f;

		private MSound playing;
		private bool timerWarningOn;

		public MusicModeT MusicMode { get; private set; }
		public BattleModeT BattleMode { get; private set; }

		public void SetMatchmaking(bool matchmaking)
		{
			if (matchmaking)
			{
				play(MatchmakingMusic, MusicModeT.Matchmaking);
			}
			else if (MusicMode == MusicModeT.Matchmaking)
			{
				Stop();
			}
		}

		public void PlayMatchFound()
		{
			play(MatchFoundMusic, MusicModeT.MatchFound);
		}

		public void PlayBattle(BattleModeT mode)
		{
			if (MusicMode == MusicModeT.Battle && BattleMode == mode)
			{
				return;
			}
			BattleMode = mode;
			switch (mode)
			{
				case BattleModeT.YourTurn: play(YourTurnMusic, MusicModeT.Battle); break;
				case BattleModeT.OpponentsTurn: play(OpponentsTurnMusic, MusicModeT.Battle); break;
				case BattleModeT.BattleWon: play(BattleWonMusic, MusicModeT.Battle); break;
				default: play(BattleLostMusic, MusicModeT.Battle); break;
			}
		}

		/// <summary>Starts the timer warning when the turn runs low, stops it when the timer is paused or reset.</summary>
		public void UpdateTimerWarning(float timeRemaining, bool paused)
		{
			bool warn = !paused && timeRemaining > 0.0f && timeRemaining <= TimerWarningSec;
			if (warn && !timerWarningOn)
			{
				TimerWarning?.Play2D();
			}
			else if (!warn && timerWarningOn)
			{
				TimerWarning?.Stop(MUtil.StopMode.Immediately, 0.0f);
			}
			timerWarningOn = warn;
		}

		public void Stop(float fadeOutTime = 0.0f)
		{
			playing?.Stop(fadeOutTime > 0.0f ? MUtil.StopMode.FadeOut : MUtil.StopMode.Immediately, fadeOutTime);
			playing = null;
			MusicMode = MusicModeT.None;
			UpdateTimerWarning(0.0f, true);
		}

		private void play(MSound music, MusicModeT mode)
		{
			if (playing != music)
			{
				playing?.Stop(MUtil.StopMode.FadeOut, 1.0f);
				playing = music;
				playing?.Play2D();
			}
			MusicMode = mode;
		}
	}
}

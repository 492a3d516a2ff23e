using System;
using UnityEngine;

#nullable enable

namespace BrisaTec.Ccg
{
	/// Unity scene data bag.
	public class CombatSceneParameters : BrisaTec.Util.GlobalSingleton<CombatSceneParameters>
	{
		private GameSetup? gameSetup;
		public int PlayerIndex; // Used to derive the game setup (player team index)

		/// <summary>
		/// Fields marked NonSerialized are left out of serialization and hold only runtime state.
		/// </summary>
		[NonSerialized] private SGame? sgame; // Used to derive the game setup
		[NonSerialized] private GameHistory? history; // Used to replay the game

		[NonSerialized] public ReplayType ReplayType;
		[NonSerialized] public ReplaySpeed ReplaySpeed;
		[NonSerialized] public int TargetGameActionIndex; // Used for resumption, can be -1
		[NonSerialized] public int ReplayToTurn;
		[NonSerialized] public bool IgnoreChecksums;
		[NonSerialized] public float PlayerDisconnectedGracePeriodRemaining;
		[NonSerialized] public float PlayerEndTurnBonusTime;
		[NonSerialized] public long ResumeTurnTimeOffset; // For proper resume of MP games.
		[NonSerialized] public TimeSpan ResumeDisconnectedEndTurnPauseTime;
		[NonSerialized] public TimeSpan ResumeEndTurnPauseTime;
		public bool IsStoryModeMissionRetry;

		public GameSetup? GameSetup
		{
			get
			{
				return this.gameSetup;
			}
			// Every non-null assignment runs Init and then overwrites filename, so a filename set
			// beforehand never survives. Assigning null skips both steps.
			set
			{
				this.gameSetup = value;

				if( this.gameSetup != null )
				{
					this.gameSetup.Init();
					// Force this filename since localized games can be run on private test.
					this.gameSetup.filename = "GameSetup";
				}
			}
		}

		public SGame? SGame
		{
			get
			{
				return this.sgame;
			}
			set
			{
				this.sgame = value;
			}
		}

		public GameHistory? History
		{
			get
			{
				return this.history;
			}
			set
			{
				this.history = value;
			}
		}

		public string? ReloadState { get; set; } // This state on Reload should go to

		public CombatSceneParameters()
		{
		}
	}
} // namespace BrisaTec.Ccg

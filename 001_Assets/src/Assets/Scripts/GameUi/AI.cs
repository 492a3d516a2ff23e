using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The component that lets the simulation's AI play for a local player.</summary>
	public class AI : MonoBehaviour
	{
		public bool IsActive { get; private set; }

		/// <summary>
		/// The simulation's AI for a player of the game, as its PlayerSetup names it (AIData.aiType: the search AI or a
		/// tutorial's script); null for a player without AI data.
		/// </summary>
		public static SAIBase Create( SGame sgame, int playerIndex )
		{
			AIData aiData = sgame.GetPlayer( playerIndex ).SetupData?.AIData;
			if ( aiData == null )
			{
				return null;
			}
			ulong seed = sgame.GameSetup.rngSeed + (ulong)playerIndex;
			switch ( aiData.aiType )
			{
				case AIType.Default:
					return new SAIDefault( aiData, sgame, playerIndex, seed );
				case AIType.Tutorial01:
					return new AITutorial01( aiData, sgame, playerIndex, seed );
				case AIType.StoryTutorial01:
					return new AIStoryTutorial01( aiData, sgame, playerIndex, seed );
				case AIType.StoryTutorial02:
					return new AIStoryTutorial02( aiData, sgame, playerIndex, seed );
				case AIType.StoryTutorial03:
					return new AIStoryTutorial03( aiData, sgame, playerIndex, seed );
				case AIType.StoryTutorial04:
					return new AIStoryTutorial04( aiData, sgame, playerIndex, seed );
			}
			XDebug.LogError( "No AI for type {0}", aiData.aiType );
			return null;
		}

		/// <summary>How long the AI thinks over an action (ms), and how long it thinks in one frame.</summary>
		const long thinkTime = 1000, timeSlice = 20;

		Player player;
		SAIBase sai;
		SGame saiGame; // the game sai was made for
		bool isThinking;

		/// <summary>Called by Player.Init: the AI of its player's setup, for the game as it stands.</summary>
		public void Init()
		{
			player = GetComponent<Player>();
			SGame sgame = SceneSingleton<GameController>.Instance.SynchedSGame;
			sai = sgame != null ? Create( sgame, player.Index ) : null;
			saiGame = sgame;
			IsActive = XDebug.Verify( player != null );
		}

		public void Abort()
		{
			IsActive = false;
			isThinking = false;
			StopAllCoroutines();
		}

		/// <summary>The game moved on to performedGame: the AI reads the game it was made for, so it is made anew.</summary>
		public void OnPerformedAction(GameAction gameAction, SGame performedGame)
		{
			if ( IsActive )
			{
				sai = Create( performedGame, player.Index );
				saiGame = performedGame;
			}
		}

		// its player may act: in its turn, or on a decision that the game waits for from it (a target for a triggered ability,
		// a card to play out of turn, a discard, ...), which the AI's ListActions chooses too
		private bool mayAct => GameController.IsGameValid && SceneSingleton<GameController>.Instance.HasTurnBegun
			&& SceneSingleton<GameController>.Instance.SGame.CanPerformAnyAction( player.Index );

		// when its player may act, the AI thinks over some frames, then its action is performed like the player's own; once
		// the game is over (the rules still let its winner act) it has nothing to do
		private void Update()
		{
			SGame sgame = SceneSingleton<GameController>.Instance.SynchedSGame;
			if ( !IsActive || isThinking || !player.IsAi || !mayAct || sgame.IsGameOver )
			{
				return;
			}
			// the other players' actions move the game on too: the AI reads the game as it stands
			if ( sai == null || saiGame != sgame )
			{
				sai = Create( sgame, player.Index );
				saiGame = sgame;
			}
			if ( sai != null )
			{
				StartCoroutine( takeAction( sai ) );
			}
		}

		private IEnumerator takeAction( SAIBase ai )
		{
			isThinking = true;
			ai.Clear();
			yield return ai.ThinkCoroutine( thinkTime, 0, timeSlice );
			isThinking = false;
			// an action performed while it thought made a new AI: this one's choice is stale
			if ( ai != sai || !mayAct )
			{
				yield break;
			}
			if ( !XDebug.Verify( ai.HasBestAction && ai.ThinkError == null, "AI of {0} found no action: {1}", player, ai.ThinkError ) )
			{
				IsActive = false;
				yield break;
			}
			string error = GamePerformer.Instance.Perform( player, ai.BestAction, movesConsidered: (int)ai.MovesConsidered );
			if ( !XDebug.Verify( error == null, "AI of {0}: {1}", player, error ) )
			{
				IsActive = false;
			}
		}
	}
}

using System;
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

		public void Init()
		{
			IsActive = true;
		}

		public void Abort()
		{
			IsActive = false;
			StopAllCoroutines();
		}

		public void OnPerformedAction(GameAction gameAction, SGame performedGame)
		{
		}
	}
}

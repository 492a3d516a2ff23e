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
		/// The simulation's AI for a player of the game, as its PlayerSetup names it (AIData.aiType); null for a player
		/// without AI data.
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

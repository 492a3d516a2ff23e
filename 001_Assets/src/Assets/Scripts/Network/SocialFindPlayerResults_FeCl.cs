/*
 * Returns the name and id pairs of the players that a SocialFindPlayer search found.
 */
using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The players found.</summary>
	[Serializable]
	public class SocialFindPlayerResults_FeCl : NetMessage
	{
		public List<NameIdPair> Results;

		public SocialFindPlayerResults_FeCl()
		{
			EMessage = EMessage.SocialFindPlayer;
		}
	}
}

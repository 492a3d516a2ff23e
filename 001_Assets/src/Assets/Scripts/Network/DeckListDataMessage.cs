/*
 * Carries the whole DeckList under EMessage.GetDeckList, filled by deserialization.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's deck list.</summary>
	[Serializable]
	public class DeckListDataMessage : NetMessage
	{
		public DeckList DeckList;

		public DeckListDataMessage()
		{
			EMessage = EMessage.GetDeckList;
		}
	}
}

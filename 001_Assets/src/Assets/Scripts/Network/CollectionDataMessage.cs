/*
 * Carries the full collection as a CardList; no constructor sets it, so deserialization fills it.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>The player's card collection.</summary>
	[Serializable]
	public class CollectionDataMessage : NetMessage
	{
		public CardList Collection;

		public CollectionDataMessage()
		{
			EMessage = EMessage.GetCollection;
		}
	}
}

using System;

namespace BrisaTec.Ccg
{
	/// <summary>Marks all the cards of the collection as seen.</summary>
	[Serializable]
	public class ClearNewCardsMessage : NetMessage
	{
		public ClearNewCardsMessage()
		{
			EMessage = EMessage.ClearNewCards;
		}
	}
}

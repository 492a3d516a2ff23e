using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for all the player's decks.</summary>
	[Serializable]
	public class GetAllDecksMessage : NetMessage
	{
		public GetAllDecksMessage()
		{
			EMessage = EMessage.GetAllDecks;
		}

		public GetAllDecksMessage(ulong token) : this()
		{
			Token = token;
		}
	}
}

using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for all the player's decks.</summary>
	[Serializable]
	public class GetAllDecksMessage : NetMessage
	{
		/// <summary>The decks that the client has already: the server sends the others.</summary>
		public List<DBID> Known = new List<DBID>();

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

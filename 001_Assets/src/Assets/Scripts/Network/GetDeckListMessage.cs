using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's deck list.</summary>
	[Serializable]
	public class GetDeckListMessage : NetMessage
	{
		public GetDeckListMessage()
		{
			EMessage = EMessage.GetDeckList;
		}

		public GetDeckListMessage(ulong token) : this()
		{
			Token = token;
		}
	}
}

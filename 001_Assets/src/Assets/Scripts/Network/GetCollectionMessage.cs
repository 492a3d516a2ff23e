using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks for the player's card collection.</summary>
	[Serializable]
	public class GetCollectionMessage : NetMessage
	{
		public GetCollectionMessage()
		{
			EMessage = EMessage.GetCollection;
		}

		public GetCollectionMessage(ulong token) : this()
		{
			Token = token;
		}
	}
}

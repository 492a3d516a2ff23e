/*
 * Asks for the player's name to change to Name.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>Changes the player's name.</summary>
	[Serializable]
	public class ChangePlayerNameMessage : NetMessage
	{
		public string Name;

		public ChangePlayerNameMessage()
		{
			EMessage = EMessage.ChangePlayerName;
		}

		/// <summary>
		/// The id parameter is stored as Token, not as a field of its own.
		/// </summary>
		public ChangePlayerNameMessage(ulong id, string name) : this()
		{
			Token = id;
			Name = name;
		}
	}
}

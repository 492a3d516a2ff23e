/*
 * Sets one named player option to a long value, with or without a request token.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>One player option ("qmode", "favcard", "favcardbackmaterial", "favcardbacktrim") and its value.</summary>
	[Serializable]
	public class SetOptionMessage : NetMessage
	{
		public string Option;
		public long Value;

		public SetOptionMessage()
		{
			EMessage = EMessage.SetOption;
		}

		public SetOptionMessage(string option, long value) : this()
		{
			Option = option;
			Value = value;
		}

		/// <summary>
		/// Here id becomes the token; the two-argument constructor sets none.
		/// </summary>
		public SetOptionMessage(ulong id, string option, long value) : this()
		{
			Token = id;
			Option = option;
			Value = value;
		}
	}
}

using System;

namespace BrisaTec.Ccg
{
	/// <summary>Asks the server to unmake the cards the player has more of than a deck can hold (or, with SendInfoOnly, how many and for how much essence).</summary>
	[Serializable]
	public class AutoUnmake_ClFe : NetMessage
	{
		public bool SendInfoOnly;

		public AutoUnmake_ClFe()
		{
			EMessage = EMessage.AutoUnmake;
		}

		public AutoUnmake_ClFe(ulong token, bool sendInfoOnly = false) : this()
		{
			Token = token;
			SendInfoOnly = sendInfoOnly;
		}
	}
}

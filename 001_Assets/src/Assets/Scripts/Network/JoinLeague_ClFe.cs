using System;

namespace BrisaTec.Ccg
{
	/// <summary>Joins a league of the ranked season.</summary>
	[Serializable]
	public class JoinLeague_ClFe : NetMessage
	{
		public JoinLeague_ClFe()
		{
			EMessage = EMessage.JoinRanked;
		}

		public JoinLeague_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}

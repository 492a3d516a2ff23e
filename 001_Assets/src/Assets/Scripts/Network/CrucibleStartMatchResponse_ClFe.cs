using System;

namespace BrisaTec.Ccg
{
	/// <summary>The setup of the Crucible node's game, or the error.</summary>
	[Serializable]
	public class CrucibleStartMatchResponse_ClFe : NetMessage
	{
		public GameSetup GameSetup;
		public string Error;

		public CrucibleStartMatchResponse_ClFe()
		{
			EMessage = EMessage.CrucibleStartMatch;
		}

		public CrucibleStartMatchResponse_ClFe(ulong token) : this()
		{
			Token = token;
		}
	}
}

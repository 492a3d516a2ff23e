using System;

namespace BrisaTec.Ccg
{
	/// <summary>The Crucible run started, or the error.</summary>
	[Serializable]
	public class CrucibleStartResponse_FeCl : NetMessage
	{
		public CrucibleState CrucibleState;
		public string Error;

		public CrucibleStartResponse_FeCl()
		{
			EMessage = EMessage.CrucibleStart;
		}
	}
}

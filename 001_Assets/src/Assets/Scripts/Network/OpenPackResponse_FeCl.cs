using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The cards of a pack opened, or the error.</summary>
	[Serializable]
	public class OpenPackResponse_FeCl : NetMessage
	{
		public string Error;
		public List<GUID> CardGuids;

		/// <summary>
		/// Uses the same EMessage.OpenPack value as the OpenPack_ClFe request.
		/// </summary>
		public OpenPackResponse_FeCl()
		{
			EMessage = EMessage.OpenPack;
		}
	}
}

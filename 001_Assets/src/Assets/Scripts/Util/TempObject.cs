using UnityEngine;

namespace BrisaTec.Util
{
	// Shared instances that would otherwise be allocated again and again.
	public static class TempObject
	{
		public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();
	}
}

using UnityEngine;

namespace BrisaTec.Util
{
	// Shared instances that would otherwise be allocated again and again.
	public static class TempObject
	{
		public static readonly WaitForFixedUpdate WaitForFixedUpdate = new WaitForFixedUpdate();
		/// <summary>Filled and read at once by its user (take out a renderer's block, change it, put it back).</summary>
		public static readonly MaterialPropertyBlock MaterialPropertyBlock = new MaterialPropertyBlock();
	}
}

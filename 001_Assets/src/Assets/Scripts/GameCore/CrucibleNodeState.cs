using System;

namespace BrisaTec.Ccg
{
	/// <summary>The saved state of one node of a Crucible run (an element of CrucibleState.Nodes).</summary>
	[Serializable]
	public class CrucibleNodeState
	{
		/// <summary>
		/// Set once this node is done; IsExit flags an exit node.
		/// </summary>
		public bool IsComplete;
		public bool IsExit;
	}
}

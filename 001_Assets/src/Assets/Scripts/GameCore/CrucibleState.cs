using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A player's Crucible run: its map (a layout of nodes), the nodes' state, and the node whose game is being played.</summary>
	[Serializable]
	public class CrucibleState
	{
		/// <summary>The state of one node of the map.</summary>
		[Serializable]
		public class Node
		{
			public bool IsComplete;
		}

		public DBID Id;
		public GUID LayoutGuid;
		public List<Node> Nodes = new List<Node>();
		/// <summary>The index in Nodes of the node played or last played.</summary>
		public int CurrentNodeId = -1;
		/// <summary>The game of the current node while it is played; DBID.Invalid otherwise.</summary>
		public DBID CurrentSGameId = DBID.Invalid;
	}
}

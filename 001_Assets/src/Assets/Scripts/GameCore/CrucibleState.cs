using System;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A player's Crucible run: its map (a layout of nodes), the nodes' state, and the node whose game is being played.</summary>
	[Serializable]
	public class CrucibleState
	{
		public DBID Id;
		public GUID LayoutGuid;
		/// <summary>
		/// Starts empty, not null.
		/// </summary>
		public List<CrucibleNodeState> Nodes = new List<CrucibleNodeState>();
		/// <summary>The index in Nodes of the node played or last played.</summary>
		public int CurrentNodeId = -1;
		/// <summary>The game of the current node while it is played; DBID.Invalid otherwise.</summary>
		public DBID CurrentSGameId = DBID.Invalid;
		/// <summary>The deck the run is played with.</summary>
		public Deck Deck;
		/// <summary>The seed of the run's opponents (each node's game is seeded from it).</summary>
		public uint Seed;
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>A link from a Crucible node to another one, through the connector drawn between them.</summary>
	public class CrucibleNodeConnection
	{
		public CrucibleNode Other { get; private set; }
		public CrucibleNodeConnector Connector { get; private set; }

		public CrucibleNodeConnection(CrucibleNode other, CrucibleNodeConnector connector)
		{
			Other = other;
			Connector = connector;
		}
	}
}

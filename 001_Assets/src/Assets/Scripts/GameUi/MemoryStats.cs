namespace BrisaTec.Ccg
{
	/// <summary>A new high-water mark of the memory the client uses, with where it was reached.</summary>
	public struct MemoryStats
	{
		public long usedMemoryHighwaterMark;
		public string usedMemoryHighwaterContext;
	}
}

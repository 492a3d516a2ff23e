namespace BrisaTec.Ccg
{
	/// <summary>The memory the client uses now, and its high-water mark with where it was reached.</summary>
	public struct MemoryStats
	{
		public long usedMemorySize;
		public long usedMemoryHighwaterMark;
		public string usedMemoryHighwaterContext;
	}
}

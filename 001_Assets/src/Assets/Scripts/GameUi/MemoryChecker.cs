using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Watches the memory the client uses (the managed heap): each update measures it, and when it passes the
	/// high-water mark by the set delta, the mark moves up and OnNewUsedMemoryHighwaterMark is raised.
	/// </summary>
	public static class MemoryChecker
	{
		private static readonly object padlock = new object();
		private static long highwaterMark;
		private static long highwaterDelta;
		private static long reportedMark;
		private static string highwaterContext;
		private static long usedMemory;

		public static event Action<MemoryStats> OnNewUsedMemoryHighwaterMark;

		/// <param name="initialHighwaterMark">The mark to report until the memory used passes it</param>
		/// <param name="highwaterMarkDelta">How far past the last reported mark the memory must go to raise the event</param>
		public static void Initialize(long initialHighwaterMark, long highwaterMarkDelta)
		{
			lock (padlock)
			{
				highwaterMark = initialHighwaterMark;
				reportedMark = initialHighwaterMark;
				highwaterDelta = highwaterMarkDelta;
				highwaterContext = null;
			}
		}

		public static MemoryStats GetMemoryStats()
		{
			lock (padlock)
			{
				return new MemoryStats { usedMemorySize = usedMemory, usedMemoryHighwaterMark = highwaterMark, usedMemoryHighwaterContext = highwaterContext };
			}
		}

		/// <summary>Measures the memory used now; context names where (a scene, the AI) for the high-water mark.</summary>
		public static MemoryStats UpdateMemoryStats(string context)
		{
			MemoryStats stats;
			bool raise = false;
			lock (padlock)
			{
				usedMemory = GC.GetTotalMemory(false);
				if (usedMemory > highwaterMark)
				{
					highwaterMark = usedMemory;
					highwaterContext = context;
					if (highwaterMark >= reportedMark + highwaterDelta)
					{
						reportedMark = highwaterMark;
						raise = true;
					}
				}
				stats = new MemoryStats { usedMemorySize = usedMemory, usedMemoryHighwaterMark = highwaterMark, usedMemoryHighwaterContext = highwaterContext };
			}
			if (raise)
			{
				OnNewUsedMemoryHighwaterMark?.Invoke(stats);
			}
			return stats;
		}
	}
}

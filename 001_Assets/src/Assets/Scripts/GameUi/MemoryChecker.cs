using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Watches the memory the client uses: each update samples it, and when it passes the high-water mark by the
	/// signal delta the mark moves up (with where it happened) and OnNewUsedMemoryHighwaterMark is raised.
	/// </summary>
	public static class MemoryChecker
	{
		private static readonly object padlock = new object();
		private static MemoryStats stats;
		private static long highwaterSignalDelta;

		public static event Action<MemoryStats> OnNewUsedMemoryHighwaterMark;

		/// <summary>Starts the high-water mark at initialHighwaterMark bytes; a new mark is signalled signalDelta bytes above the last.</summary>
		public static void Initialize(long initialHighwaterMark, long signalDelta)
		{
			lock (padlock)
			{
				stats = new MemoryStats { usedMemorySize = GC.GetTotalMemory(false), usedMemoryHighwaterMark = initialHighwaterMark };
				highwaterSignalDelta = signalDelta;
			}
		}

		public static MemoryStats GetMemoryStats()
		{
			lock (padlock)
			{
				return stats;
			}
		}

		/// <summary>Samples the memory used now; context says where (the scene, "AI", ...).</summary>
		public static MemoryStats UpdateMemoryStats(string context)
		{
			bool newHighwaterMark = false;
			MemoryStats result;
			lock (padlock)
			{
				stats.usedMemorySize = GC.GetTotalMemory(false);
				if (stats.usedMemorySize >= stats.usedMemoryHighwaterMark + highwaterSignalDelta)
				{
					stats.usedMemoryHighwaterMark = stats.usedMemorySize;
					stats.usedMemoryHighwaterContext = context;
					newHighwaterMark = true;
				}
				result = stats;
			}
			if (newHighwaterMark)
			{
				OnNewUsedMemoryHighwaterMark?.Invoke(result);
			}
			return result;
		}
	}
}

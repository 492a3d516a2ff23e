using System;

namespace BrisaTec.Util
{
	/// <summary>Times as the server counts them: milliseconds or seconds since 1970-01-01 UTC.</summary>
	public static class XTime
	{
		private static readonly DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Now, in milliseconds since 1970 UTC.</summary>
		public static long Milliseconds
		{
			get { return ToTimestampMilliseconds(DateTime.UtcNow); }
		}

		/// <summary>Now, in seconds since 1970 UTC.</summary>
		public static long Seconds
		{
			get { return Milliseconds / 1000; }
		}

		/// <summary>The local time of day, short ("14:05" or "2:05 PM" as the culture writes it).</summary>
		public static string ShortLocalTimeString
		{
			get { return DateTime.Now.ToShortTimeString(); }
		}

		public static long ToTimestampMilliseconds(DateTime time)
		{
			return (long)(time.ToUniversalTime() - epoch).TotalMilliseconds;
		}

		public static DateTime TimestampMillisecondsToDateTime(long milliseconds)
		{
			return epoch.AddMilliseconds(milliseconds);
		}

		public static DateTime TimestampSecondsToDateTime(long seconds)
		{
			return epoch.AddSeconds(seconds);
		}

		public static DateTime Max(DateTime a, DateTime b)
		{
			return a > b ? a : b;
		}
	}
}

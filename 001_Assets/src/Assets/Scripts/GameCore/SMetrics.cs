using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The server's metrics: records of what players did (daily missions, daily rewards, ...). Stand-alone play has
	/// no metrics store, so each record is written to the log, as JSON after its kind.
	/// </summary>
	public class SMetrics
	{
		private static readonly SMetrics instance = new SMetrics();

		public static SMetrics Instance
		{
			get { return instance; }
		}

		public void BeginWrite<T>(T record)
		{
			if (!XDebug.Verify(record != null, "SMetrics: no record"))
			{
				return;
			}
			XDebug.Log("SMetrics {0}: {1}", typeof(T).Name, Json.Write(record));
		}
	}
}

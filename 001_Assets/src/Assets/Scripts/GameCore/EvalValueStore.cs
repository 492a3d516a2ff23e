using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>The named values that an expression reads and writes while it is evaluated.</summary>
	public static class EvalValueStore
	{
		public static IDictionary<string, object> Create()
		{
			return new Dictionary<string, object>();
		}
	}
}

/*
 * Builds Holcan names from one table, loaded once in the constructor from the "holcan" data (table
 * 0). Each Generate call draws one name with the given rng and traits.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Holcan names: one name from the table.</summary>
	public class HolcanNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "holcan"; }
		}

		private Dictionary<string, string[]> table1;

		public HolcanNameGenerator()
		{
			table1 = GetTableFromData(ExportName, 0);
		}

		public override string Generate(IRng rng, string traits, int level)
		{
			return GenerateSingle(rng, table1, traits);
		}
	}
}

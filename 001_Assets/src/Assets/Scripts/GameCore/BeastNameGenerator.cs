/*
 * Builds beast names by passing two tables, both read once at construction under the "beast"
 * export name, to the shared compound generator; the level argument plays no part.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Beast names: two parts joined into one word (Grim + fang).</summary>
	public class BeastNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "beast"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2;

		public BeastNameGenerator()
		{
			// Table 0 and table 1 supply the two parts in the order they are joined.
			table1 = GetTableFromData(ExportName, 0);
			table2 = GetTableFromData(ExportName, 1);
		}

		public override string Generate(IRng rng, string traits, int level)
		{
			return GenerateCompound(rng, table1, table2, traits);
		}
	}
}

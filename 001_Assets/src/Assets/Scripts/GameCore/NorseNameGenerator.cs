/*
 * Builds names by passing two tables, with the random source and traits, to the base class's
 * first-and-last generator. Both tables are read once at construction from the name data under the
 * key norse, as tables 0 and 1.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Norse names (trollementals, valkyries, vikings): a given name and a byname.</summary>
	public class NorseNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "norse"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2;

		public NorseNameGenerator()
		{
			table1 = GetTableFromData(ExportName, 0);
			table2 = GetTableFromData(ExportName, 1);
		}

		public override string Generate(IRng rng, string traits, int level)
		{
			return GenerateFirstLast(rng, table1, table2, traits);
		}
	}
}

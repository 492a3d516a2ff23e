/*
 * Builds names by handing two tables to the base class's compound generator, with the random
 * source and traits. Both tables are read once at construction from the name data under the key
 * meso, as tables 0 and 1.
 */
using System.Collections.Generic;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Mesoamerican names: a stem and an ending joined into one word.</summary>
	public class MesoNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "meso"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2;

		public MesoNameGenerator()
		{
			table1 = GetTableFromData(ExportName, 0);
			table2 = GetTableFromData(ExportName, 1);
		}

		public override string Generate(IRng rng, string traits, int level)
		{
			return GenerateCompound(rng, table1, table2, traits);
		}
	}
}

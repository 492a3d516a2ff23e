/*
 * Builds random character names in named styles from word tables loaded from a JSON resource. Init
 * loads the resource first and then fills a registry that maps style keys to generator instances,
 * and several keys share one generator class. The static Generate looks up a style and hands off
 * to that instance's Generate. Each instance combines its tables through GenerateSingle,
 * GenerateCompound or GenerateFirstLast, and all three rely on Pick to draw one word from
 * trait-filtered buckets. Tables are addressed by export name and table index, and each table maps
 * a trait key to a word list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BrisaTec.Util;


namespace BrisaTec.Ccg
{
	public abstract class NameGenerator
	{
		/// <summary>
		/// Same three-level nesting as NameGeneratorsData, but with growable lists instead of
		/// arrays for each trait key.
		/// </summary>
		[Serializable]
		private class NameGeneratorsCsv
		{
			public Dictionary<string, Dictionary<int, Dictionary<string, List<string>>>> data = new Dictionary<string, Dictionary<int, Dictionary<string, List<string>>>>();
		}

		/// <summary>
		/// Shape of the loaded resource: export name, then table index, then trait key to word
		/// list. GetTableFromData hands out the innermost trait-keyed dictionary.
		/// </summary>
		[Serializable]
		private class NameGeneratorsData
		{
			public Dictionary<string, Dictionary<int, Dictionary<string, string[]>>> data = new Dictionary<string, Dictionary<int, Dictionary<string, string[]>>>();
		}

		/// <summary>
		/// Retry cap shared by the name builders. Once it is reached, they return whatever the last
		/// attempt left in the buffer, which may be over length or empty.
		/// </summary>
		public const int MaxAttempts = 20;
		/// <summary>
		/// Length limit for GenerateCompound and GenerateFirstLast, counting the separating space.
		/// GenerateSingle does not check it.
		/// </summary>
		public const int MaxNameLen = 18;
		public const string filename = "NameGenerators";
		public abstract string ExportName {get;}

		/// <summary>
		/// Registry from style key to generator. It stays null until Init fills it under s_lock.
		/// </summary>
		public static Dictionary<string, NameGenerator> s_lookup = null;
		public static object s_lock = new object();

		public abstract string Generate(IRng rng, string traits, int level);

		/// <summary>
		/// LoadFromResource has to come before the generators are built, because their constructors
		/// read tables through GetTableFromData, which needs data in place. The lock makes racing
		/// first calls build a single registry, and later calls see s_lookup set and do nothing.
		/// </summary>
		public static void Init()
	    {
	        lock (s_lock)
	        {
	            if (s_lookup == null)
	            {
					LoadFromResource();

					s_lookup = new Dictionary<string, NameGenerator>();
					s_lookup.Add("vampire", new VampireNameGenerator());
					s_lookup.Add("beast", new BeastNameGenerator());
					s_lookup.Add("demon", new DemonNameGenerator());
					s_lookup.Add("meso", new MesoNameGenerator());
					s_lookup.Add("slavic", new SlavicNameGenerator());
					// Style keys reuse generator classes here. Circus and muse give vampire-style
					// names and report the same ExportName, which TestAll relies on to skip
					// repeats.
					s_lookup.Add("circus", new VampireNameGenerator());
					s_lookup.Add("trollemental", new NorseNameGenerator());
					s_lookup.Add("valkyrie", new NorseNameGenerator());
					s_lookup.Add("muse", new VampireNameGenerator());
					s_lookup.Add("viking", new NorseNameGenerator());
					s_lookup.Add("fey", new SlavicNameGenerator());
					s_lookup.Add("holcan", new HolcanNameGenerator());
				}
	        }
	    }

		/// <summary>
		/// Calls Init on every call, so callers need no setup step. An unknown style fails the
		/// verify and returns null instead of throwing.
		/// </summary>
		public static string Generate(IRng rng, string style, string traits, int level)
	    {
	        Init();

	        NameGenerator generator;
	        s_lookup.TryGetValue(style, out generator);

			if (!XDebug.Verify(generator != null, "Missing name style: {0}", style, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 54))
	            return null;

	        return generator.Generate(rng, traits, level);
	    }

		/// <summary>
		/// Walks the entries in dictionary order, remembering the most recent non-empty array, and
		/// stops once the drawn count runs out. With num 1 and entries A (empty), B, C, it stops at
		/// B. If B were also empty, it would return the nearest earlier non-empty array, or null if
		/// there is none.
		/// </summary>
		private static string[] getRandomTable(IRng rng, Dictionary<string, string[]> table)
	    {
	        string[] randomTable = null;
			int num = rng.GenerateInt(table.Count);
			foreach (KeyValuePair<string, string[]> keyValuePair in table)
	        {
	            if (keyValuePair.Value != null && keyValuePair.Value.Length > 0)
	                randomTable = keyValuePair.Value;

				if (num-- <= 0)
	                break;
	        }
	        return randomTable;
	    }

		/// <summary>
		/// Each bucket whose key is empty or appears in traits joins a running draw. The total
		/// grows by the bucket's length, and a draw below that length swaps in a word from this
		/// bucket. With buckets of 3 and 2 words, the first draw is below 3 and always takes from
		/// the first bucket. The second draw is taken from 5 values, and only values 0 or 1 switch
		/// to the second bucket.
		/// </summary>
		public static string Pick(IRng rng, Dictionary<string, string[]> table, string traits)
	    {
	        string result = null;
	        int num = 0;

	        foreach (KeyValuePair<string, string[]> keyValuePair in table)
	        {
	            // Keys are matched as substrings of traits, so a key "f" matches any traits string
	            // that contains that letter. An empty key matches every traits string, including
	            // null.
	            if (string.IsNullOrEmpty(keyValuePair.Key) || !string.IsNullOrEmpty(traits) && traits.Contains(keyValuePair.Key))
	            {
	                string[] value = keyValuePair.Value;
	                
					if (!XDebug.Verify(value != null && value.Length > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 90))
	                    continue;

					num += value.Length;
					int num2 = rng.GenerateInt(num);

					if (num2 < value.Length)
	                    result = value[num2];
	            }
	        }

	        // When no bucket matched, a word comes from some non-empty bucket chosen by
	        // getRandomTable, so a mismatched traits string still yields a name.
	        if (result == null && table.Count > 0)
	        {
	            string[] randomTable = getRandomTable(rng, table);

	            if (randomTable != null && randomTable.Length > 0)
	                result = randomTable[rng.GenerateInt(randomTable.Length)];
	        }

	        XDebug.Verify(result != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 110);

	        return result;
	    }

		/// <summary>
		/// Retries only while Pick returns null. If all MaxAttempts draws fail, the untouched
		/// builder gives an empty string.
		/// </summary>
		public static string GenerateSingle(IRng rng, Dictionary<string, string[]> table, string traits)
	    {
			StringBuilder strbName = new StringBuilder();

			for (int index = 0; index < MaxAttempts; index++)
	        {
				string name = Pick(rng, table, traits);

				if (!XDebug.Verify(name != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 121))
	                continue;

				strbName.Length = 0;
				strbName.Append(name);

				break;
			}

			XDebug.Verify(strbName.Length > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 128);

			return strbName.ToString();
	    }

		/// <summary>
		/// Joins two picks with no separator. The buffer is cleared before each successful build,
		/// so only the latest pair survives.
		/// </summary>
		public static string GenerateCompound(IRng rng, Dictionary<string, string[]> table1, Dictionary<string, string[]> table2, string traits)
	    {
			StringBuilder strbName = new StringBuilder();

			for (int index = 0; index < MaxAttempts; index++)
	        {
				string first = Pick(rng, table1, traits);
				string second = Pick(rng, table2, traits);

				if (XDebug.Verify(first != null && second != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 141))
				{
					// Pairs that XString.CompareN reports equal over 3 characters are redrawn, and
					// the previous buffer content is left as it was.
					if (XString.CompareN(first, second, 3) == 0)
						continue;

					strbName.Length = 0;
					strbName.Append(first);
					strbName.Append(second);
				}

				// This check also runs after a failed pick, on the previous attempt's text. An
				// empty buffer is length 0, so it ends the loop at once with an empty name.
				if (strbName.Length <= MaxNameLen)
	                break;
	        }

			XDebug.Verify(strbName.Length > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 156);

			return strbName.ToString();
		}

		/// <summary>
		/// Same retry rules as GenerateCompound, but the two parts are joined with a space that
		/// counts toward MaxNameLen. For example, 8 plus 1 plus 9 characters is exactly 18 and is
		/// accepted.
		/// </summary>
		public static string GenerateFirstLast(IRng rng, Dictionary<string, string[]> table1, Dictionary<string, string[]> table2, string traits)
	    {
			StringBuilder strbName = new StringBuilder();

			for (int index = 0; index < MaxAttempts; index++)
	        {
				string name1 = Pick(rng, table1, traits);
				string name2 = Pick(rng, table2, traits);

				if (XDebug.Verify(name1 != null && name2 != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 169))
				{
					if (XString.CompareN(name1, name2, 3) == 0)
		                continue;

					strbName.Length = 0;
					strbName.Append(name1);
					strbName.Append(' ');
					strbName.Append(name2);
				}

				if (strbName.Length <= MaxNameLen)
	                break;
	        }

			XDebug.Verify(strbName.Length > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 185);

			return strbName.ToString();
	    }

		/// <summary>
		/// Runs each part through an optional mutator that also receives traits, so surname endings
		/// can follow gender before the comparison and length checks see the text.
		/// </summary>
		public static string GenerateFirstLast(IRng rng, Dictionary<string, string[]> table1, Func<IRng, string, string, string> mutate1, Dictionary<string, string[]> table2, Func<IRng, string, string, string> mutate2, string traits)
	    {
			StringBuilder strbName = new StringBuilder();

			for (int index = 0; index < MaxAttempts; index++)
	        {
				string name1 = Pick(rng, table1, traits);

				// Mutators run before the null check, so they must accept a null name. femRUS and
				// femPOL return it unchanged.
				if (mutate1 != null)
	                name1 = mutate1(rng, name1, traits);

				string name2 = Pick(rng, table2, traits);

				if (mutate2 != null)
	                name2 = mutate2(rng, name2, traits);

				if (XDebug.Verify(name1 != null && name2 != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 209))
				{
					if (XString.CompareN(name1, name2, 3) == 0)
		                continue;

					strbName.Length = 0;
					strbName.Append(name1);
					strbName.Append(' ');
					strbName.Append(name2);
				}

				if (strbName.Length <= MaxNameLen)
	                break;
	        }


			XDebug.Verify(strbName.Length > 0, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 225);
			return strbName.ToString();
	    }

		/// <summary>
		/// Uses a fixed seed so repeated runs print the same sample: 1000 names with traits "m" and
		/// then 1000 with "f", each at a drawn level.
		/// </summary>
		public void Test(StringBuilder strb)
	    {
	        Rng rng = new Rng(0U);

	        for (int index = 0; index < 1000; index++)
				strb.AppendFormat("{0}: {1}\n", index, Generate(rng, "m", rng.GenerateInt(1, 10)));

			for (int index = 0; index < 1000; index++)
	            strb.AppendFormat("{0}: {1}\n", index, Generate(rng, "f", rng.GenerateInt(1, 10)));
	    }

		/// <summary>
		/// Tests each distinct ExportName once and logs the samples, since several registry keys
		/// point to generators with the same export name.
		/// </summary>
		public static void TestAll()
	    {
	        Init();

	        HashSet<string> set = new HashSet<string>();

			foreach (KeyValuePair<string, NameGenerator> keyValuePair in s_lookup)
			{
	            if (set.Contains(keyValuePair.Value.ExportName))
	                continue;

	            StringBuilder stringBuilder = new StringBuilder();
				stringBuilder.AppendFormat("Test name generator: {0}\n", keyValuePair.Value.ExportName);
				keyValuePair.Value.Test(stringBuilder);
				XDebug.Log(stringBuilder.ToString(), default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 258);

				set.Add(keyValuePair.Value.ExportName);
			}
	    }

	    private static NameGeneratorsData data = null;

	    /// <summary>
	    /// Replaces data with the contents of the "NameGenerators" JSON resource. Generators built
	    /// before this call keep the tables they already fetched.
	    /// </summary>
	    public static void LoadFromResource()
	    {
	        data = BrisaTec.Util.Json.FromJsonResouceFile<NameGeneratorsData>(filename, true, BrisaTec.Util.Json.OptionFlags.PerformVersioning);
	    }

	    /// <summary>
	    /// Returns the trait-keyed table for one generator and index. If any level of the lookup is
	    /// absent, it fails a verify and returns null.
	    /// </summary>
	    protected static Dictionary<string, string[]> GetTableFromData(string namegen, int index)
	    {
			if (!XDebug.Verify(data != null && data.data != null && data.data.ContainsKey(namegen) && data.data[namegen] != null && data.data[namegen].ContainsKey(index) && data.data[namegen][index] != null, default(ParamGuard), "D:\\Jenkins\\workspace\\CCGGit_branches_v15.2\\CCG\\Assets\\Scripts\\GameCore\\NameGenerator.s.cs", 295))
	            return null;

	        return data.data[namegen][index];
	    }
	}

	/// <summary>
	/// Draws a first name from table index 0 and a last name from index 1, joined by a space.
	/// </summary>
	public class VampireNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "vampire"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2;

		public VampireNameGenerator()
	    {
			table1 = GetTableFromData(ExportName, 0);
			table2 = GetTableFromData(ExportName, 1);
		}

		public override string Generate(IRng rng, string traits, int level)
	    {
			return GenerateFirstLast(rng, table1, table2, traits);
	    }
	}

	public class DemonNameGenerator : NameGenerator
	{
		public override string ExportName
		{
			get { return "demon"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2;
		private Dictionary<string, string[]> table3;
		private Dictionary<string, string[]> table4;

		public DemonNameGenerator()
	    {
			table1 = GetTableFromData(ExportName, 0);
			table2 = GetTableFromData(ExportName, 1);
			table3 = GetTableFromData(ExportName, 2);
			table4 = GetTableFromData(ExportName, 3);
		}

		/// <summary>
		/// Names come from table index 0 alone, through GenerateSingle, so they are not limited to
		/// MaxNameLen.
		/// </summary>
		public override string Generate(IRng rng, string traits, int level)
	    {
			return GenerateSingle(rng, table1, traits);
		}
	}

	public class SlavicNameGenerator : NameGenerator
	{
		public override string ExportName
	    {
	        get { return "slavic"; }
		}

		private Dictionary<string, string[]> table1;
		private Dictionary<string, string[]> table2Rus;
		private Dictionary<string, string[]> table2Pol;

		public SlavicNameGenerator()
	    {
			table1 = GetTableFromData(ExportName, 0);
	        table2Rus = GetTableFromData(ExportName, 1);
	        table2Pol = GetTableFromData(ExportName, 2);
		}

		/// <summary>
		/// Adjusts lowercase surname endings by gender, where female means traits contains 'f'.
		/// Female -ov or -ev and -in add "a" (Petrov becomes Petrova). Female -oy becomes -aya
		/// (Tolstoy becomes Tolstaya). -ski becomes -ska for women and -skij for men. Any other
		/// female name ending in -y swaps that y for "aya".
		/// </summary>
		private string femRUS(IRng rng, string name, string traits)
	    {
	        if (name == null || name.Length < 3)
	            return name;

	        char ch1 = name[name.Length - 1];
	        char ch2 = name[name.Length - 2];
	        char ch3 = name[name.Length - 3];

	        bool female = traits != null && traits.IndexOf('f') >= 0;

	        if (name != null)
	        {
	            if (female)
	            {
		            if (ch2 == 'o' || ch2 == 'e')
		            {
		                if (ch1 == 'v')
		                    return name + "a";
					}
				}

				if (female && ch2 == 'i' && ch1 == 'n')
		            return name + "a";

				// This check has to come before the general -y rule. Otherwise "oy" would keep its
				// o and give -oaya.
				if (female && ch2 == 'o' && ch1 == 'y')
		            return name.Substring(0, name.Length - 2) + "aya";

				if (ch3 == 's' && ch2 == 'k' && ch1 == 'i')
				{
		            if (female)
		                return name.Substring(0, name.Length - 1) + "a";

		            return name + "j";
		        }

				if (female && ch1 == 'y')
		            return name.Substring(0, name.Length - 1) + "aya";
		    }

	        return name;
	    }

		/// <summary>
		/// Only a female -ski ending changes, dropping the i to give -skaya. Every other name
		/// passes through unchanged.
		/// </summary>
		private string femPOL(IRng rng, string name, string traits)
	    {
	        if (name == null || name.Length < 3)
	            return name;

	        char ch1 = name[name.Length - 1];
	        char ch2 = name[name.Length - 2];
	        char ch3 = name[name.Length - 3];

	        bool female = traits != null && traits.IndexOf('f') >= 0;

	        if (name != null && ch3 == 's' && ch2 == 'k' && ch1 == 'i')
	        {
				if (female)
		            return name.Substring(0, name.Length - 1) + "aya";
		    }

	        return name;
	    }

		/// <summary>
		/// Only a draw of 0 out of 20 picks the Polish surname table. First names always come from
		/// table index 0 with no mutator, and only the surname is adjusted for gender.
		/// </summary>
		public override string Generate(IRng rng, string traits, int level)
	    {
	        string type = rng.GenerateInt(20) != 0 ? "SlavicRus" : "SlavicPol";
	        
	        if (type == "SlavicPol")
	            return GenerateFirstLast(rng, table1, null, table2Pol, femPOL, traits);

	        return GenerateFirstLast(rng, table1, null, table2Rus, femRUS, traits);
		}
	}
}

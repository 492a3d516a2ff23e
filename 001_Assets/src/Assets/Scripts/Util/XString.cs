using System;
using System.Collections.Generic;

namespace BrisaTec.Util
{
	public static class XString
	{
		/// <summary>Where sub first stands in value from start on, ignoring case; -1 if it does not.</summary>
		public static int FindSubstringI(string value, string sub, int start)
		{
			if (value == null || sub == null || start < 0 || start > value.Length)
			{
				return -1;
			}
			return value.IndexOf(sub, start, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Compares the first n characters of a and b, ignoring case: &lt;0, 0 or &gt;0.</summary>
		public static int CompareN(string a, string b, int n)
		{
			return string.Compare(a, 0, b, 0, n, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Reads str from at up to the first of the delimiters (or the end), trimmed; at moves past the delimiter, and
		/// match is the delimiter found (null at the end). With a key, the text at at (after blanks) must start with
		/// the key (ignoring case), which is skipped; if it does not, null is returned and at does not move. Null when
		/// nothing is left to read.
		/// </summary>
		public static string ReadToDelimiter(string key, string str, List<string> delimiters, ref int at, out string match)
		{
			match = null;
			int pos = at;
			while (pos < str.Length && char.IsWhiteSpace(str[pos]))
			{
				pos++;
			}
			if (pos >= str.Length)
			{
				at = str.Length;
				return null;
			}
			if (key != null)
			{
				if (string.Compare(str, pos, key, 0, key.Length, StringComparison.OrdinalIgnoreCase) != 0)
				{
					return null;
				}
				pos += key.Length;
			}
			int end = str.Length;
			foreach (string delimiter in delimiters)
			{
				int found = str.IndexOf(delimiter, pos, StringComparison.Ordinal);
				if (found >= 0 && found < end)
				{
					end = found;
					match = delimiter;
				}
			}
			at = match != null ? end + match.Length : end;
			return str.Substring(pos, end - pos).Trim();
		}

		/// <summary>Reads str from at up to the delimiter (or the end); at moves past it.</summary>
		public static string ReadToDelimiter(string key, string str, char delimiter, ref int at)
		{
			string match;
			return ReadToDelimiter(key, str, new List<string> { delimiter.ToString() }, ref at, out match);
		}
	}
}

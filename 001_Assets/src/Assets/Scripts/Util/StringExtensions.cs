using System;
using System.Globalization;
using System.Text;

namespace BrisaTec.Util
{
	public static class StringExtensions
	{
		/// <summary>string.Format of the format with the arguments, in the invariant culture.</summary>
		public static string F(this string format, params object[] args)
		{
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		public static bool EqualsIgnoreCase(this string value, string other)
		{
			return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>The text without its accents ("Déjà" gives "Deja"), so that it reads the same in every culture.</summary>
		public static string CultureInvariant(this string value)
		{
			if (string.IsNullOrEmpty(value))
			{
				return value;
			}
			var builder = new StringBuilder(value.Length);
			foreach (char c in value.Normalize(NormalizationForm.FormD))
			{
				if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
				{
					builder.Append(c);
				}
			}
			return builder.ToString().Normalize(NormalizationForm.FormC);
		}
	}
}

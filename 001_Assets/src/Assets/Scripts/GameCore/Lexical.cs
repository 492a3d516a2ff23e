using System;
using System.Globalization;

namespace BrisaTec.Ccg
{
	/// <summary>Conversions of the values that expressions keep (numbers of any width, text, enums) to the type they are read as.</summary>
	public static class Lexical
	{
		/// <summary>The value as the type (text is parsed, invariant culture); null when it does not convert.</summary>
		public static object Cast( Type type, object value )
		{
			if ( value == null || type.IsInstanceOfType( value ) )
			{
				return value;
			}
			try
			{
				if ( type.IsEnum )
				{
					return value is string text ? Enum.Parse( type, text, true ) : Enum.ToObject( type, value );
				}
				return Convert.ChangeType( value, type, CultureInfo.InvariantCulture );
			}
			catch ( Exception e ) when ( e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException )
			{
				return null;
			}
		}
	}
}

using System;
using BrisaTec.Util;
using System.Globalization;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// One value of an ability (an amount, a card guid or a text key): a constant from the data, or an expression.
	/// </summary>
	[Serializable]
	public class AbilityValue
	{
		[OmitIfDefault]
		public string Value;

		public IEval<long> EvalLong;

		public AbilityValue()
		{
		}

		public AbilityValue( long value )
		{
			Value = value.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>A value as the data writes it: a number or a key kept as text, else an expression (parsed by EvalParser).</summary>
		public AbilityValue( string text )
		{
			Value = text;
			long value;
			if ( !string.IsNullOrEmpty( text ) && !long.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) )
			{
				IEval<long> eval;
				string error;
				if ( EvalParser.TryParse( text, out eval, out error ) )
				{
					EvalLong = eval;
				}
			}
		}

		public long EvaluateLong( ref SActivationContext context )
		{
			if ( EvalLong != null )
			{
				return EvalLong.Evaluate( ref context );
			}
			long value;
			if ( Value != null && long.TryParse( Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) )
			{
				return value;
			}
			return 0;
		}

		public int EvaluateInteger( ref SActivationContext context )
		{
			return (int)EvaluateLong( ref context );
		}

		public string EvaluateString( ref SActivationContext context )
		{
			if ( Value != null )
			{
				return Value;
			}
			return EvaluateLong( ref context ).ToString( CultureInfo.InvariantCulture );
		}

		public GUID EvaluateGuid( ref SActivationContext context )
		{
			GUID guid;
			if ( Value != null && GUID.TryParse( Value, out guid ) )
			{
				return guid;
			}
			return new GUID( EvaluateLong( ref context ) );
		}

		public override string ToString()
		{
			return Value ?? (EvalLong != null ? EvalLong.ToString() : "");
		}
	}
}

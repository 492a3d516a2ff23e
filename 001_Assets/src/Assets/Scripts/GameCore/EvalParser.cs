/*
 * Turns expression text into an IEval tree by recursive descent and returns it as an IEval<T> of
 * the type asked for. TryParse runs one Parser over the text. A single cursor moves forward as
 * each method reads one precedence rank and calls the next tighter one, and the whole text must be
 * used up. Names that are not keywords go to build, which looks them up in evalTypes and uses
 * reflection to pick a constructor from the value before the dot and the literal arguments. The
 * nested classes are the nodes the grammar itself needs: context entities, $variables and the
 * operators over longs.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Reads the expressions of the game data (ability values, mission and script conditions) into IEval trees:
	/// numbers, "text", true/false, $variable (the context's value store), Actor and Target, an expression class by its
	/// name without "Eval" (TurnNumber, StartingTeam, ...), a property of the value before it after a dot without
	/// "EvalProperty" (Actor.Attack, Target.HasTags("Beast")), parentheses, ! and unary -, * / %, + -, comparisons,
	/// &amp;&amp; and ||. The values of operators are numbers (0 is false). An empty text parses to no expression.
	/// </summary>
	public static class EvalParser
	{
		public static bool TryParse<T>( string text, out IEval<T> eval )
		{
			return TryParse( text, out eval, out string errorMessage );
		}

		public static bool TryParse<T>( string text, out IEval<T> eval, out string errorMessage )
		{
			eval = null;
			errorMessage = null;
			// Null, empty or whitespace text succeeds with a null eval, so callers must check eval
			// as well as the result.
			if ( string.IsNullOrWhiteSpace( text ) )
			{
				return true;
			}
			try
			{
				var parser = new Parser( text );
				IEval parsed = parser.Expression();
				// Leftover text fails here: "1 2" reads 1, then reports the unexpected '2'.
				parser.ExpectEnd();
				// The root fixes the type: an operator root is an IEval<long>, a "text" root an
				// IEval<string>, and Actor alone an IEval<ISEntity>; asking for another T fails
				// here rather than converting.
				eval = parsed as IEval<T>;
				if ( eval == null )
				{
					errorMessage = string.Format( "the expression is a {0}, not a {1}", ValueType( parsed ).Name, typeof( T ).Name );
					return false;
				}
				return true;
			}
			catch ( FormatException e )
			{
				// Only FormatException becomes a false result; each error the parser raises is
				// one, carrying the cursor position and the text.
				errorMessage = e.Message;
				return false;
			}
		}

		static Type ValueType( IEval eval )
		{
			// The T of the IEval<T> that the node implements, used for messages; object if it
			// implements none.
			var type = eval.GetType().GetInterfaces().FirstOrDefault( i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof( IEval<> ) );
			return type != null ? type.GetGenericArguments()[0] : typeof( object );
		}

		static IEval ToLong( IEval eval )
		{
			// Nothing is converted: operators take only nodes that already yield a long, so "text"
			// + 1 fails while parsing.
			if ( eval is IEval<long> )
			{
				return eval;
			}
			throw new FormatException( string.Format( "a number is needed, not a {0}", ValueType( eval ).Name ) );
		}

		/// <summary>
		/// Built once from the assembly's concrete, non-generic IEval classes named Eval...,
		/// leaving out those nested here, so $variables and operators can't be named directly; when
		/// two classes share a name, the first found is kept.
		/// </summary>
		static readonly Dictionary<string, Type> evalTypes = typeof( EvalParser ).Assembly.GetTypes()
			.Where( type => type.DeclaringType != typeof( EvalParser ) && !type.IsAbstract && !type.IsGenericTypeDefinition && typeof( IEval ).IsAssignableFrom( type ) && type.Name.StartsWith( "Eval", StringComparison.Ordinal ) )
			.GroupBy( type => type.Name )
			.ToDictionary( group => group.Key, group => group.First() );

		class Parser
		{
			readonly string text;
			int at;

			public Parser( string text )
			{
				this.text = text;
			}

			void skip()
			{
				while ( at < text.Length && char.IsWhiteSpace( text[at] ) )
				{
					at++;
				}
			}

			bool accept( string token )
			{
				skip();
				// Matches character for character at the cursor and ignores what follows, so
				// accept("<") would also take the start of "<=".
				if ( string.CompareOrdinal( text, at, token, 0, token.Length ) == 0 )
				{
					at += token.Length;
					return true;
				}
				return false;
			}

			FormatException error( string what )
			{
				return new FormatException( string.Format( "{0} at {1} of \"{2}\"", what, at, text ) );
			}

			public void ExpectEnd()
			{
				skip();
				if ( at < text.Length )
				{
					throw error( "unexpected '" + text[at] + "'" );
				}
			}

			public IEval Expression()
			{
				IEval left = and();
				// Left-associative: a || b || c builds (a || b) || c, and both sides must be
				// numbers.
				while ( accept( "||" ) )
				{
					left = new EvalBinary( "||", (IEval<long>)ToLong( left ), (IEval<long>)ToLong( and() ) );
				}
				return left;
			}

			IEval and()
			{
				IEval left = comparison();
				while ( accept( "&&" ) )
				{
					left = new EvalBinary( "&&", (IEval<long>)ToLong( left ), (IEval<long>)ToLong( comparison() ) );
				}
				return left;
			}

			IEval comparison()
			{
				IEval left = sum();
				// Two-character operators are tried before their one-character prefixes. Only one
				// comparison is read: in "1 < 2 < 3" the second "<" is left over and ExpectEnd
				// fails.
				foreach ( var op in new[] { "==", "!=", "<=", ">=", "<", ">" } )
				{
					if ( accept( op ) )
					{
						return new EvalBinary( op, (IEval<long>)ToLong( left ), (IEval<long>)ToLong( sum() ) );
					}
				}
				return left;
			}

			IEval sum()
			{
				IEval left = term();
				while ( true )
				{
					string op = accept( "+" ) ? "+" : accept( "-" ) ? "-" : null;
					if ( op == null )
					{
						return left;
					}
					left = new EvalBinary( op, (IEval<long>)ToLong( left ), (IEval<long>)ToLong( term() ) );
				}
			}

			IEval term()
			{
				IEval left = unary();
				while ( true )
				{
					string op = accept( "*" ) ? "*" : accept( "/" ) ? "/" : accept( "%" ) ? "%" : null;
					if ( op == null )
					{
						return left;
					}
					left = new EvalBinary( op, (IEval<long>)ToLong( left ), (IEval<long>)ToLong( unary() ) );
				}
			}

			IEval unary()
			{
				// Prefixes recurse and bind looser than a chain: "--3" is 3, "!!5" is 1, and
				// -Actor.Attack negates the whole chain. A literal is never negative; -3 is a
				// unary minus applied to 3.
				if ( accept( "!" ) )
				{
					return new EvalUnary( "!", (IEval<long>)ToLong( unary() ) );
				}
				if ( accept( "-" ) )
				{
					return new EvalUnary( "-", (IEval<long>)ToLong( unary() ) );
				}
				return chain();
			}

			IEval chain()
			{
				IEval value = primary();
				// Each .Name(args) wraps the value so far, which build passes as the first
				// constructor argument.
				while ( accept( "." ) )
				{
					string name = identifier();
					value = build( name, value, arguments() );
				}
				return value;
			}

			IEval primary()
			{
				skip();
				if ( at >= text.Length )
				{
					throw error( "expression expected" );
				}
				if ( accept( "(" ) )
				{
					IEval inner = Expression();
					if ( !accept( ")" ) )
					{
						throw error( "')' expected" );
					}
					return inner;
				}
				if ( char.IsDigit( text[at] ) )
				{
					return new EvalConstant<long>( number() );
				}
				if ( text[at] == '"' )
				{
					return new EvalConstant<string>( quoted() );
				}
				if ( accept( "$" ) )
				{
					return new EvalVariable( identifier() );
				}
				string name = identifier();
				// Keywords are case-sensitive and take no arguments; any other name must be an
				// expression class.
				switch ( name )
				{
					case "true":
						return new EvalConstant<long>( 1 );
					case "false":
						return new EvalConstant<long>( 0 );
					case "Actor":
					case "Self":
						return new EvalContextEntity( false );
					case "Target":
						return new EvalContextEntity( true );
				}
				return build( name, null, arguments() );
			}

			long number()
			{
				int start = at;
				while ( at < text.Length && char.IsDigit( text[at] ) )
				{
					at++;
				}
				// Only digits reach here; the invariant culture keeps the parse the same on every
				// machine.
				return long.Parse( text.Substring( start, at - start ), NumberStyles.Integer, CultureInfo.InvariantCulture );
			}

			string quoted()
			{
				// Starts after the opening quote and stops at the next one, with no escapes, so a
				// text can't hold a quote; the cursor ends past the closing quote.
				int start = ++at;
				while ( at < text.Length && text[at] != '"' )
				{
					at++;
				}
				if ( at >= text.Length )
				{
					throw error( "unterminated text" );
				}
				return text.Substring( start, at++ - start );
			}

			string identifier()
			{
				skip();
				int start = at;
				while ( at < text.Length && (char.IsLetterOrDigit( text[at] ) || text[at] == '_') )
				{
					at++;
				}
				if ( start == at )
				{
					throw error( "name expected" );
				}
				return text.Substring( start, at - start );
			}

			/// <summary>The literal arguments of a call: (1, "text", Name), or none.</summary>
			List<string> arguments()
			{
				var args = new List<string>();
				if ( !accept( "(" ) )
				{
					return args;
				}
				if ( accept( ")" ) )
				{
					return args;
				}
				do
				{
					skip();
					if ( at < text.Length && text[at] == '"' )
					{
						args.Add( quoted() );
					}
					else if ( at < text.Length && (char.IsDigit( text[at] ) || text[at] == '-') )
					{
						// A leading minus stays in the text, so -2 reaches convert as "-2"; the
						// minus must touch the digits, because number() skips no whitespace.
						int start = text[at] == '-' ? at++ : at;
						number();
						args.Add( text.Substring( start, at - start ) );
					}
					else
					{
						args.Add( identifier() );
					}
				}
				while ( accept( "," ) );
				if ( !accept( ")" ) )
				{
					throw error( "')' expected" );
				}
				return args;
			}

			/// <summary>The expression class of that name, made from the value before it (if any) and the literal arguments.</summary>
			IEval build( string name, IEval subexpression, List<string> args )
			{
				Type type;
				// After a dot, EvalProperty+name is tried before Eval+name; at the start only
				// Eval+name is tried. Actor.Attack looks for EvalPropertyAttack, then EvalAttack.
				if ( !(subexpression != null && evalTypes.TryGetValue( "EvalProperty" + name, out type )) && !evalTypes.TryGetValue( "Eval" + name, out type ) )
				{
					throw error( "unknown name " + name );
				}
				int offset = subexpression != null ? 1 : 0;
				foreach ( var ctor in type.GetConstructors( BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance ) )
				{
					var parameters = ctor.GetParameters();
					// A constructor fits when it takes the value before the dot (if any) plus one
					// parameter per argument, or one string[] after it that gets all the
					// arguments, e.g. HasTags("Beast", "Dragon"); a string[] needs at least one
					// argument.
					if ( parameters.Length != offset + args.Count && !(args.Count > 1 && parameters.Length == offset + 1 && parameters[offset].ParameterType == typeof( string[] )) )
					{
						continue;
					}
					if ( subexpression != null && !parameters[0].ParameterType.IsInstanceOfType( subexpression ) )
					{
						continue;
					}
					var values = new object[parameters.Length];
					if ( subexpression != null )
					{
						values[0] = subexpression;
					}
					bool ok = true;
					for ( int i = offset; i < parameters.Length && ok; i++ )
					{
						var parameterType = parameters[i].ParameterType;
						ok = parameterType == typeof( string[] ) ? (values[i] = args.ToArray()) != null : convert( args[i - offset], parameterType, out values[i] );
					}
					if ( ok )
					{
						return (IEval)ctor.Invoke( values );
					}
				}
				throw error( string.Format( "{0} does not take {1}{2} argument(s)", name, subexpression != null ? "that value and " : "", args.Count ) );
			}

			static bool convert( string arg, Type type, out object value )
			{
				value = null;
				// Only string, int, long, GUID and enum parameters can be filled; for any other
				// type value stays null and the constructor is passed over.
				if ( type == typeof( string ) )
				{
					value = arg;
				}
				else if ( type == typeof( int ) || type == typeof( long ) )
				{
					if ( !long.TryParse( arg, NumberStyles.Integer, CultureInfo.InvariantCulture, out long number ) )
					{
						return false;
					}
					value = Convert.ChangeType( number, type, CultureInfo.InvariantCulture );
				}
				else if ( type == typeof( GUID ) )
				{
					if ( !GUID.TryParse( arg, out GUID guid ) )
					{
						return false;
					}
					value = guid;
				}
				else if ( type.IsEnum )
				{
					try
					{
						value = Enum.Parse( type, arg );
					}
					catch ( ArgumentException )
					{
						return false;
					}
				}
				return value != null;
			}
		}

		/// <summary>The context's actor or target.</summary>
		class EvalContextEntity : EvalBase<ISEntity>
		{
			readonly bool target;

			public EvalContextEntity( bool target )
			{
				this.target = target;
			}

			/// <summary>
			/// Every target kind, so a tree using Actor or Target reports it through nodes that
			/// pass their children's flags on, as EvalBinary and EvalUnaryBase do.
			/// </summary>
			public override TargetFlagSet TargetFlags => TargetFlagPreset.Any;

			public override ISEntity Evaluate( ref SActivationContext context )
			{
				return target ? context.STarget : context.sactor;
			}
		}

		/// <summary>A number of the context's value store (0 when it has none of that name).</summary>
		class EvalVariable : EvalBase<long>
		{
			readonly string name;

			public EvalVariable( string name )
			{
				this.name = name;
			}

			public override long Evaluate( ref SActivationContext context )
			{
				// No store, no such name or a null value reads as 0; otherwise Convert makes a
				// long, e.g. a stored int 3 gives 3.
				return context.ValueStore != null && context.ValueStore.TryGetValue( name, out object value ) && value != null
					? Convert.ToInt64( value, CultureInfo.InvariantCulture ) : 0;
			}
		}

		class EvalUnary : EvalUnaryBase<long, long>
		{
			readonly string op;

			public EvalUnary( string op, IEval<long> subexpression ) : base( subexpression )
			{
				this.op = op;
			}

			public override long Evaluate( ref SActivationContext context )
			{
				long value = Subexpression.Evaluate( ref context );
				switch ( op )
				{
					case "!":
						return value == 0 ? 1 : 0;
					case "-":
						return -value;
					default:
						return value != 0 ? 1 : 0;
				}
			}
		}

		class EvalBinary : EvalBase<long>
		{
			readonly string op;
			readonly IEval<long> left;
			readonly IEval<long> right;

			public EvalBinary( string op, IEval<long> left, IEval<long> right )
			{
				this.op = op;
				this.left = left;
				this.right = right;
			}

			/// <summary>
			/// Both sides' flags are joined even though the right side may not run, so the tree
			/// reports all that any operand could need.
			/// </summary>
			public override TriggerSet TriggerFlags => left.TriggerFlags | right.TriggerFlags;
			public override TargetFlagSet TargetFlags => left.TargetFlags | right.TargetFlags;

			public override long Evaluate( ref SActivationContext context )
			{
				long a = left.Evaluate( ref context );
				// && with a left of 0 gives 0 and || with a nonzero left gives 1, without
				// evaluating the right; otherwise the right decides as 0 or 1, so "2 && 3" is 1.
				if ( op == "&&" && a == 0 || op == "||" && a != 0 )
				{
					return op == "||" ? 1 : 0;
				}
				long b = right.Evaluate( ref context );
				switch ( op )
				{
					case "&&":
					case "||":
						return b != 0 ? 1 : 0;
					case "+": return a + b;
					case "-": return a - b;
					case "*": return a * b;
					// Division and remainder by zero give 0 rather than throwing; otherwise C#
					// truncates toward zero, so -7 / 2 is -3 and -7 % 2 is -1.
					case "/": return b != 0 ? a / b : 0;
					case "%": return b != 0 ? a % b : 0;
					case "==": return a == b ? 1 : 0;
					case "!=": return a != b ? 1 : 0;
					case "<": return a < b ? 1 : 0;
					case "<=": return a <= b ? 1 : 0;
					case ">": return a > b ? 1 : 0;
					default: return a >= b ? 1 : 0;
				}
			}
		}
	}
}

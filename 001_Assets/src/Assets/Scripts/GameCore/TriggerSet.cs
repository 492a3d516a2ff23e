using System;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A set of Triggers (one bit per trigger). A set holding a global relation trigger (OwnerGlobal, AllyGlobal, ...)
	/// is a global set: it is matched against an ability's global triggers.
	/// </summary>
	[Serializable]
	public struct TriggerSet : IEquatable<TriggerSet>
	{
		public static readonly TriggerSet None = new TriggerSet();

		public ulong bits;

		public TriggerSet( params Trigger[] triggers )
		{
			bits = 0;
			foreach ( var trigger in triggers )
			{
				bits |= Bit( trigger );
			}
		}

		TriggerSet( ulong bits )
		{
			this.bits = bits;
		}

		static ulong Bit( Trigger trigger )
		{
			return 1ul << (int)trigger;
		}

		const ulong globalBits = (1ul << (int)Trigger.OwnerGlobal) | (1ul << (int)Trigger.AllyGlobal) | (1ul << (int)Trigger.OpponentGlobal) | (1ul << (int)Trigger.OpponentAllyGlobal);

		public bool IsGlobal => (bits & globalBits) != 0;

		public bool HasTrigger( Trigger trigger )
		{
			return (bits & Bit( trigger )) != 0;
		}

		public bool HasAny( TriggerSet other )
		{
			return (bits & other.bits) != 0;
		}

		/// <summary>
		/// For a global set: true when the other set's triggers are not in this one, or when this set names relations
		/// (OwnerGlobal, ...) and none of the other set's.
		/// </summary>
		public bool NoMatch( TriggerSet other )
		{
			if ( (bits & other.bits & ~globalBits) == 0 )
			{
				return true;
			}
			return (bits & globalBits) != 0 && (bits & other.bits & globalBits) == 0;
		}

		public static implicit operator TriggerSet( Trigger trigger ) => new TriggerSet( Bit( trigger ) );
		public static TriggerSet operator |( TriggerSet a, TriggerSet b ) => new TriggerSet( a.bits | b.bits );
		public static TriggerSet operator |( TriggerSet a, Trigger b ) => new TriggerSet( a.bits | Bit( b ) );
		public static bool operator ==( TriggerSet a, TriggerSet b ) => a.bits == b.bits;
		public static bool operator !=( TriggerSet a, TriggerSet b ) => a.bits != b.bits;

		public bool Equals( TriggerSet other ) => bits == other.bits;
		public override bool Equals( object obj ) => obj is TriggerSet other && bits == other.bits;
		public override int GetHashCode() => bits.GetHashCode();

		public override string ToString()
		{
			var text = new System.Text.StringBuilder();
			for ( int i = 0; i < (int)Trigger.Last; i++ )
			{
				if ( (bits & (1ul << i)) != 0 )
				{
					text.Append( text.Length > 0 ? "|" : "" ).Append( (Trigger)i );
				}
			}
			return text.Length > 0 ? text.ToString() : "None";
		}
	}
}

/*
 * Packs each TargetFlag into a 64-bit word as the bit 1 << value, so flag values have to stay from
 * 0 to 63. Queries test one flag, all flags of a list, or any flag of a list or set.
 * CanTargetRelation and CanTargetType map Relation and ActionTarget.Type values onto flags.
 * PostProcess adds the flags that others imply once a set is loaded, and the operators combine
 * sets as plain values.
 */
using System;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// A set of TargetFlag values (one bit per flag): which relations, entity types and zones an ability or effect can target.
	/// </summary>
	[Serializable]
	public struct TargetFlagSet : IEquatable<TargetFlagSet>
	{
		public ulong bits;

		/// <summary>
		/// With no flags this gives the empty set, the same as default(TargetFlagSet).
		/// </summary>
		public TargetFlagSet( params TargetFlag[] flags )
		{
			bits = 0;
			foreach ( var flag in flags )
			{
				bits |= Bit( flag );
			}
		}

		TargetFlagSet( ulong bits )
		{
			this.bits = bits;
		}

		static ulong Bit( TargetFlag flag )
		{
			// C# masks a ulong shift count to 6 bits, so a flag of value 64 would land on bit 0; a
			// flag of value 3 is the bit 0x8.
			return 1ul << (int)flag;
		}

		/// <summary>
		/// Every listed flag must be set; an empty list gives true.
		/// </summary>
		public bool HasFlags( params TargetFlag[] flags )
		{
			foreach ( var flag in flags )
			{
				if ( (bits & Bit( flag )) == 0 )
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// An empty list gives false.
		/// </summary>
		public bool HasAnyFlags( params TargetFlag[] flags )
		{
			foreach ( var flag in flags )
			{
				if ( (bits & Bit( flag )) != 0 )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>Some flag is set.</summary>
		public bool HasAnyFlags() => bits != 0;

		/// <summary>
		/// True when the two sets share a bit, so an empty argument gives false.
		/// </summary>
		public bool HasAnyFlags( TargetFlagSet flags )
		{
			return (bits & flags.bits) != 0;
		}

		public bool CanTargetRelation( Relation relation )
		{
			switch ( relation )
			{
				case Relation.Owner: return HasFlags( TargetFlag.Owner );
				case Relation.Ally: return HasFlags( TargetFlag.Ally );
				case Relation.Opponent: return HasFlags( TargetFlag.Opponent );
				case Relation.OpponentAlly: return HasFlags( TargetFlag.OpponentAlly );
				// Any other relation value is never targetable.
				default: return false;
			}
		}

		public bool CanTargetType( ActionTarget.Type type )
		{
			switch ( type )
			{
				case ActionTarget.Type.Card: return HasFlags( TargetFlag.Card );
				// InLibrary is normally set by PostProcess from one of the "in library" flags, so
				// a set that was not post-processed can fail here even with such a flag.
				case ActionTarget.Type.LibraryCard: return HasFlags( TargetFlag.Card ) && HasFlags( TargetFlag.InLibrary );
				case ActionTarget.Type.Creature: return HasFlags( TargetFlag.Creature );
				case ActionTarget.Type.Lane: return HasFlags( TargetFlag.Lane );
				case ActionTarget.Type.LaneEnchantment: return HasFlags( TargetFlag.LaneEnchantment );
				case ActionTarget.Type.Player: return HasFlags( TargetFlag.Player );
				case ActionTarget.Type.Library: return HasFlags( TargetFlag.Library );
				case ActionTarget.Type.Graveyard: return HasFlags( TargetFlag.Graveyard );
				case ActionTarget.Type.PlayerModifier: return HasFlags( TargetFlag.PlayerModifier );
				case ActionTarget.Type.PlayerModifierSlot: return HasFlags( TargetFlag.PlayerModifierSlot );
				case ActionTarget.Type.Brand: return HasFlags( TargetFlag.Brand );
				case ActionTarget.Type.Path: return HasFlags( TargetFlag.Path );
				case ActionTarget.Type.Power: return HasFlags( TargetFlag.Power );
				default: return false;
			}
		}

		/// <summary>True when the set names a card (in hand, graveyard or library) as a target.</summary>
		public bool CanTargetCardType => HasFlags( TargetFlag.Card );

		public bool TargetsEffectController => HasFlags( TargetFlag.EffectController );
		public bool TargetsOpposingPlayer => HasFlags( TargetFlag.OpposingPlayer );
		public bool TargetsActivator => HasFlags( TargetFlag.Activator );
		/// <summary>
		/// Inverted: self is targetable unless ExcludeSelf is set.
		/// </summary>
		public bool CanTargetSelf => !HasFlags( TargetFlag.ExcludeSelf );

		/// <summary>The flags that send the effect to another entity than the chosen target.</summary>
		public bool HasRedirectFlag => HasAnyFlags( TargetFlag.InheritTarget, TargetFlag.EffectController, TargetFlag.Activator, TargetFlag.TargetController,
			TargetFlag.TargetOpposingController, TargetFlag.OpposingPlayer, TargetFlag.OccupyingCreature, TargetFlag.OccupyingLaneEnchantment, TargetFlag.AbilitySource );

		public bool IsValidActivatorTarget( ActionTarget.Type type )
		{
			return CanTargetType( type );
		}

		/// <summary>
		/// Completes the set as loaded from the data: the redirect flags to a player imply that player's relation and type,
		/// and each "type in zone" flag implies the card type and the zone.
		/// </summary>
		public void PostProcess()
		{
			// Only ORs bits in and never clears any, so running it again changes nothing. It
			// changes this struct, so it has to be called on the stored set and not on a copy.
			// Example: a set holding only SpellInGraveyard gains Card and InGraveyard, so
			// CanTargetCardType becomes true; an "in hand" flag adds Card but no zone.
			if ( TargetsEffectController )
			{
				bits |= Bit( TargetFlag.Owner ) | Bit( TargetFlag.Player );
			}
			if ( TargetsOpposingPlayer )
			{
				bits |= Bit( TargetFlag.Opponent ) | Bit( TargetFlag.Player );
			}
			if ( HasAnyFlags( TargetFlagPreset.CardsInGraveyard ) )
			{
				bits |= Bit( TargetFlag.Card ) | Bit( TargetFlag.InGraveyard );
			}
			if ( HasAnyFlags( TargetFlagPreset.CardsInLibrary ) )
			{
				bits |= Bit( TargetFlag.Card ) | Bit( TargetFlag.InLibrary );
			}
			if ( HasAnyFlags( TargetFlagPreset.CardsInHand ) )
			{
				bits |= Bit( TargetFlag.Card );
			}
		}

		public static TargetFlagSet operator |( TargetFlagSet a, TargetFlagSet b ) => new TargetFlagSet( a.bits | b.bits );
		public static TargetFlagSet operator |( TargetFlagSet a, TargetFlag b ) => new TargetFlagSet( a.bits | Bit( b ) );
		public static TargetFlagSet operator &( TargetFlagSet a, TargetFlagSet b ) => new TargetFlagSet( a.bits & b.bits );
		public static TargetFlagSet operator &( TargetFlagSet a, TargetFlag b ) => new TargetFlagSet( a.bits & Bit( b ) );
		/// <summary>
		/// Flips all 64 bits, the ones that have no TargetFlag too.
		/// </summary>
		public static TargetFlagSet operator ~( TargetFlagSet a ) => new TargetFlagSet( ~a.bits );
		/// <summary>
		/// Equality compares the raw bits, so sets that differ only in flags PostProcess would add
		/// are unequal until both are processed.
		/// </summary>
		public static bool operator ==( TargetFlagSet a, TargetFlagSet b ) => a.bits == b.bits;
		public static bool operator !=( TargetFlagSet a, TargetFlagSet b ) => a.bits != b.bits;

		public bool Equals( TargetFlagSet other ) => bits == other.bits;
		public override bool Equals( object obj ) => obj is TargetFlagSet other && bits == other.bits;
		public override int GetHashCode() => bits.GetHashCode();

		public override string ToString()
		{
			var text = new System.Text.StringBuilder();
			// Names the set bits in ascending flag value, joined by "|"; a bit with no named
			// TargetFlag prints as its number.
			for ( int i = 0; i < 64; i++ )
			{
				if ( (bits & (1ul << i)) != 0 )
				{
					text.Append( text.Length > 0 ? "|" : "" ).Append( (TargetFlag)i );
				}
			}
			return text.Length > 0 ? text.ToString() : "None";
		}
	}
}

/*
 * Keeps a set of effect flags as the bits of one 64-bit word, each flag's enum value giving its
 * bit position. A single flag converts to a set implicitly, so flags and sets mix freely in
 * HasFlags and in the operators. Sets combine with bitwise and/or and compare by the word alone.
 * Being a struct, each copy holds its own word.
 */
using System;

namespace BrisaTec.Ccg
{
	/// <summary>A set of CardEffectFlags: one bit for each flag.</summary>
	[Serializable]
	public struct CardEffectFlagSet : IEquatable<CardEffectFlagSet>
	{
		public static readonly CardEffectFlagSet None = new CardEffectFlagSet();

		public ulong bits;

		/// <summary>True if the set holds any flag.</summary>
		public bool HasAnyFlags => bits != 0;

		/// <summary>True if the set holds every flag of the other.</summary>
		public bool HasFlags(CardEffectFlagSet flags)
		{
			// Masking off the bits that flags lacks must leave flags unchanged: bits 0b1010 with
			// flags 0b0010 gives 0b0010, so true; an empty flags is always held.
			return (bits & flags.bits) == flags.bits;
		}

		/// <summary>True if the set holds every one of the flags.</summary>
		public bool HasFlags(params CardEffectFlag[] flags)
		{
			// An empty argument list returns true.
			foreach (CardEffectFlag flag in flags)
			{
				if (!HasFlags((CardEffectFlagSet)flag))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Flag value n becomes bit n, so flag 3 gives 8; only values 0 to 63 map to distinct bits
		/// of the ulong.
		/// </summary>
		public static implicit operator CardEffectFlagSet(CardEffectFlag flag) => new CardEffectFlagSet { bits = 1UL << (int)flag };
		public static CardEffectFlagSet operator &(CardEffectFlagSet a, CardEffectFlagSet b) => new CardEffectFlagSet { bits = a.bits & b.bits };
		public static CardEffectFlagSet operator |(CardEffectFlagSet a, CardEffectFlagSet b) => new CardEffectFlagSet { bits = a.bits | b.bits };
		public static bool operator ==(CardEffectFlagSet a, CardEffectFlagSet b) => a.bits == b.bits;
		public static bool operator !=(CardEffectFlagSet a, CardEffectFlagSet b) => a.bits != b.bits;

		public bool Equals(CardEffectFlagSet other) => bits == other.bits;
		public override bool Equals(object obj) => obj is CardEffectFlagSet other && Equals(other);
		public override int GetHashCode() => bits.GetHashCode();

		public override string ToString()
		{
			if (bits == 0)
			{
				return "None";
			}
			var names = new System.Collections.Generic.List<string>();
			// Every set bit is cast back to the enum, so a bit with no named member prints as its
			// number.
			for (int ii = 0; ii < 64; ii++)
			{
				if ((bits & (1UL << ii)) != 0)
				{
					names.Add(((CardEffectFlag)ii).ToString());
				}
			}
			return string.Join("|", names);
		}
	}
}

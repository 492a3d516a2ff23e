using System;

namespace BrisaTec.Ccg
{
	/// <summary>A set of GameScriptEvents: one bit for each event.</summary>
	[Serializable]
	public struct GameScriptEventSet : IEquatable<GameScriptEventSet>
	{
		public ulong bits;

		/// <summary>True if the set holds any event.</summary>
		public bool HasAnyFlags => bits != 0;

		/// <summary>True if the set holds every event of the other.</summary>
		public bool HasFlags(GameScriptEventSet events)
		{
			return (bits & events.bits) == events.bits;
		}

		public static implicit operator GameScriptEventSet(GameScriptEvent gameEvent) => new GameScriptEventSet { bits = 1UL << (int)gameEvent };
		public static GameScriptEventSet operator &(GameScriptEventSet a, GameScriptEventSet b) => new GameScriptEventSet { bits = a.bits & b.bits };
		public static GameScriptEventSet operator |(GameScriptEventSet a, GameScriptEventSet b) => new GameScriptEventSet { bits = a.bits | b.bits };
		public static bool operator ==(GameScriptEventSet a, GameScriptEventSet b) => a.bits == b.bits;
		public static bool operator !=(GameScriptEventSet a, GameScriptEventSet b) => a.bits != b.bits;

		public bool Equals(GameScriptEventSet other) => bits == other.bits;
		public override bool Equals(object obj) => obj is GameScriptEventSet other && Equals(other);
		public override int GetHashCode() => bits.GetHashCode();
	}
}

/*
 * Holds the targets of one activation in a list that is never empty: a null single target or an
 * empty sequence becomes NullSEntity.Instance, so First and index 0 always hold an entity. Arrays
 * and lists convert to it implicitly, a null array or list giving null rather than a null target.
 */
using System.Collections;
using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The targets of one activation (one or more entities; NullSEntity when the ability has none).
	/// </summary>
	public class ACTargets : IEnumerable<ISEntity>
	{
		readonly List<ISEntity> targets;

		public ACTargets( ISEntity target )
		{
			targets = new List<ISEntity> { target ?? NullSEntity.Instance };
		}

		public ACTargets( IEnumerable<ISEntity> targets )
		{
			// The sequence is copied, so the caller's collection can change later without changing
			// these targets.
			this.targets = new List<ISEntity>( targets );
			if ( this.targets.Count == 0 )
			{
				this.targets.Add( NullSEntity.Instance );
			}
		}

		public static implicit operator ACTargets( ISEntity[] targets ) => targets == null ? null : new ACTargets( targets );
		public static implicit operator ACTargets( List<ISEntity> targets ) => targets == null ? null : new ACTargets( targets );

		public int Count => targets.Count;
		public ISEntity this[int index] => targets[index];
		public ISEntity First => targets[0];

		public IEnumerator<ISEntity> GetEnumerator() => targets.GetEnumerator();
		IEnumerator IEnumerable.GetEnumerator() => targets.GetEnumerator();

		public override string ToString() => string.Join( ", ", targets );
	}
}

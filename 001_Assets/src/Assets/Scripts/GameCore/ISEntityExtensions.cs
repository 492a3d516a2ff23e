using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>What any simulated entity can tell from its abilities: its keyword flags and its tags.</summary>
	public static class ISEntityExtensions
	{
		/// <summary>One of the flags is set by a live ability of the entity (less those that its abilities suppress).</summary>
		public static bool HasEffectFlag( this ISEntity entity, CardEffectFlagSet flags )
		{
			var abilities = entity != null ? entity.Abilities : null;
			return abilities != null && (abilities.GetEffectFlags( entity.CardData ) & flags).HasAnyFlags;
		}

		/// <summary>The entity's live abilities carry every one of the tags (no tags: true).</summary>
		public static bool HasTags( this ISEntity entity, string[] tags )
		{
			if ( tags == null || tags.Length == 0 )
			{
				return true;
			}
			var abilities = entity != null ? entity.Abilities : null;
			if ( abilities == null )
			{
				return false;
			}
			var have = new HashSet<string>();
			foreach ( var ability in abilities.GetAbilities( entity.CardData ) )
			{
				if ( ability.IsAlive && ability.Data != null && ability.Data.abilityTags != null )
				{
					have.UnionWith( ability.Data.abilityTags );
				}
			}
			return have.IsSupersetOf( tags );
		}
	}
}

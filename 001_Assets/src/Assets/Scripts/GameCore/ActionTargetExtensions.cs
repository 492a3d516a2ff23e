using System.Collections.Generic;
using System.Linq;

namespace BrisaTec.Ccg
{
	public static class ActionTargetExtensions
	{
		/// <summary>The action target of each simulation entity, in order.</summary>
		public static ActionTarget[] BuildActionTargets(this ISEntity[] entities)
		{
			return entities.Select(entity => entity.BuildActionTarget()).ToArray();
		}

		/// <summary>The action target of each shown entity, in order.</summary>
		public static ActionTarget[] ToActionTargetArray(this IEnumerable<IEntity> entities)
		{
			return entities.Select(entity => entity.BuildActionTarget()).ToArray();
		}
	}
}

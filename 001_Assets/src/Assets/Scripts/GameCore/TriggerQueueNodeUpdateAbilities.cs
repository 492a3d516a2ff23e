using System.Collections.Generic;

namespace BrisaTec.Ccg
{
	/// <summary>A change to the abilities that one source granted (suppress, unsuppress or remove them).</summary>
	public class TriggerQueueNodeUpdateAbilities : TriggerQueueNode
	{
		public readonly IID Source;
		public readonly HashSet<GUID> AbilityGuids;

		public TriggerQueueNodeUpdateAbilities( Type type, SActivationContext context, IID source, HashSet<GUID> abilityGuids )
			: base( type, context )
		{
			Source = source;
			AbilityGuids = abilityGuids;
		}
	}
}

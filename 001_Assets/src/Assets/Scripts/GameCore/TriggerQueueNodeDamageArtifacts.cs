namespace BrisaTec.Ccg
{
	/// <summary>Damage dealt to the artifacts of the context's target player.</summary>
	public class TriggerQueueNodeDamageArtifacts : TriggerQueueNode
	{
		public readonly int Damage;

		public TriggerQueueNodeDamageArtifacts( SActivationContext context, int damage )
			: base( Type.DamageArtifacts, context )
		{
			Damage = damage;
		}
	}
}

namespace BrisaTec.Ccg
{
	/// <summary>
	/// SGame's look-up of its entities by IID (the SGame part that its other files call).
	/// </summary>
	public partial class SGame
	{
		/// <summary>The entity of that IID, or null when the game has none.</summary>
		public ISEntity GetEntity( IID iid )
		{
			SEntity entity;
			return entityLookup.TryGetValue( iid, out entity ) ? entity.ISEntity : null;
		}
	}
}

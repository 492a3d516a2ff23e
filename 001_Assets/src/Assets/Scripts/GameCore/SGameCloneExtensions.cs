namespace BrisaTec.Ccg
{
	/// <summary>
	/// SGame's clone as GameController names it (copyVisibility, isPreview); an extension so that the positional
	/// Clone(simulation, limitedInformation) calls keep binding to SGame.Clone.
	/// </summary>
	public static class SGameCloneExtensions
	{
		/// <summary>A simulation copy of the game, with every card's visibility kept when copyVisibility is set.</summary>
		public static SGame Clone( this SGame sgame, bool copyVisibility, bool isPreview )
		{
			SGame clone = sgame.Clone( true, !copyVisibility );
			if ( clone != null )
			{
				clone.IsPreview = isPreview;
			}
			return clone;
		}
	}
}

namespace Moona
{
	/// <summary>Moona audio: shared definitions.</summary>
	public static class MUtil
	{
		/// <summary>How a playing sound stops: at once, or fading out over the given time.</summary>
		public enum StopMode
		{
			Immediately,
			FadeOut,
		}
	}
}

namespace BrisaTec.Util
{
	public static class Utility
	{
		/// <summary>Plays a user interface sound (not placed in the world); nothing when there is none.</summary>
		public static void PlayAudioClip(MObject sound)
		{
			if (sound != null)
			{
				sound.Play2D();
			}
		}
	}
}

using UnityEngine;

namespace Moona
{
	/// <summary>A Moona sound: a clip that plays at a place or in 2D, and stops at once or fading out.</summary>
	public class MSound : MObject, MPlayable
	{
		public AudioClip Clip;
		[Tooltip("Seconds the sound takes to fade out when stopped with a fade.")]
		public float FadeOutTime = 0.5f;

		private MHandle lastHandle;

		public float Length { get { return Clip != null ? Clip.length : 0f; } }

		public MHandle Play(Vector3 position)
		{
			return lastHandle = new MHandle(this, position, 1f, 1f, 0f);
		}

		/// <summary>Plays at a transform's place; a volume below 0 keeps the sound's own.</summary>
		public MHandle Play(Transform transform, float volume, float pitch, float delay)
		{
			return lastHandle = new MHandle(this, transform != null ? transform.position : (Vector3?)null, volume < 0f ? 1f : volume, pitch, delay);
		}

		public override MHandle Play(Transform parent, MInstanceParameters parameters = null)
		{
			return parameters != null ? Play(parent, parameters.Volume, parameters.Pitch, parameters.Delay) : Play(parent, -1f, 1f, 0f);
		}

		public override MHandle Play2D()
		{
			return Play2D(0f, -1f, 1f, 0f);
		}

		/// <summary>Plays in 2D at a stereo pan (-1 left .. 1 right); a volume below 0 keeps the sound's own.</summary>
		public MHandle Play2D(float pan, float volume, float pitch, float delay)
		{
			lastHandle = new MHandle(this, null, volume < 0f ? 1f : volume, pitch, delay);
			lastHandle.Pan = pan;
			return lastHandle;
		}

		/// <summary>Stops the last played instance of this sound, fading out over the given seconds.</summary>
		public void Stop(float fadeTime)
		{
			Stop(MUtil.StopMode.FadeOut, fadeTime);
		}

		/// <summary>Stops the last played instance of this sound.</summary>
		public void Stop(MUtil.StopMode mode, float fadeTime)
		{
			if (lastHandle != null)
			{
				lastHandle.Stop(mode == MUtil.StopMode.Immediately ? 0f : fadeTime);
				lastHandle = null;
			}
		}
	}
}

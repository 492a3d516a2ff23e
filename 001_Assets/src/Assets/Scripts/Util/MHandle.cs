using UnityEngine;

namespace Moona
{
	/// <summary>One playing instance of a Moona sound: where it plays, and stopping it.</summary>
	public class MHandle
	{
		public MHandle(object sound, Vector3? position, float volume, float pitch, float delay)
		{
			Sound = sound;
			Position = position;
			Volume = volume;
			Pitch = pitch;
			StartTime = Time.time + delay;
			IsPlaying = true;
			MManager.Register(this);
		}

		public object Sound { get; private set; }
		/// <summary>Where the sound plays; null for a 2D sound.</summary>
		public Vector3? Position { get; private set; }
		public float Volume { get; private set; }
		public float Pitch { get; private set; }
		/// <summary>Stereo pan of a 2D sound: -1 left, 0 centre, 1 right.</summary>
		public float Pan { get; set; }
		public float StartTime { get; private set; }
		public bool IsPlaying { get; private set; }
		/// <summary>When the sound fades out; 0 stops at once.</summary>
		public float FadeOutTime { get; private set; }

		/// <summary>Stops the sound, fading out over fadeTime seconds (0: at once; below 0: the sound's own fade).</summary>
		public void Stop(float fadeTime)
		{
			if (!IsPlaying)
			{
				return;
			}
			IsPlaying = false;
			FadeOutTime = fadeTime > 0f ? fadeTime : 0f;
			MManager.Unregister(this);
		}
	}
}

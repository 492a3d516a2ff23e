using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The player's settings kept in the player prefs: the volume and mute of each audio channel, closed captions, and the
	/// deck editor's view choices. Volumes are 0..1; the effective volume of a channel is 0 when it (or Master) is muted
	/// and is scaled by Master.
	/// </summary>
	public class SettingsController : GlobalSingleton<SettingsController>
	{
		public enum EAudio
		{
			Master,
			Music,
			Effects,
			Voice,
		}

		public const float DefaultVolume = 0.8f;

		public static string GetAudioSliderName(EAudio audio)
		{
			return "Options_Audio_" + audio;
		}

		public float GetVolume(EAudio audio, bool effective)
		{
			float volume = PlayerPrefs.GetFloat("Volume" + audio, DefaultVolume);
			if (!effective)
			{
				return volume;
			}
			if (GetMute(audio) || GetMute(EAudio.Master))
			{
				return 0f;
			}
			return audio == EAudio.Master ? volume : volume * GetVolume(EAudio.Master, false);
		}

		public void SetVolume(EAudio audio, float volume)
		{
			PlayerPrefs.SetFloat("Volume" + audio, Mathf.Clamp01(volume));
		}

		public bool GetMute(EAudio audio)
		{
			return PlayerPrefs.GetInt("Mute" + audio, 0) != 0;
		}

		public void SetMute(EAudio audio, bool mute)
		{
			PlayerPrefs.SetInt("Mute" + audio, mute ? 1 : 0);
		}

		public void RestoreVolumeDefaults()
		{
			foreach (EAudio audio in System.Enum.GetValues(typeof(EAudio)))
			{
				SetVolume(audio, DefaultVolume);
				SetMute(audio, false);
			}
		}

		public bool ClosedCaption
		{
			get { return PlayerPrefs.GetInt("ClosedCaption", 0) != 0; }
			set { PlayerPrefs.SetInt("ClosedCaption", value ? 1 : 0); }
		}

		public bool HistogramVisible
		{
			get { return PlayerPrefs.GetInt("HistogramVisible", 1) != 0; }
			set { PlayerPrefs.SetInt("HistogramVisible", value ? 1 : 0); }
		}

		public bool EditorSlugMode
		{
			get { return PlayerPrefs.GetInt("EditorSlugMode", 0) != 0; }
			set { PlayerPrefs.SetInt("EditorSlugMode", value ? 1 : 0); }
		}

		public bool EditorCollectionSlugMode
		{
			get { return PlayerPrefs.GetInt("EditorCollectionSlugMode", 0) != 0; }
			set { PlayerPrefs.SetInt("EditorCollectionSlugMode", value ? 1 : 0); }
		}

		public void Save()
		{
			PlayerPrefs.Save();
		}
	}
}

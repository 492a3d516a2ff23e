// Stand-in for Unity's UnityEngine.Application (the rest of it): where the host keeps data, and the host's state.
using System;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13,
		LinuxEditor = 16
	}

	public static partial class Application
	{
		private static string dataPath;

		public static event LogCallback logMessageReceived;

		// Under the user's local data folder, as Unity's player does; the host may point it elsewhere.
		public static string persistentDataPath
		{
			get
			{
				if (dataPath == null)
				{
					dataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "BrisaTec", "Ccg");
				}
				Directory.CreateDirectory(dataPath);
				return dataPath;
			}
			set { dataPath = value; }
		}

		public static bool isFocused { get { return true; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }

		public static RuntimePlatform platform
		{
			get
			{
				if (OperatingSystem.IsWindows())
				{
					return RuntimePlatform.WindowsPlayer;
				}
				return OperatingSystem.IsMacOS() ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		// Set once the program asked to quit; the host's loop stops on it.
		public static bool quitRequested { get; internal set; }

		public static void Quit()
		{
			quitRequested = true;
		}

		public static void OpenURL(string url)
		{
			Debug.Log("OpenURL: " + url);
		}

		private static void RaiseLogMessageMainThread(string condition, string stackTrace, LogType type)
		{
			var handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}

// Stand-in for Unity's UnityEngine.Input, KeyCode, Cursor, Screen, SleepTimeout, TouchScreenKeyboardType and Random: headless, so no key, no pointer, a fixed screen.
using System;

namespace UnityEngine
{
	public enum KeyCode
	{
		None = 0,
		Return = 13,
		Escape = 27,
		Space = 32,
		Alpha1 = 49,
		Alpha2 = 50,
		Alpha3 = 51,
		Alpha4 = 52,
		C = 99,
		F = 102,
		V = 118,
		Z = 122,
		UpArrow = 273,
		DownArrow = 274,
		RightArrow = 275,
		LeftArrow = 276,
		PageUp = 280,
		PageDown = 281,
		F1 = 282,
		F2 = 283,
		F12 = 293,
		RightShift = 303,
		LeftShift = 304,
		RightControl = 305,
		LeftControl = 306,
		RightAlt = 307,
		LeftAlt = 308
	}

	/// <summary>
	/// Every query gives a fixed answer: no key, button or mouse press is ever seen, axes read 0,
	/// the pointer stays at the origin and the touch count is 0, while Unity reports the real
	/// devices.
	/// </summary>
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool mousePresent { get { return false; } }
		public static int touchCount { get { return 0; } }

		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool GetButtonDown(string buttonName) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
	}

	public static class Cursor
	{
		public static bool visible { get { return false; } }
	}

	public enum TouchScreenKeyboardType
	{
		Default
	}

	public static class SleepTimeout
	{
		public const int NeverSleep = -1;
		public const int SystemSetting = -2;
	}

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
		public int refreshRate { get; set; }
	}

	public static class Screen
	{
		private static Resolution current = new Resolution { width = 1920, height = 1080, refreshRate = 60 };

		public static int width { get { return current.width; } }
		public static int height { get { return current.height; } }
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		// Like Unity when the density can't be known: 0.
		public static float dpi { get { return 0f; } }
		public static Resolution currentResolution { get { return current; } }
		public static Resolution[] resolutions { get { return new[] { current }; } }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			current.width = width;
			current.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class Random
	{
		private static readonly System.Random random = new System.Random();

		/// <summary>
		/// NextDouble never returns 1, so value stays below 1 here; in Unity, Random.value can also
		/// be exactly 1.
		/// </summary>
		public static float value { get { return (float)random.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)random.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : random.Next(min, max); }
	}
}

// Stand-in for Unity's UnityEngine.Time: the frame clock, advanced by EngineLoop.Step.
namespace UnityEngine
{
	public static class Time
	{
		public static float time { get { return (float)EngineLoop.time; } }
		public static float deltaTime { get { return EngineLoop.deltaTime; } }
		public static float unscaledTime { get { return (float)EngineLoop.unscaledTime; } }
		public static float unscaledDeltaTime { get { return EngineLoop.unscaledDeltaTime; } }
		/// <summary>
		/// Unity's real clock moves on within a frame; this stub gives the unscaled frame time.
		/// </summary>
		public static float realtimeSinceStartup { get { return (float)EngineLoop.unscaledTime; } }
		public static int frameCount { get { return EngineLoop.frameCount; } }
		public static float timeScale { get; set; } = 1f;
	}
}

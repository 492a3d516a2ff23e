// Stand-in for Unity's UnityEngine.ScreenCapture: nothing is drawn here, so there is no frame to write.
namespace UnityEngine
{
	public static class ScreenCapture
	{
		public static void CaptureScreenshot(string filename)
		{
			Debug.Log("ScreenCapture: no screen to capture for " + filename);
		}
	}
}

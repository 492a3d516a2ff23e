using System;
using UnityEngine;

namespace BrisaTec.Util
{
    /// <summary>Screenshots of the game (F12), kept beside the saved data.</summary>
    public static class ScreenShots
    {
        private static string Folder
        {
            get { return FileSystem.PathCombine(FileSystem.PersistentDataPath, "ScreenShots"); }
        }

        /// <summary>Captures the screen to ScreenShots/ScreenShot_(date)_(time).png.</summary>
        public static void Save()
        {
            FileSystem.VerifyDirectoryExists(Folder);
            string path = FileSystem.PathCombine(Folder, "ScreenShot_" + DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-fff") + ".png");
            ScreenCapture.CaptureScreenshot(path);
            XDebug.Log("Screenshot: {0}", path);
        }
    }
}

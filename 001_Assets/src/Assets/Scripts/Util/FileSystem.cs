using System;
using System.IO;

namespace BrisaTec.Util
{
    /// <summary>The game's files: where saved data lives, and reading and writing it.</summary>
    public static class FileSystem
    {
        /// <summary>The game data's folder inside Resources (databases, DefaultPlayer).</summary>
        public const string GameDataResourcePath = "GameData";

        /// <summary>The folder of saved data (saves, caches, setup). The host may point it elsewhere.</summary>
        public static string PersistentDataPath { get; set; } =
            PathCombine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "BrisaTec", "Ccg");

        /// <summary>Where the game data's JSON is written back for the build (the Resources folder of the project).</summary>
        public static string WriteableGameDataJsonPath => PathCombine(ResourcesPath ?? PathCombine(AppContext.BaseDirectory, "Resources"), GameDataResourcePath);

        private static string resourcesPath;

        /// <summary>
        /// The project's Resources folder (001_Assets/src/Assets/Resources), found by walking up from the program's
        /// folder; the host may set another. Unity's Resources.Load reads the same files.
        /// </summary>
        public static string ResourcesPath
        {
            get
            {
                // The walk runs only while resourcesPath is null, so a found or set path is reused
                // on later reads. If no folder matches, it stays null and every read walks again.
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); resourcesPath == null && dir != null; dir = dir.Parent)
                {
                    string candidate = PathCombine(dir.FullName, "001_Assets", "src", "Assets", "Resources");
                    if (Directory.Exists(candidate))
                    {
                        resourcesPath = candidate;
                    }
                }
                return resourcesPath;
            }
            set { resourcesPath = value; }
        }

        /// <summary>The folder of the program, ending with a separator, for settings kept beside it.</summary>
        public static string GetExecutableSettingsPath()
        {
            string dir = AppContext.BaseDirectory;
            // Example: "C:\Game" becomes "C:\Game/", while "/opt/game/" is returned as it is.
            return dir.EndsWith("/") || dir.EndsWith("\\") ? dir : dir + "/";
        }

        /// <summary>Joins path parts with '/'.</summary>
        public static string PathCombine(params string[] parts)
        {
            // Path.Combine drops every part before a rooted one, so a later absolute part replaces
            // the earlier ones.
            return Path.Combine(parts).Replace('\\', '/');
        }

        public static string GetDirectoryFromFilePath(string path)
        {
            // Path.GetDirectoryName gives null for a root or a null path. That becomes "", which
            // VerifyDirectoryExists skips.
            return (Path.GetDirectoryName(path) ?? "").Replace('\\', '/');
        }

        public static void VerifyDirectoryExists(string directory)
        {
            // A bare file name has no directory, and Directory.CreateDirectory would throw on "".
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }
        }

        public static bool FileExists(string path) => File.Exists(path);

        public static FileInfo GetFileInfo(string path) => new FileInfo(path);

        public static string ReadAllText(string path) => File.ReadAllText(path);

        public static byte[] ReadAllBytes(string path) => File.ReadAllBytes(path);

        /// <summary>
        /// Writes through a temporary file that then replaces the old one, so that a crash mid-write leaves the old
        /// file whole; the old one is kept as a .bak until the new one is in place.
        /// </summary>
        public static void WriteAllTextRobust(string path, string text)
        {
            VerifyDirectoryExists(GetDirectoryFromFilePath(path));
            string temp = path + ".tmp";
            // A .tmp left behind by an earlier crash is overwritten here.
            File.WriteAllText(temp, text);
            if (File.Exists(path))
            {
                // File.Replace needs the target to exist, so the first write of a file takes the
                // Move branch instead.
                File.Replace(temp, path, path + ".bak");
                File.Delete(path + ".bak");
            }
            else
            {
                File.Move(temp, path);
            }
        }
    }
}

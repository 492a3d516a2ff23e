// Stand-in for Unity's UnityEngine.Resources and TextAsset: assets loaded by path from the project's Resources folder.
using System;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		private readonly byte[] data;

		public TextAsset(string text) : this(Encoding.UTF8.GetBytes(text))
		{
		}

		internal TextAsset(byte[] data)
		{
			this.data = data;
		}

		public string text { get { return Encoding.UTF8.GetString(data); } }
		public byte[] bytes { get { return data; } }
		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		private static string folder;

		// 001_Assets/src/Assets/Resources, found by walking up from the program's folder; the host may set another.
		public static string Folder
		{
			get
			{
				for (var dir = new DirectoryInfo(AppContext.BaseDirectory); folder == null && dir != null; dir = dir.Parent)
				{
					string candidate = Path.Combine(dir.FullName, "001_Assets", "src", "Assets", "Resources");
					if (Directory.Exists(candidate))
					{
						folder = candidate;
					}
				}
				return folder;
			}
			set { folder = value; }
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		// A text asset from a .json/.txt/.bytes file; art that is missing is a blank placeholder of the asked type.
		public static Object Load(string path, Type type)
		{
			string file = Folder == null ? null : FindFile(Path.Combine(Folder, path));
			Object asset = null;
			if (file != null && (type == typeof(TextAsset) || type == typeof(Object)))
			{
				asset = new TextAsset(File.ReadAllBytes(file));
			}
			else if (type == typeof(Sprite) || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Material) || type == typeof(AudioClip))
			{
				// Unity gives null when the asset is missing; these types here always get a blank
				// one.
				asset = (Object)Activator.CreateInstance(type, true);
			}
			if (asset != null)
			{
				asset.name = Path.GetFileName(path);
			}
			return asset;
		}

		// The asset at path with the assets it holds; a file here holds no others.
		public static Object[] LoadAll(string path)
		{
			// A folder path gives an empty array here; Unity loads every asset in it.
			Object asset = Load(path);
			return asset != null ? new[] { asset } : new Object[0];
		}

		private static string FindFile(string pathWithoutExtension)
		{
			string dir = Path.GetDirectoryName(pathWithoutExtension);
			if (!Directory.Exists(dir))
			{
				return null;
			}
			string name = Path.GetFileName(pathWithoutExtension);
			return new[] { ".json", ".txt", ".bytes" }.Select(ext => Path.Combine(dir, name + ext)).FirstOrDefault(File.Exists);
		}

		public static ResourceRequest LoadAsync<T>(string path) where T : Object
		{
			return new ResourceRequest { asset = Load<T>(path), done = true };
		}
	}
}

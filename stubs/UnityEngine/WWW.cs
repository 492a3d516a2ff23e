// Stand-in for Unity's UnityEngine.WWW, here for local files only: the file is read at once; the picture is not decoded (a blank texture stands for it).
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW : CustomYieldInstruction
	{
		private readonly byte[] bytes;

		public WWW(string url)
		{
			var uri = new Uri(url);
			if (uri.IsFile && File.Exists(uri.LocalPath))
			{
				bytes = File.ReadAllBytes(uri.LocalPath);
			}
		}

		public override bool keepWaiting { get { return false; } }
		public Texture2D textureNonReadable { get { return bytes == null ? null : new Texture2D(2, 2); } }
	}
}

/*
 * Loads art textures through the asset bundle loader. When low quality is asked for, it tries a
 * generated low-resolution copy first and falls back to the full texture when no copy loads.
 */
using UnityEngine;
using UnityEngine.Networking;
using BrisaTec.Util;
using System.IO;

namespace BrisaTec.Ccg
{
	public class TextureManager : SceneSingleton<TextureManager>
	{
		public long LastTextureLoadTime { get; set; }

		public const string GeneratedFolderNameLow = "GeneratedLow";
		public const string GeneratedFolderNameSlugs = "GeneratedSlugs";

		public const string GeneratedTextureSuffixLow = "_low";
		public const string GeneratedTextureSuffixSlug = "_slug";

		public const long HighQualityTextureLoadInterval = 100;

	#region Interface
		public Texture2D LoadTexture(string assetPath, ArtTextureQuality textureQuality)
		{
			if(textureQuality == ArtTextureQuality.Low)
			{
				// The low copy lives in a GeneratedLow folder under the directory part of the
				// path, with _low added after the file name and its extension; with a directory of
				// Art, Art/Hero.png gives Art/GeneratedLow/Hero.png_low, and backslashes become
				// forward slashes.
				var lowAssetPath = Path.Combine(FileSystem.GetDirectoryFromFilePath(assetPath),
					GeneratedFolderNameLow,
					System.IO.Path.GetFileName(assetPath) + GeneratedTextureSuffixLow).Replace('\\', '/');
				
				var lowResTexture = GlobalSingleton<AssetBundleLoader>.Instance.Load<Texture2D>(lowAssetPath);
				if(lowResTexture != null)
				{
					return lowResTexture;
				}
				else
				{
					return GlobalSingleton<AssetBundleLoader>.Instance.Load<Texture2D>(assetPath);
				}
				
			}
			else
			{
				return GlobalSingleton<AssetBundleLoader>.Instance.Load<Texture2D>(assetPath);
			}
		}
		#endregion Interface
	}
}

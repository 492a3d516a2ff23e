using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// Loads the game's assets by path. This build ships no asset bundles: every asset is read from the Resources
	/// folder under its path, and the scenes are in the build, loaded by name.
	/// </summary>
	public class AssetBundleLoader : GlobalSingleton<AssetBundleLoader>
	{
		/// <summary>The asset at path, or null (logged) if there is none of that type.</summary>
		public T Load<T>(string path) where T : Object
		{
			T asset = Resources.Load<T>(path);
			if (asset == null)
			{
				XDebug.LogWarning("AssetBundleLoader: no " + typeof(T).Name + " at " + path);
			}
			return asset;
		}

		/// <summary>The asset at path and the assets it holds (a sprite sheet's sprites); empty if there is none.</summary>
		public Object[] LoadAssetWithSubAssets(string path)
		{
			return Resources.LoadAll(path);
		}

		/// <summary>What to give the scene manager to load the scene: its name, since scenes are in the build.</summary>
		public string GetSceneAssetPathForScene(string scene)
		{
			return scene;
		}
	}
}

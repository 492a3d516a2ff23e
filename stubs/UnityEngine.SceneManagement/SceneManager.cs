// Stand-in for Unity's UnityEngine.SceneManagement: the active scene by name; loading one clears the old scene's objects and raises sceneLoaded.
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		public string name { get; internal set; }
	}

	public static class SceneManager
	{
		private static Scene active = new Scene { name = "main" };

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		// A new run: the listeners of the last one are gone, those of objects and the host's own (a first scene's).
		internal static void ForgetListeners()
		{
			sceneLoaded = null;
		}

		public static Scene GetActiveScene()
		{
			return active;
		}

		// No scene files here: a Single load destroys the root objects not kept by DontDestroyOnLoad.
		public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			if (mode == LoadSceneMode.Single)
			{
				foreach (GameObject go in EngineLoop.Objects.ToArray())
				{
					if (go.transform.parent == null && !go.dontDestroyOnLoad)
					{
						Object.DestroyImmediate(go);
					}
				}
				active = new Scene { name = sceneName };
			}
			var handler = sceneLoaded;
			if (handler != null)
			{
				handler(new Scene { name = sceneName }, mode);
			}
		}

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
		{
			// Loads at once, unlike Unity, which finishes the load on a later frame.
			LoadScene(sceneName, mode);
			return new AsyncOperation { done = true };
		}
	}
}

using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace BrisaTec.Util
{
	public static class GameObjectUtil
	{
		/// <summary>Destroys the component's object if there is one, and forgets it.</summary>
		public static void SafeDestroy<T>(ref T component) where T : Component
		{
			if (component != null)
			{
				Object.Destroy(component.gameObject);
			}
			component = null;
		}

		/// <summary>Destroys the material instance if there is one, and forgets it.</summary>
		public static void SafeDestroyMaterial(ref Material material)
		{
			if (material != null)
			{
				Object.Destroy(material);
			}
			material = null;
		}

		/// <summary>
		/// The first object of that name in the hierarchies of the scene's objects, inactive ones included; null if
		/// none. Slow: it walks every hierarchy.
		/// </summary>
		public static GameObject SlowFindByNameIncludeInactive(string name)
		{
			var roots = new HashSet<Transform>();
			foreach (Transform transform in Object.FindObjectsOfType<Transform>())
			{
				if (roots.Add(transform.root))
				{
					Transform found = FindTransform(transform.root, name);
					if (found != null)
					{
						return found.gameObject;
					}
				}
			}
			return null;
		}

		/// <summary>The transform of that name: root itself or one below it, at any depth; null if none.</summary>
		public static Transform FindTransform(Transform root, string name)
		{
			if (root == null)
			{
				return null;
			}
			if (root.name == name)
			{
				return root;
			}
			for (int i = 0; i < root.childCount; i++)
			{
				Transform found = FindTransform(root.GetChild(i), name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		/// <summary>The object's names from its root down ("Root/Child/Object"), for logs.</summary>
		public static string HierarchyPath(GameObject gameObject)
		{
			if (gameObject == null)
			{
				return "null";
			}
			var builder = new StringBuilder(gameObject.name);
			for (Transform parent = gameObject.transform.parent; parent != null; parent = parent.parent)
			{
				builder.Insert(0, parent.name + "/");
			}
			return builder.ToString();
		}
	}
}

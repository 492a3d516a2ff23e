// Stand-in for Unity's UnityEngine.GameObject: a named node holding components, active or not.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		[NonSerialized] internal readonly List<Component> components = new List<Component>();
		[NonSerialized] internal Transform transformComponent;
		[NonSerialized] internal bool dontDestroyOnLoad;
		[NonSerialized] private SceneManagement.Scene loadedScene = SceneManagement.SceneManager.GetActiveScene();
		[NonSerialized] private bool active = true;

		public GameObject() : this("New Game Object")
		{
		}

		public GameObject(string name) : this(name, true)
		{
		}

		public GameObject(string name, params Type[] components) : this(name, true)
		{
			foreach (Type type in components)
			{
				AddComponent(type);
			}
		}

		internal GameObject(string name, bool active)
		{
			this.name = name;
			this.active = active;
			transformComponent = new Transform();
			Attach(transformComponent);
			EngineLoop.Objects.Add(this);
		}

		public Transform transform { get { return transformComponent; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		/// <summary>
		/// Any int is kept as the layer here, with no range check; Unity accepts only layers 0 to
		/// 31 and logs an error for any other value.
		/// </summary>
		public int layer { get; set; }
		public bool activeSelf { get { return active; } }

		// The scene the object was made in; objects kept by DontDestroyOnLoad stand in a scene of that name.
		public SceneManagement.Scene scene
		{
			get
			{
				GameObject root = transformComponent.root.gameObject;
				return root.dontDestroyOnLoad ? new SceneManagement.Scene { name = "DontDestroyOnLoad" } : root.loadedScene;
			}
		}

		public bool activeInHierarchy
		{
			get
			{
				Transform parent = transformComponent.parent;
				return active && !destroyed && (parent == null || parent.gameObject.activeInHierarchy);
			}
		}

		public void SetActive(bool value)
		{
			if (active == value || destroyed)
			{
				return;
			}
			bool was = activeInHierarchy;
			active = value;
			if (was != activeInHierarchy)
			{
				EngineLoop.HierarchyActiveChanged(this, !was);
			}
		}

		internal void Attach(Component component)
		{
			component.owner = this;
			components.Add(component);
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent require in type.GetCustomAttributes<RequireComponent>(true))
			{
				foreach (Type needed in new[] { require.m_Type0, require.m_Type1 })
				{
					if (needed != null && GetComponent(needed) == null)
					{
						AddComponent(needed);
					}
				}
			}
			if (type == typeof(RectTransform) || type == typeof(Transform))
			{
				if (!(transformComponent is RectTransform) && type == typeof(RectTransform))
				{
					var rect = new RectTransform();
					rect.TakeOver(transformComponent);
					components[components.IndexOf(transformComponent)] = rect;
					rect.owner = this;
					transformComponent.destroyed = true;
					transformComponent = rect;
				}
				return transformComponent;
			}
			var component = (Component)Activator.CreateInstance(type, true);
			// As Unity's serializer does, a script's serialized field of a [Serializable] class is never null.
			for (Type t = type; component is MonoBehaviour && t != typeof(MonoBehaviour); t = t.BaseType)
			{
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					Type ft = f.FieldType;
					if (f.GetValue(component) == null && ft.IsClass && !ft.IsAbstract && ft.IsSerializable && !ft.IsArray && !ft.IsGenericType && ft.Assembly != typeof(object).Assembly && !typeof(Object).IsAssignableFrom(ft)
						&& !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), true)) && ft.GetConstructor(Type.EmptyTypes) != null)
					{
						f.SetValue(component, Activator.CreateInstance(ft));
					}
				}
			}
			Attach(component);
			EngineLoop.ComponentAdded(component);
			return component;
		}

		public T GetComponent<T>()
		{
			foreach (Component c in components)
			{
				if (c is T && !c.destroyed)
				{
					return (T)(object)c;
				}
			}
			return default(T);
		}

		public Component GetComponent(Type type)
		{
			return components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.destroyed);
		}

		public T[] GetComponents<T>()
		{
			return components.Where(c => !c.destroyed).OfType<T>().ToArray();
		}

		public T GetComponentInChildren<T>(bool includeInactive = false)
		{
			return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			CollectInChildren(this, includeInactive, found);
			return found.ToArray();
		}

		private static void CollectInChildren<T>(GameObject go, bool includeInactive, List<T> found)
		{
			if (!includeInactive && !go.activeInHierarchy)
			{
				return;
			}
			found.AddRange(go.GetComponents<T>());
			foreach (Transform child in go.transformComponent.children.ToArray())
			{
				CollectInChildren(child.gameObject, includeInactive, found);
			}
		}

		public T GetComponentInParent<T>()
		{
			for (Transform t = transformComponent; t != null; t = t.parent)
			{
				T c = t.gameObject.GetComponent<T>();
				if (c != null && t.gameObject.activeInHierarchy)
				{
					return c;
				}
			}
			return default(T);
		}

		public T[] GetComponentsInParent<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			for (Transform t = transformComponent; t != null; t = t.parent)
			{
				if (includeInactive || t.gameObject.activeInHierarchy)
				{
					found.AddRange(t.gameObject.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		// Finds an active object by name, or by a path of names ("Root/Child", "/Root" for a root only).
		public static GameObject Find(string name)
		{
			bool rootOnly = name.StartsWith("/");
			string[] path = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineLoop.Objects)
			{
				Transform t = go.transform;
				int i = path.Length - 1;
				if (!go.activeInHierarchy || go.name != path[i])
				{
					continue;
				}
				while (i > 0 && t.parent != null && t.parent.name == path[i - 1])
				{
					t = t.parent;
					i--;
				}
				if (i == 0 && (!rootOnly || t.parent == null))
				{
					return go;
				}
			}
			return null;
		}
	}
}

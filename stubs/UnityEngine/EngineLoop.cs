// Stand-in for the Unity player's loop: the host steps frames (Start, Update, coroutines, LateUpdate, Destroy) and resets between tests.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class EngineLoop
	{
		internal static readonly List<GameObject> Objects = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		private static readonly List<KeyValuePair<Object, double>> pendingDestroys = new List<KeyValuePair<Object, double>>();
		private static readonly Dictionary<Type, Dictionary<string, MethodInfo>> messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		internal static double time;
		internal static double unscaledTime;
		internal static float deltaTime;
		internal static float unscaledDeltaTime;
		internal static int frameCount;

		// One frame: the clock moves on by deltaTime seconds, then Start, Update, coroutines, LateUpdate,
		// end-of-frame coroutines, and the objects whose Destroy is due.
		public static void Step(float deltaTime = 1f / 60f)
		{
			frameCount++;
			unscaledDeltaTime = deltaTime;
			EngineLoop.deltaTime = deltaTime * Time.timeScale;
			unscaledTime += deltaTime;
			time += EngineLoop.deltaTime;
			foreach (MonoBehaviour b in Behaviours.ToArray())
			{
				if (!b.started && b.awakened && b.isActiveAndEnabled)
				{
					b.started = true;
					Send(b, "Start");
				}
			}
			// No FixedUpdate is sent and no physics or rendering runs; Unity's frame sends
			// FixedUpdate on a fixed timestep before Update.
			SendToStarted("Update");
			StepCoroutines(false);
			SendToStarted("LateUpdate");
			StepCoroutines(true);
			foreach (KeyValuePair<Object, double> pending in pendingDestroys.ToArray())
			{
				if (pending.Value <= time)
				{
					pendingDestroys.Remove(pending);
					DestroyNow(pending.Key);
				}
			}
		}

		// Forgets every object, coroutine, pending Destroy and scene listener, and sets the clock back to 0.
		public static void Reset()
		{
			foreach (GameObject go in Objects)
			{
				go.destroyed = true;
				go.components.ForEach(component => component.destroyed = true);
			}
			Objects.Clear();
			SceneManagement.SceneManager.ForgetListeners();
			Application.ForgetDestroyedListeners();
			Application.quitRequested = false;
			Behaviours.Clear();
			Coroutines.Clear();
			pendingDestroys.Clear();
			time = unscaledTime = 0;
			deltaTime = unscaledDeltaTime = 0f;
			frameCount = 0;
			Time.timeScale = 1f;
		}

		// The handlers of an engine event less those of destroyed objects (a new run has none of the forgotten ones).
		internal static T Alive<T>(T handler) where T : Delegate
		{
			Delegate kept = null;
			foreach (Delegate d in handler == null ? new Delegate[0] : handler.GetInvocationList())
			{
				var owner = d.Target as Object;
				if (ReferenceEquals(owner, null) || !owner.destroyed)
				{
					kept = Delegate.Combine(kept, d);
				}
			}
			return (T)kept;
		}

		private static void SendToStarted(string message)
		{
			foreach (MonoBehaviour b in Behaviours.ToArray())
			{
				if (b.started && b.isActiveAndEnabled)
				{
					Send(b, message);
				}
			}
		}

		private static void StepCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in Coroutines.ToArray())
			{
				if (!c.done && c.Ready(endOfFrame))
				{
					c.Run();
				}
			}
			Coroutines.RemoveAll(c => c.done);
		}

		// Calls a message (Awake, Start, Update, OnEnable, ...) by name, public or not, as Unity does.
		internal static void Send(MonoBehaviour target, string message)
		{
			MethodInfo method = FindMessage(target.GetType(), message);
			if (method == null)
			{
				return;
			}
			try
			{
				object result = method.Invoke(target, null);
				if (result is IEnumerator && target.gameObject.activeInHierarchy)
				{
					target.StartCoroutine((IEnumerator)result);
				}
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		private static MethodInfo FindMessage(Type type, string message)
		{
			Dictionary<string, MethodInfo> cache;
			if (!messages.TryGetValue(type, out cache))
			{
				messages[type] = cache = new Dictionary<string, MethodInfo>();
			}
			MethodInfo method;
			if (!cache.TryGetValue(message, out method))
			{
				for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
				{
					method = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
				}
				cache[message] = method;
			}
			return method;
		}

		internal static void ComponentAdded(Component component)
		{
			var behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				Behaviours.Add(behaviour);
				if (component.gameObject.activeInHierarchy)
				{
					Activate(behaviour);
				}
			}
		}

		private static void Activate(MonoBehaviour b)
		{
			if (!b.awakened)
			{
				b.awakened = true;
				Send(b, "Awake");
			}
			if (b.enabled && !b.destroyed && b.gameObject.activeInHierarchy)
			{
				Send(b, "OnEnable");
			}
		}

		private static void Deactivate(MonoBehaviour b)
		{
			if (b.awakened && b.enabled)
			{
				Send(b, "OnDisable");
			}
		}

		internal static void EnabledChanged(Behaviour behaviour)
		{
			var b = behaviour as MonoBehaviour;
			if (b != null && b.awakened && b.gameObject.activeInHierarchy)
			{
				Send(b, b.enabled ? "OnEnable" : "OnDisable");
			}
		}

		// A GameObject became active or inactive in the hierarchy: its subtree wakes up or goes to sleep.
		internal static void HierarchyActiveChanged(GameObject go, bool nowActive)
		{
			foreach (Component c in go.components.ToArray())
			{
				var b = c as MonoBehaviour;
				if (b == null || b.destroyed)
				{
					continue;
				}
				if (nowActive)
				{
					Activate(b);
				}
				else
				{
					Deactivate(b);
					b.StopAllCoroutines();
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					HierarchyActiveChanged(child.gameObject, nowActive);
				}
			}
		}

		internal static void DestroyLater(Object obj, float delay)
		{
			pendingDestroys.Add(new KeyValuePair<Object, double>(obj, time + delay));
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.destroyed)
			{
				return;
			}
			var go = obj as GameObject;
			if (go != null)
			{
				if (go.activeInHierarchy)
				{
					HierarchyActiveChanged(go, false);
				}
				Transform parent = go.transform.parentTransform;
				if (parent != null)
				{
					parent.children.Remove(go.transform);
					go.transform.parentTransform = null;
				}
				DestroyTree(go);
				return;
			}
			var component = obj as Component;
			if (component is Transform)
			{
				Debug.LogError("Destroying the Transform of " + component.name + " is not allowed.");
				return;
			}
			if (component != null)
			{
				DestroyComponent(component, component.gameObject.activeInHierarchy);
				return;
			}
			obj.destroyed = true;
		}

		// As in Unity, a parent's components get OnDestroy before its children's, which are still there for them.
		private static void DestroyTree(GameObject go)
		{
			foreach (Component c in go.components.ToArray())
			{
				if (!(c is Transform))
				{
					DestroyComponent(c, false);
				}
			}
			foreach (Transform child in go.transform.children.ToArray())
			{
				DestroyTree(child.gameObject);
			}
			DestroyComponent(go.transform, false);
			go.destroyed = true;
			Objects.Remove(go);
		}

		// OnDisable (if it is still active), then OnDestroy.
		private static void DestroyComponent(Component component, bool active)
		{
			var b = component as MonoBehaviour;
			if (b != null)
			{
				if (active)
				{
					Deactivate(b);
				}
				b.StopAllCoroutines();
				if (b.awakened)
				{
					Send(b, "OnDestroy");
				}
				Behaviours.Remove(b);
			}
			if (!(component is Transform))
			{
				component.gameObject.components.Remove(component);
			}
			component.destroyed = true;
		}

		internal static Transform TransformOf(Object obj)
		{
			var go = obj as GameObject;
			if (go != null)
			{
				return go.transform;
			}
			var component = obj as Component;
			return component == null ? null : component.transform;
		}

		// Instantiate: a copy of the object's whole hierarchy, the components' serialized fields copied and
		// references into the copied hierarchy pointed at their copies; Awake/OnEnable run once it is in place.
		internal static Object Clone(Object original, Transform parent, bool worldPositionStays)
		{
			Transform source = TransformOf(original);
			if (source == null)
			{
				Object copy = original.ShallowCopy();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			var map = new Dictionary<Object, Object>();
			GameObject root = CopyTree(source.gameObject, map, true);
			foreach (KeyValuePair<Object, Object> pair in map.ToArray())
			{
				if (pair.Key is Component)
				{
					CopyFields(pair.Key, pair.Value, pair.Key.GetType(), map, 0);
				}
			}
			root.name = source.name + "(Clone)";
			if (parent != null)
			{
				root.transform.SetParent(parent, worldPositionStays);
			}
			root.SetActive(source.gameObject.activeSelf);
			return map[original];
		}

		private static GameObject CopyTree(GameObject source, Dictionary<Object, Object> map, bool isRoot)
		{
			var copy = new GameObject(source.name, !isRoot && source.activeSelf);
			copy.tag = source.tag;
			copy.layer = source.layer;
			map[source] = copy;
			foreach (Component c in source.components)
			{
				Component cc;
				if (c is Transform)
				{
					cc = c is RectTransform ? copy.AddComponent<RectTransform>() : copy.transform;
				}
				else
				{
					cc = (Component)Activator.CreateInstance(c.GetType(), true);
					copy.Attach(cc);
					var b = cc as MonoBehaviour;
					if (b != null)
					{
						Behaviours.Add(b);
					}
				}
				map[c] = cc;
			}
			foreach (Transform child in source.transform.children)
			{
				CopyTree(child.gameObject, map, false).transform.SetParent(copy.transform, false);
			}
			return copy;
		}

		// Copies what Unity serializes: the engine's own fields, and a script's public or [SerializeField] fields.
		private static void CopyFields(object from, object to, Type type, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engineType = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false) || f.IsInitOnly || (!engineType && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))
					{
						continue;
					}
					object value;
					if (CopyValue(f.GetValue(from), map, depth, out value))
					{
						f.SetValue(to, value);
					}
				}
			}
		}

		private static bool CopyValue(object value, Dictionary<Object, Object> map, int depth, out object copy)
		{
			copy = value;
			if (value == null || value is string || value.GetType().IsValueType)
			{
				return true;
			}
			var obj = value as Object;
			if (obj != null)
			{
				Object mapped;
				if (map.TryGetValue(obj, out mapped))
				{
					copy = mapped;
				}
				return true;
			}
			if (depth > 8)
			{
				return false;
			}
			var array = value as Array;
			if (array != null)
			{
				Array a = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++)
				{
					object item;
					a.SetValue(CopyValue(array.GetValue(i), map, depth + 1, out item) ? item : array.GetValue(i), i);
				}
				copy = a;
				return true;
			}
			Type type = value.GetType();
			if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
			{
				var list = (IList)Activator.CreateInstance(type);
				foreach (object element in (IList)value)
				{
					object item;
					list.Add(CopyValue(element, map, depth + 1, out item) ? item : element);
				}
				copy = list;
				return true;
			}
			if (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly && type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
			{
				copy = Activator.CreateInstance(type, true);
				CopyFields(value, copy, type, map, depth + 1);
				return true;
			}
			return false;
		}
	}
}

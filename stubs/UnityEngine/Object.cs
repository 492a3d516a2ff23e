// Stand-in for Unity's UnityEngine.Object: named engine objects, their null semantics, Instantiate and Destroy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	/// <summary>
	/// Destroyed objects compare equal to null and convert to false; cloning and destroying go
	/// through EngineLoop, and FindObjectsOfType gathers active GameObjects from EngineLoop.Objects
	/// together with their components.
	/// </summary>
	public class Object
	{
		private static int nextInstanceId;

		[NonSerialized] internal bool destroyed;
		[NonSerialized] private readonly int instanceId = ++nextInstanceId;
		[NonSerialized] private string objectName = string.Empty;

		public string name
		{
			get { return GetName(); }
			set { SetName(value); }
		}

		internal virtual string GetName() { return objectName; }
		internal virtual void SetName(string value) { objectName = value; }

		public int GetInstanceID() { return instanceId; }

		private static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = IsNull(a), bNull = IsNull(b);
			if (aNull || bNull)
			{
				return aNull && bNull;
			}
			return ReferenceEquals(a, b);
		}

		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && IsNull(this); }
		public override int GetHashCode() { return instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)EngineLoop.Clone(original, null, false);
		}

		public static T Instantiate<T>(T original, Transform parent) where T : Object
		{
			return Instantiate(original, parent, false);
		}

		public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
		{
			return (T)EngineLoop.Clone(original, parent, worldPositionStays);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			return Instantiate(original, position, rotation, null);
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
		{
			T copy = (T)EngineLoop.Clone(original, parent, true);
			Transform t = EngineLoop.TransformOf(copy);
			if (t != null)
			{
				t.position = position;
				t.rotation = rotation;
			}
			return copy;
		}

		public static Object Instantiate(Object original)
		{
			return EngineLoop.Clone(original, null, false);
		}

		public static void Destroy(Object obj)
		{
			Destroy(obj, 0f);
		}

		public static void Destroy(Object obj, float t)
		{
			if (!IsNull(obj))
			{
				EngineLoop.DestroyLater(obj, t);
			}
		}

		public static void DestroyImmediate(Object obj)
		{
			if (!IsNull(obj))
			{
				EngineLoop.DestroyNow(obj);
			}
		}

		/// <summary>
		/// Marks the root of target's hierarchy even when target is a child, while Unity applies
		/// DontDestroyOnLoad only to root objects and warns otherwise.
		/// </summary>
		public static void DontDestroyOnLoad(Object target)
		{
			Transform t = EngineLoop.TransformOf(target);
			if (t != null)
			{
				t.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		public static T FindObjectOfType<T>() where T : Object
		{
			return FindObjectsOfType<T>().FirstOrDefault();
		}

		public static T[] FindObjectsOfType<T>() where T : Object
		{
			var found = new List<T>();
			foreach (GameObject go in EngineLoop.Objects)
			{
				if (go.activeInHierarchy)
				{
					if (go is T)
					{
						found.Add((T)(Object)go);
					}
					found.AddRange(go.GetComponents<T>());
				}
			}
			return found.ToArray();
		}

		internal virtual Object ShallowCopy()
		{
			return (Object)MemberwiseClone();
		}
	}
}

// Stand-in for Unity's physics queries (Ray, Plane, Bounds, RaycastHit, Physics, LayerMask, colliders): plain geometry, and no colliders are ever hit.
using System.Collections.Generic;

namespace UnityEngine
{
	// An axis-aligned box.
	public struct Bounds
	{
		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			this.size = size;
		}

		public Vector3 center { get; set; }
		public Vector3 size { get; set; }

		public bool Contains(Vector3 point)
		{
			Vector3 d = point - center;
			return System.Math.Abs(d.x) <= size.x / 2f && System.Math.Abs(d.y) <= size.y / 2f && System.Math.Abs(d.z) <= size.z / 2f;
		}
	}

	public struct Ray
	{
		public Ray(Vector3 origin, Vector3 direction)
		{
			this.origin = origin;
			this.direction = direction.normalized;
		}

		public Vector3 origin { get; set; }
		public Vector3 direction { get; set; }
		public Vector3 GetPoint(float distance) { return origin + direction * distance; }
	}

	public struct Plane
	{
		public Plane(Vector3 inNormal, Vector3 inPoint)
		{
			normal = inNormal.normalized;
			distance = -Vector3.Dot(normal, inPoint);
		}

		public Plane(Vector3 inNormal, float d)
		{
			normal = inNormal.normalized;
			distance = d;
		}

		public Vector3 normal { get; set; }
		public float distance { get; set; }

		public bool Raycast(Ray ray, out float enter)
		{
			float along = Vector3.Dot(ray.direction, normal);
			float toPlane = -Vector3.Dot(ray.origin, normal) - distance;
			if (Mathf.Approximately(along, 0f))
			{
				enter = 0f;
				return false;
			}
			enter = toPlane / along;
			return enter > 0f;
		}

		public float GetDistanceToPoint(Vector3 point) { return Vector3.Dot(normal, point) + distance; }
	}

	public struct RaycastHit
	{
		public Vector3 point { get; set; }
		public float distance { get; set; }
		public Collider collider { get; set; }
		public Transform transform { get { return collider == null ? null : collider.transform; } }
	}

	public class Collider : Component
	{
		public bool enabled { get; set; } = true;

		// The world box around the collider's shape.
		public Bounds bounds
		{
			get
			{
				Vector3 min = transform.position, max = min;
				bool first = true;
				foreach (Vector3 local in LocalPoints())
				{
					Vector3 p = transform.TransformPoint(local);
					min = first ? p : new Vector3(System.Math.Min(min.x, p.x), System.Math.Min(min.y, p.y), System.Math.Min(min.z, p.z));
					max = first ? p : new Vector3(System.Math.Max(max.x, p.x), System.Math.Max(max.y, p.y), System.Math.Max(max.z, p.z));
					first = false;
				}
				return new Bounds((min + max) / 2f, max - min);
			}
		}

		internal virtual IEnumerable<Vector3> LocalPoints() { return new Vector3[0]; }
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		internal override IEnumerable<Vector3> LocalPoints()
		{
			for (int i = 0; i < 8; i++)
			{
				yield return center + Vector3.Scale(size / 2f, new Vector3((i & 1) == 0 ? -1f : 1f, (i & 2) == 0 ? -1f : 1f, (i & 4) == 0 ? -1f : 1f));
			}
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		internal override IEnumerable<Vector3> LocalPoints()
		{
			return sharedMesh == null || sharedMesh.vertices == null ? new Vector3[0] : sharedMesh.vertices;
		}
	}

	public enum QueryTriggerInteraction
	{
		UseGlobal,
		Ignore,
		Collide
	}

	// Layers by name: Unity's built-in ones, and the project's own from 8 on, numbered as they are first named.
	public static class LayerMask
	{
		private static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			if (string.IsNullOrEmpty(layerName))
			{
				return -1;
			}
			int layer = names.IndexOf(layerName);
			// An unknown name is given the next free number here, as long as fewer than 32 names
			// are known; Unity returns -1 for a name that is not set up in the project.
			if (layer < 0 && names.Count < 32)
			{
				names.Add(layerName);
				layer = names.Count - 1;
			}
			return layer;
		}
	}

	public static class Physics
	{
		/// <summary>
		/// Always reports no hit and a default RaycastHit, whatever the scene holds; Unity tests
		/// the ray against enabled colliders. The overloads below ignore maxDistance, layerMask and
		/// the trigger setting.
		/// </summary>
		public static bool Raycast(Ray ray, out RaycastHit hitInfo)
		{
			hitInfo = default(RaycastHit);
			return false;
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
		{
			return Raycast(ray, out hitInfo);
		}

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
		{
			return Raycast(ray, out hitInfo);
		}

		public static RaycastHit[] RaycastAll(Ray ray)
		{
			return new RaycastHit[0];
		}

		public static RaycastHit[] RaycastAll(Ray ray, float maxDistance)
		{
			return RaycastAll(ray);
		}
	}
}

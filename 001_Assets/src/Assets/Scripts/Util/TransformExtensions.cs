using System.Collections.Generic;
using UnityEngine;

namespace BrisaTec.Util
{
	public static class TransformExtensions
	{
		/// <summary>Destroys every child of the transform.</summary>
		public static void DestroyChildren(this Transform transform)
		{
			for (int i = transform.childCount - 1; i >= 0; i--)
			{
				Object.Destroy(transform.GetChild(i).gameObject);
			}
		}

		/// <summary>The T of each direct child that has one, in the children's order.</summary>
		public static List<T> GetChildrenOfType<T>(this Transform transform) where T : Component
		{
			var result = new List<T>();
			for (int i = 0; i < transform.childCount; i++)
			{
				T component = transform.GetChild(i).GetComponent<T>();
				if (component != null)
				{
					result.Add(component);
				}
			}
			return result;
		}
	}
}

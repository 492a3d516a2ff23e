using UnityEngine;

namespace BrisaTec.Util
{
	public static class QuaternionExtensions
	{
		/// <summary>A rotation can be made of it: every component is a number and they are not all zero.</summary>
		public static bool IsValid(this Quaternion q)
		{
			if (float.IsNaN(q.x) || float.IsNaN(q.y) || float.IsNaN(q.z) || float.IsNaN(q.w) ||
				float.IsInfinity(q.x) || float.IsInfinity(q.y) || float.IsInfinity(q.z) || float.IsInfinity(q.w))
			{
				return false;
			}
			return q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w > 0f;
		}
	}
}

using System;
using System.Reflection;

namespace BrisaTec.Util
{
	public static class Extensions
	{
		/// <summary>How many fields the type declares: instance and static, public and not, consts included.</summary>
		public static int GetFieldCount(this Type type)
		{
			return type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly).Length;
		}
	}
}

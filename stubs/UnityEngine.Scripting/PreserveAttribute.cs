// Stand-in for Unity's UnityEngine.Scripting.PreserveAttribute: marks code that the linker must keep.
using System;

namespace UnityEngine.Scripting
{
	[AttributeUsage(AttributeTargets.All, Inherited = false)]
	public sealed class PreserveAttribute : Attribute
	{
	}
}

using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Shows a quaternion field as Euler angles in the inspector.</summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class EulerInspectorAttribute : PropertyAttribute
	{
	}
}

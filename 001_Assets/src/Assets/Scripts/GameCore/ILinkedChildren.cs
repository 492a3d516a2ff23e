using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An object whose linked game objects count as its children when events go down the hierarchy.</summary>
	public interface ILinkedChildren
	{
		List<GameObject> Links { get; }
	}
}

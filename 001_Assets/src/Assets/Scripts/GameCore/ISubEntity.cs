using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An entity that can stand below another of its kind (a player modifier stacked on a slot).</summary>
	public interface ISubEntity
	{
	}
}

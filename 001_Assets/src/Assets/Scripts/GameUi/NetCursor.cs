using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The pointer of a remote player, shown where that player points.</summary>
	public class NetCursor : MonoBehaviour
	{
	}
}

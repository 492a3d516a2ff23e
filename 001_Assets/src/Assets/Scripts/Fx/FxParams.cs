using System;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>What an fx plays with: its source and target and an intensity; containers may change them for their
	/// children.</summary>
	public class FxParams
	{
		public FxEntity Source;
		public FxEntity Target;
		public int? Intensity;
		public bool AutoDestroyOnEnd = true;

		public FxParams()
		{
		}

		public FxParams(FxEntity source, FxEntity target = null, int? intensity = null)
		{
			Source = source;
			Target = target;
			Intensity = intensity;
		}
	}
}

using System;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>An fx node that, when started, points its root's target at another entity for the rest of the fx.</summary>
	public abstract class FxPersistentParamOverride : FxBase
	{
		protected virtual FxEntity GetTarget(FxRoot fxRoot)
		{
			return fxRoot.FxParams != null ? fxRoot.FxParams.Target : null;
		}

		protected override void OnStartFx()
		{
			if (XDebug.Verify(FxRoot != null && FxRoot.FxParams != null))
			{
				FxRoot.FxParams.Target = GetTarget(FxRoot);
			}
		}

		protected override bool OnStopFx(bool hardStop)
		{
			return true;
		}
	}
}

/*
 * A group that keeps its children only when IsTopBarAvailableConsidered is set and the TopBar
 * singleton's instantiated state equals IsTopBarAvailable. Otherwise it marks itself Excluded, so
 * StartFx returns without starting any child.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /**
     * This is for performance impacting FX that shouldn't run if not needed.
     */
    public class EnableIfFx : FxGroup
    {
        public bool IsTopBarAvailableConsidered;
        public bool IsTopBarAvailable;

        protected override bool OnInitialize(FxRoot fxRoot)
        {
            if (!base.OnInitialize(fxRoot))
            {
                XDebug.LogWarning("Failed to initialize base");
                return false;
            }
            if (IsTopBarAvailableConsidered &&
                SceneSingleton<TopBar>.IsInstantiated == IsTopBarAvailable)
            {
                return true;
            }
            // FxBase.Initialize accepts Excluded and still reports success.
            Status = StatusT.Excluded;
            return true;
        }
    }
}

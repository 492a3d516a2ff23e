using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /**
     * This is a hack for the older screen UI (such as the deck screen where
     * lane indicators behind the cards). For those screens, the indicators
     * would normally be placed in the UiUCContainer class as having their
     * parent because they need to be in the same plane. The fix introduced
     * here will allow fx (being local in local space) to be moved somewhere else
     * in the hierarchy but still track the reference object.
     * 
     * NOTE: this is expensive. 
     */
    public class FixedPositionFx : FxNode
    {
        private readonly List<FxBase> fxChildren = new List<FxBase>();
        public FxPosition Position = new FxPosition(FxPosition.Type.FxTarget);

        private IEnumerator onStopFxCoroutineEnumerator;

        protected override bool OnInitialize(FxRoot fxRoot)
        {
            if (!base.OnInitialize(fxRoot))
            {
                XDebug.LogWarning("Failed to initialize base");
                return false;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.IntrinsicDuration)
            {
                gameObject.GetComponentsInChildrenOnly(true, fxChildren);
            }
            return true;
        }

        protected override void OnStartFx()
        {
            updatePosition();
        }

        protected override bool OnStopFx(bool hardStop)
        {
            if (EndTimePoint.TimePointType != EndTimePointT.Type.IntrinsicDuration)
            {
                return true;
            }
            if (hardStop)
            {
                if (onStopFxCoroutineEnumerator != null)
                {
                    StopCoroutine(onStopFxCoroutineEnumerator);
                    onStopFxCoroutineEnumerator = null;
                }
                return true;
            }
            // It is running if it reaches this code. Need to make it stop until its chidlren are done
            if (IsRunning && onStopFxCoroutineEnumerator == null)
            {
                Status = StatusT.Stopping;
                onStopFxCoroutineEnumerator = onStopFxCoroutine();
                StartCoroutine(onStopFxCoroutineEnumerator);
            }
            return Status != StatusT.Stopping;
        }
        
        private IEnumerator onStopFxCoroutine()
        {
            foreach (FxBase fxChild in this.fxChildren)
            {
                while (fxChild.Status == StatusT.Initialized || fxChild.IsRunning)
                {
                    yield return 0;
                } 
            }
            this.Status = StatusT.Stopped;
            this.onStopFxCoroutineEnumerator = null;
        }

        public void LateUpdate()
        {
            if (IsRunning)
            {
                updatePosition();
            }
        }

        private void updatePosition()
        {
            Position.ResolveToTransform(this.FxRoot, this.transform);
        }
    }
}

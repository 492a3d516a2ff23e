/*
 * Composite FX node that runs a set of child nodes on one timeline. Initialization scans the
 * subtree and initializes every FxBase it finds, without descending past nested groups. The
 * group's begin and end times span those of its children. Start launches each Initialized child
 * now or after its BeginTime. Stop passes the stop to every child; if some defer, a coroutine
 * waits until they finish before the group is marked Stopped.
 */
using System.Collections;
using System.Collections.Generic;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    [DisallowMultipleComponent]
    public class FxGroup : FxBase
    {
        /// <summary>
        /// Children that initialized successfully, including Excluded ones; the list is rebuilt on
        /// each initialization.
        /// </summary>
        private readonly List<FxBase> fxChildren = new List<FxBase>();
        /// <summary>
        /// Non-null only while a soft stop is waiting for children.
        /// </summary>
        private IEnumerator onSoftStopFxCoroutineEnumerator;

        protected override bool OnInitialize(FxRoot fxRoot)
        {
            if (!base.OnInitialize(fxRoot))
            {
                XDebug.LogWarning("Failed to initialize base");
                return false;
            }
            initializeFxChildren();
            IsInfinite = false;
            // Starting from sentinels lets the first child set both bounds. For children spanning
            // 1 to 3 and 0.5 to 2, the group gets BeginTime 0.5 and EndTime 3. An empty group gets
            // 0 and 0, so it stops as soon as it starts.
            BeginTime = fxChildren.Count != 0 ? float.MaxValue : 0;
            EndTime = fxChildren.Count != 0 ? float.MinValue : 0;
            foreach (FxBase fxChild in fxChildren)
            {
                IsInfinite = IsInfinite || fxChild.IsInfinite;
                BeginTime = Mathf.Min(BeginTime, fxChild.BeginTime);
                EndTime = Mathf.Max(EndTime, fxChild.EndTime);
            }
            // Reset to 0 if the sentinel survived the loop.
            if (BeginTime == float.MaxValue)
            {
                BeginTime = 0;
            }
            if (EndTime == float.MinValue)
            {
                EndTime = 0;
            }
            return true;
        }

        /**
         * This fills the fxChildren collection with FxBase objects that initialize successfully, without
         * descending below a child group relative to this group.
         */
        private void initializeFxChildren()
        {
            this.fxChildren.Clear();
            List<Transform> transformsToScan = new List<Transform>();
            for (int i = 0; i < transform.childCount; ++i)
            {
                transformsToScan.Add(transform.GetChild(i));                
            }
            // Reusable buffer for GetComponents; the field with the same name holds the accepted
            // children.
            List<FxBase> fxChildren = new List<FxBase>();
            while (transformsToScan.Count > 0)
            {
                // Popping the last entry makes the scan run depth first.
                Transform currentTransform = transformsToScan[transformsToScan.Count - 1];
                transformsToScan.RemoveAt(transformsToScan.Count - 1);
                fxChildren.Clear();
                currentTransform.GetComponents(fxChildren);
                // We only check one level deep.
                bool foundGroup = false;
                foreach (FxBase fxChild in fxChildren)
                {
                    if (fxChild.Initialize(this.FxRoot.FxParams))
                    {
                        this.fxChildren.Add(fxChild);
                    }
                    if (fxChild is FxGroup)
                    {
                        foundGroup = true;
                    }
                }
                // Below a transform that holds a group, that nested group owns its own children.
                if (!foundGroup)
                {
                    for (int i = 0; i < currentTransform.childCount; ++i)
                    {
                        transformsToScan.Add(currentTransform.GetChild(i));
                    }
                }                
            }
        }

        protected override void OnStartFx()
        {
            foreach (FxBase fxChild in this.fxChildren)
            {
                // Skips Excluded children and any others that are not ready.
                if (fxChild.Status != StatusT.Initialized)
                {
                    continue;
                }
                if (fxChild.BeginTime == 0)
                {
                    fxChild.StartFx();  
                }
                else
                {
                    // Invoke calls StartFx by name after BeginTime seconds; for example, a child
                    // with BeginTime 1.5 starts 1.5 s after the group.
                    fxChild.Invoke("StartFx", fxChild.BeginTime);
                }
            }
        }

        protected override bool OnStopFx(bool hardStop)
        {
            // A second soft stop while one is pending is ignored. A hard stop cancels the pending
            // wait and stops the children immediately.
            if (onSoftStopFxCoroutineEnumerator != null)
            {
                if (!hardStop)
                {
                    return false;
                }
                StopCoroutine(onSoftStopFxCoroutineEnumerator);
                onSoftStopFxCoroutineEnumerator = null;
            }
            
            Status = StatusT.Stopping;
            bool allChildrenStopped = true;
            foreach (FxBase fxChild in this.fxChildren)
            {
                fxChild.StopFx(hardStop);
                if (fxChild.Status != StatusT.Stopped)
                {
                    XDebug.Verify(!hardStop, "FxGroup.OnStopFx {0} did not hard stop", fxChild.GetType());
                    allChildrenStopped = false;
                }
            }
            // Returning false keeps FxBase from marking the group Stopped before its children
            // finish.
            if (!allChildrenStopped)
            {
                onSoftStopFxCoroutineEnumerator = onSoftStopFxCoroutine();
                StartCoroutine(onSoftStopFxCoroutineEnumerator);
                return false;
            }
            onStopped();
            return true;
        }

        private void onStopped()
        {
            // Destroys the whole group object when the params ask for cleanup at the end.
            if (FxRoot.FxParams.AutoDestroyOnEnd)
            {
                Destroy(gameObject);                
            }
            this.onSoftStopFxCoroutineEnumerator = null;
            Status = StatusT.Stopped;
        }
        
        private IEnumerator onSoftStopFxCoroutine()
        {
            foreach (FxBase fxChild in this.fxChildren)
            {
                while (fxChild.IsRunning)
                {
                    yield return 0;
                }
            }
            onStopped();
        }
    }
}

/*
 * Base lifecycle for FX components in a hierarchy under an FxRoot. Initialize checks activation
 * constraints, stores the caller's FxParams on the shared FxRoot and runs the subclass
 * OnInitialize, moving Status from Initializing to Initialized, Excluded or Error. StartFx marks
 * the node Started, runs OnStartFx and, for finite nodes, schedules StopFx after Duration seconds.
 * StopFx moves the node through Stopping to Stopped; if OnStopFx returns false, the subclass
 * finishes the stop itself later.
 */
using System;
using System.Collections;
using BrisaTec.Util;
using System.Linq;
using UnityEngine;

namespace BrisaTec.Ccg
{
    public abstract class FxBase : MonoBehaviour
    {
        /// <summary>
        /// A null or empty array in any of these fields imposes no constraint.
        /// </summary>
        [Serializable]
        public class ActivationConstraintsType
        {
            [Tooltip("Only activate this FX node if the target entity type is in this list.")]
            public ActionTarget.Type[] TargetEntityTypeConstraints;
            [Tooltip("Only activate this FX node if the source lane constraint is in this list.")]
            public FxLaneConstraintType[] SourceLaneConstraints;
            [Tooltip("Only activate this FX node if the target lane constraint is in this list.")]
            public FxLaneConstraintType[] TargetLaneConstraints;
        }
        
        public enum StatusT
        {
            Uninitialized,
            Initializing,
            Initialized,
            Started,
            Stopping,
            Stopped,
            Excluded,
            Error
        }

        /// <summary>
        /// Global switch for DebugLog output, shared by every FX node.
        /// </summary>
        public static bool DebugFx = false;

        [Tooltip("Constraints that govern whether this FX node will be activated.")]
        public ActivationConstraintsType ActivationConstraints;
        /// <summary>
        /// Handle of the coroutine that stops the node once its duration elapses; StopFx cancels it
        /// so it doesn't fire after an earlier stop.
        /// </summary>
        private Coroutine scheduledStopFxCoroutineEnumerator;
        private StatusT initializeStatus;

        protected abstract void OnStartFx();
        protected abstract bool OnStopFx(bool hardStop);
        /// <summary>
        /// Set by OnInitialize and shared by every node under the same root, which also carries the
        /// FxParams from the latest Initialize call.
        /// </summary>
        public FxRoot FxRoot { get; private set; }
        /**
        * This status represents whether the Fx is initialized or not. A fx node must be initalized right before
        * starting, so that scheduled activations are possible. As result, status should always be one of
        * Uninitialized, Initializing, Initialized, Started, Stopping or Stopped.
        */
        public StatusT Status
        {
            get { return initializeStatus; }
            set {
                if (initializeStatus != value)
                {
                    DebugLog("State set to " + value);
                }
                initializeStatus = value;
            }
        }

        /// <summary>
        /// Stopping counts as running, so parents still wait on nodes whose stop is deferred.
        /// </summary>
        public bool IsRunning {
            get { return Status == StatusT.Started || Status == StatusT.Stopping; }
        }
        
        public bool IsInfinite { get; protected set; }
        public float BeginTime { get; protected set; }
        public float EndTime { get; protected set; }
        /// <summary>
        /// Seconds between begin and end; for example, BeginTime 1.5 and EndTime 4 give 2.5.
        /// </summary>
        public float Duration { get { return EndTime - BeginTime; } }

        protected virtual bool OnInitialize(FxRoot fxRoot)
        {
            this.FxRoot = fxRoot;
            return true;
        }

        /// <summary>
        /// Returns true for a node that is ready or Excluded. Returns false for one that fails, is
        /// already in Error, or is still mid-initialization.
        /// </summary>
        public bool Initialize(FxParams fxParams)
        {
            // This check runs on every call, so a node initialized earlier can still become
            // Excluded when new params fail its constraints or the component is inactive.
            if (!this.checkConstraints(fxParams) || !this.isActiveAndEnabled)
            {
                Status = StatusT.Excluded;
                return false;
            }
            if (Status == StatusT.Initialized)
            {
                return true;
            }
            if (Status == StatusT.Excluded)
            {
                return true;
            }
            if (Status == StatusT.Error)
            {
                return false;
            }
            // A node is Initializing only while its own OnInitialize is on the stack, so reaching
            // here means a begin-time or end-time reference leads back to this node.
            if (Status == StatusT.Initializing)
            {
                XDebug.LogWarning("Reference cycle detected while initializing fx " + GameObjectUtil.HierarchyPath(gameObject));  
                return false;
            }
            // Re-initializing a running node first hard-stops it, which resets its scheduled stop
            // and status.
            if (IsRunning)
            {
                StopFx(true);
            }
            Status = StatusT.Initializing;
            FxRoot fxRoot = gameObject.GetComponentInParent<FxRoot>();
            if (fxRoot == null)
            {
                XDebug.LogWarning("Failed to find fxRoot in " + GameObjectUtil.HierarchyPath(gameObject));
                return false;
            }
            // The root keeps the latest params, and children and referenced nodes read them from
            // here during their own initialization.
            fxRoot.FxParams = fxParams;
            if (!OnInitialize(fxRoot))
            {
                XDebug.LogWarning("Error initializing fx " + GameObjectUtil.HierarchyPath(gameObject));
                Status = StatusT.Error;
                return false;
            }
            // OnInitialize may switch Status to Excluded, which is kept; any other change is
            // treated as an error.
            if (Status == StatusT.Initializing)
            {
                Status = StatusT.Initialized;
            }
            else if (Status != StatusT.Excluded)
            {
                XDebug.LogWarning(string.Format("Error initializing fx {0}. Unexpected status: {1}", 
                    GameObjectUtil.HierarchyPath(gameObject), Status));
                Status = StatusT.Error;
                return false;
            }
            return true;
        }

        public bool StartFx(FxParams fxParams)
        {
            if (Initialize(fxParams))
            {
                StartFx();
                return true;
            }
            return false;
        }

        /// <summary>
        /// FxGroup's delayed Invoke also calls this method. A node that is not yet Initialized is
        /// initialized here from its root's stored params.
        /// </summary>
        public void StartFx()
        {
            if (Status == StatusT.Excluded)
            {
                return;
            }
            if (Status != StatusT.Initialized)
            {
                FxRoot fxRoot = gameObject.GetComponentInParent<FxRoot>();
                if (fxRoot == null)
                {
                    XDebug.LogWarning("Failed to find fxRoot in " + GameObjectUtil.HierarchyPath(gameObject));
                    return;
                }
                if (!Initialize(fxRoot.FxParams))
                {
                    return;
                }
            }
            Status = StatusT.Started;
            OnStartFx();
        
            // A finite node with zero or negative duration stops right after starting, and a
            // positive duration schedules the stop. Infinite nodes run until something outside
            // stops them.
            if (!IsInfinite)
            {
                if (Duration <= 0)
                {
                    StopFx(false);
                }
                else if (Duration > 0)
                {
                    MonoBehaviourUtil.SafeStartCoroutine(
                        this, ref this.scheduledStopFxCoroutineEnumerator, scheduledStopFxCoroutine());
                }
            }
        }

        /// <summary>
        /// Returns true when every non-empty constraint list accepts the entity. An entity whose
        /// lane type can't be determined passes the lane checks.
        /// </summary>
        private bool checkConstraints(FxParams fxParams)
        {
            if (ActivationConstraints == null)
            {
                return true;
            }

            ActionTarget.Type[] targetEntityTypeConstraints = ActivationConstraints.TargetEntityTypeConstraints;
            if (targetEntityTypeConstraints != null && targetEntityTypeConstraints.Length > 0)
            {
                // A missing target, entity or IEntity counts as None, so a list without None
                // rejects it.
                ActionTarget.Type type = 
                    fxParams.Target?.Entity?.IEntity?.ActionTargetType ?? ActionTarget.Type.None;
                if (!targetEntityTypeConstraints.Contains(type))
                {
                    return false;
                }
            }
            
            FxLaneConstraintType[] sourceLaneConstraints = ActivationConstraints.SourceLaneConstraints;
            if (sourceLaneConstraints != null && sourceLaneConstraints.Length > 0)
            {
                FxLaneConstraintType? lane = fxParams.Source.GetLaneConstraintType();
                if (lane != null && !sourceLaneConstraints.Contains(lane.Value))
                {
                    return false;
                }
            }

            
            FxLaneConstraintType[] targetLaneConstraints = ActivationConstraints.TargetLaneConstraints;
            if (targetLaneConstraints != null && targetLaneConstraints.Length > 0)
            {
                FxLaneConstraintType? lane = fxParams.Target.GetLaneConstraintType();
                if (lane != null && !targetLaneConstraints.Contains(lane.Value))
                {
                    return false;
                }
            }
            return true;
        }
        
        private IEnumerator scheduledStopFxCoroutine()
        {
            // The wait is measured from StartFx, so a node that its group starts late still runs
            // for its full Duration.
            yield return new WaitForSeconds(this.Duration);
            // This is to defer the stopping of FX till after the rendering. This way the fx will still exist and be visible
            // when the render happens, otherwise it will get hidden before the game logic system checks back, seemingly as
            // being in a state to be hidden.
            yield return TempObject.WaitForFixedUpdate;
            StopFx(false);
        }

        /// <summary>
        /// When the node isn't running, Status goes straight to Stopped, even from Initialized or
        /// Excluded.
        /// </summary>
        public void StopFx(bool hardStop = false)
        {
            if (IsRunning)
            {
                MonoBehaviourUtil.SafeStopCoroutine(this, ref this.scheduledStopFxCoroutineEnumerator);
                Status = StatusT.Stopping;
                // A false result leaves the node Stopping; the subclass sets Stopped once its
                // deferred work completes.
                if (!OnStopFx(hardStop))
                {
                    return;
                }
            }
            Status = StatusT.Stopped;
        }

        /// <summary>
        /// Disabling the component hard-stops the node, which also marks it Stopped.
        /// </summary>
        public void OnDisable()
        {
            // Avoid attempting to kill coroutines on an application exit.
            if (!ClientController.HasApplicationQuit)
            {
                StopFx(true);
            }
        }

        public void DebugLog(string message)
        {
            if (DebugFx)
            {
                XDebug.Log("Fx " + GameObjectUtil.HierarchyPath(gameObject) + ": " + message);
            }
        }
    }
}

/*
 * Timed FX node whose begin and end times are resolved during initialization, relative to the
 * root's start or to another FX node. OnInitialize runs the subclass hook OnInitializeNode first
 * so it can set IntrinsicDuration, then resolves BeginTime, then EndTime, because several end
 * types build on BeginTime. Referenced nodes are initialized on demand, so references can chain,
 * and FxBase's Initializing check catches a chain that loops back.
 */
using System;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    /**
     * This is intended for Fx parameters that are applied continuously such as show/hide and alter mesh damage.
     */
    public abstract class FxNode : FxBase
    {
        /// <summary>
        /// The begin time is TimeDelta seconds after the root start, or after the reference node's
        /// begin or end.
        /// </summary>
        [Serializable]
        public struct BeginTimePointT
        {
            public enum Type
            {
                RootBeginTime,
                ReferenceFxBeginTime,
                ReferenceFxEndTime
            }

            public Type TimePointType;
            public float TimeDelta;
            public FxBase ReferenceFx;
        }

        /// <summary>
        /// End-time options are the node's own duration, an offset from its own begin, from the
        /// root start or from a reference node, or no end at all.
        /// </summary>
        [Serializable]
        public struct EndTimePointT
        {
            public enum Type
            {
                IntrinsicDuration,
                SelfBeginTime,
                RootBeginTime,
                ReferenceFxBeginTime,
                ReferenceFxEndTime,
                Infinite
            }

            public Type TimePointType;
            public float TimeDelta;
            public FxBase ReferenceFx;
        }

        public BeginTimePointT BeginTimePoint;
        /**
         * Defines terminating FX times. TimeDelta is additive as long as TimePoint is not set to Infinite.
         */
        [Tooltip("Define the ending time point for looping FX. Others should generally be set to IntrinsicDuration.")]
        public EndTimePointT EndTimePoint;

        /// <summary>
        /// Subclasses set this in OnInitializeNode. A negative value marks content that never ends
        /// on its own, as AudioClipFx does for looping clips.
        /// </summary>
        public float IntrinsicDuration { get; set; }

        protected virtual bool OnInitializeNode()
        {
            return true;
        }
        
        protected override bool OnInitialize(FxRoot fxRoot)
        {
            if (!base.OnInitialize(fxRoot))
            {
                XDebug.LogWarning("Failed to initialize base in " + GameObjectUtil.HierarchyPath(gameObject));
                return false;
            }
            // The checks short-circuit, so a failing hook leaves the times unresolved and the node
            // is put in Error.
            if (!OnInitializeNode() || !resolveBeginTime() || !resolveEndTime())
            {
                Status = StatusT.Error;
                return false;
            }
            return true;
        }

        private bool resolveBeginTime()
        {
            if (BeginTimePoint.TimePointType == BeginTimePointT.Type.RootBeginTime)
            {
                BeginTime = BeginTimePoint.TimeDelta;
                return true;
            }
            if (BeginTimePoint.ReferenceFx == null)
            {
                XDebug.LogWarning("Invalid configuration for fx " + GameObjectUtil.HierarchyPath(gameObject) + 
                                  ". Begin time refers to null fx.");
                return false;
            }
            // Initializing the reference first makes its BeginTime and EndTime valid before they
            // are read.
            if (!BeginTimePoint.ReferenceFx.Initialize(FxRoot.FxParams))
            {
                return false;
            }
            if (BeginTimePoint.TimePointType == BeginTimePointT.Type.ReferenceFxBeginTime)
            {
                BeginTime = BeginTimePoint.ReferenceFx.BeginTime + BeginTimePoint.TimeDelta;
                return true;
            }
            else if (BeginTimePoint.TimePointType == BeginTimePointT.Type.ReferenceFxEndTime)
            {
                // A begin time can't follow an end that never comes, so this configuration fails.
                if (BeginTimePoint.ReferenceFx.IsInfinite)
                {
                    XDebug.LogWarning("Invalid configuration for fx " + GameObjectUtil.HierarchyPath(gameObject) +
                                       ". Begin time refers to infinite fx.");
                    return false;
                }
                BeginTime = BeginTimePoint.ReferenceFx.EndTime + BeginTimePoint.TimeDelta;
                return true;
            }
            XDebug.LogWarning(string.Format("Unhandled begin type point: {0} in {1}", BeginTimePoint.TimePointType,
                GameObjectUtil.HierarchyPath(gameObject)));
            return false;
        }

        private bool resolveEndTime()
        {
            // Cleared first so values from an earlier initialization don't carry over.
            IsInfinite = false;
            EndTime = 0;
            if (EndTimePoint.TimePointType == EndTimePointT.Type.IntrinsicDuration)
            {
                if (IntrinsicDuration >= 0)
                {
                    // For example, BeginTime 0.5, IntrinsicDuration 2 and TimeDelta -0.25 give
                    // EndTime 2.25. A negative duration makes the node infinite and ignores
                    // TimeDelta.
                    EndTime = BeginTime + IntrinsicDuration + EndTimePoint.TimeDelta;
                }
                else
                {
                    IsInfinite = true;
                }
                return true;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.SelfBeginTime)
            {
                EndTime = BeginTime + EndTimePoint.TimeDelta;
                return true;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.RootBeginTime)
            {
                // An absolute time on the root's timeline, independent of this node's BeginTime.
                EndTime = EndTimePoint.TimeDelta;
                return true;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.Infinite)
            {
                IsInfinite = true;
                return true;
            }
            if (EndTimePoint.ReferenceFx == null)
            {
                XDebug.LogWarning("Invalid configuration for fx " + GameObjectUtil.HierarchyPath(gameObject) +
                                  ". End time refers to null fx.");
                return false;
            }
            if (!EndTimePoint.ReferenceFx.Initialize(FxRoot.FxParams))
            {
                return false;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.ReferenceFxBeginTime)
            {
                EndTime = EndTimePoint.ReferenceFx.BeginTime + EndTimePoint.TimeDelta;
                return true;
            }
            if (EndTimePoint.TimePointType == EndTimePointT.Type.ReferenceFxEndTime)
            {
                // Unlike the begin case, an infinite reference simply makes this node infinite
                // too.
                if (EndTimePoint.ReferenceFx.IsInfinite)
                {
                    IsInfinite = true;
                }
                else
                {
                    EndTime = EndTimePoint.ReferenceFx.EndTime + EndTimePoint.TimeDelta;
                }              
                return true;
            }
            XDebug.LogWarning("Unhandled end type point: " + GameObjectUtil.HierarchyPath(gameObject));
            return false;
        }
    }
}

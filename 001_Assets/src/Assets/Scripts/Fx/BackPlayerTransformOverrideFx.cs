/*
 * Swaps this object's local position, rotation and scale for an override pose while the FX runs
 * for a back player. Initialization records the current local pose as the normal pose. Each start
 * restores that pose, then applies the override only if the player owning the target entity is a
 * back player; the source entity is used when there is no target. Stop restores the normal pose
 * only when ResetOnEnd is set.
 */
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
    [ExecuteInEditMode]
    public class BackPlayerTransformOverrideFx : FxNode
    {
        public Vector3 OverridePosition;
        [EulerInspector]public Quaternion OverrideRotation;
        public Vector3 OverrideScale;
        public bool ResetOnEnd;
        
        private Vector3 NormalPosition;
        private Quaternion NormalRotation;
        private Vector3 NormalScale;
        
        protected override bool OnInitializeNode()
        {
            if (!base.OnInitializeNode())
            {
                return false;
            }
            NormalPosition = transform.localPosition;
            NormalRotation = transform.localRotation;
            NormalScale = transform.localScale;
            return true;
        }

        protected override void OnStartFx()
        {
            // Restoring first keeps an override from an earlier run from lingering when this run's
            // player is not a back player.
            transform.localPosition = NormalPosition;
            transform.localRotation = NormalRotation;
            transform.localScale = NormalScale;
            FxEntity entity = this.FxRoot.FxParams.Target != null 
                ? this.FxRoot.FxParams.Target 
                : this.FxRoot.FxParams.Source;
            if (entity != null)
            {
                Player player = GameController.GetPlayer(entity.PlayerIdx);
                if (player != null && player.IsBackPlayer)
                {
                    transform.localPosition = OverridePosition;
                    transform.localRotation = OverrideRotation;
                    transform.localScale = OverrideScale;
                }
            }
        }

        protected override bool OnStopFx(bool hardStop)
        {
            if (ResetOnEnd)
            {
                transform.localPosition = NormalPosition;
                transform.localRotation = NormalRotation;
                transform.localScale = NormalScale;                
            }
            // Returning true lets FxBase mark the node Stopped immediately.
            return true;
        }
    }
}

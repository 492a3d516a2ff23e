/*
 * Base for tutorial helper behaviours: shares the animator parameter hashes and holds a player and
 * animator for subclasses, whose Trigger parameter is set or reset only when XDebug.Verify accepts
 * the animator.
 */
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	public abstract class TutorialHelperBase : MonoBehaviour, TutorialHelper
	{
		protected static readonly int AnimatorParamShow = Animator.StringToHash("Show");
		protected static readonly int AnimatorParamTrigger = Animator.StringToHash("Trigger");
		
		protected Player TutorialPlayer;
		protected Animator HelperAnimator;

		public bool HideTutorial { get; set; }

		public void ResetAnimationTrigger()
		{
			if(XDebug.Verify(HelperAnimator))
			{
				HelperAnimator.ResetTrigger(AnimatorParamTrigger);
			}
		}

		public void TriggerAnimation()
		{
			if(XDebug.Verify(HelperAnimator))
			{
				HelperAnimator.SetTrigger(AnimatorParamTrigger);
			}
		}
	}
}

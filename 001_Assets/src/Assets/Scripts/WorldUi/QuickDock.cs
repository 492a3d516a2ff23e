/*
 * Stacks its active XPanel children from the top down with Spacing between them, animating each to
 * its slot, and redoes the layout whenever children or its own size change. Rearrange first sizes
 * the dock to the children's total height. When the height changes it returns after resizing, and
 * the positioning pass runs on a later call once the height already matches. StopAllMovement
 * freezes the children and suspends layout until it is released.
 */
using UnityEngine;
using BrisaTec.Util;
using XDebug = BrisaTec.XDebug;


namespace BrisaTec.Ccg
{
	public class QuickDock : XPanel
	{
		public float AnimationVelocity = 1000;
		public float Spacing = 5;
		private bool movementStopped;

		void OnTransformChildrenChanged()
		{
			Rearrange();
		}

		protected override void OnRectTransformDimensionsChange()
		{
			Rearrange();
		}

		public void StopAllMovement(bool value) //since this is a dock, we must not push elements around when animating offscreen
		{
			if (movementStopped == value)
			{
				return;
			}
			movementStopped = value;
			if (value)
			{
				foreach (Transform child in transform)
				{
					var panel = child.GetComponent<XPanel>();
					if (panel != null && panel.IsActive())
					{
						panel.StopMovement();
					}
				}
			}
			else
			{
				// Releasing the freeze re-runs the layout so children reach their current slots.
				Rearrange();
			}
		}

		public void Rearrange()
		{
			if (movementStopped)
			{
				return;
			}

			var newHeight = 0f;
			foreach (Transform child in transform)
			{
				var panel = child.GetComponent<XPanel>();
				if (panel != null && panel.IsActive())
				{
					newHeight += panel.Height + Spacing;
				}
			}
			if (Height != newHeight)
			{
				Height = newHeight;
				return;
			}
			// Each child's centre is placed half its height below the running top. For heights 40
			// and 60 with spacing 5, the dock is 110 tall and the centres are at -20 and -75.
			var currentY = new Vector2(0f, 0f);
			foreach (Transform child in transform)
			{
				var panel = child.GetComponent<XPanel>();
				if (panel != null && panel.IsActive())
				{
					panel.MoveTo(currentY - new Vector2(0, panel.Height / 2), AnimationVelocity);
					currentY.y -= panel.Height + Spacing;
				}
			}
		}
	}
}

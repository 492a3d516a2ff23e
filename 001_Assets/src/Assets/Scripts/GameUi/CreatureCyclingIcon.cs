/*
 * Holds a creature's cycling icon: the icon data it is bound to, plus pass-through access to its
 * LerpToggle. The static IconData values give the action and move icons their animation names and
 * sort orders. Those orders rank them among the energy icon (3) and the ability icons (4 and up).
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>The icon over a creature that cycles through its action, move and energy icons.</summary>
	public class CreatureCyclingIcon : MonoBehaviour
	{
		private class IconData : ICyclingIconData
		{
			public IconData(string animationNameBase, ulong sortOrder)
			{
				AnimationNameBase = animationNameBase;
				SortOrder = sortOrder;
			}

			public string AnimationNameBase { get; private set; }
			public ulong SortOrder { get; private set; }
		}

		/// <summary>
		/// The three standard-action icons share order 1, so they sort together ahead of the move
		/// icon.
		/// </summary>
		public static readonly ICyclingIconData StandardAction2 = new IconData("StandardAction2", 1);
		public static readonly ICyclingIconData StandardAction3 = new IconData("StandardAction3", 1);
		public static readonly ICyclingIconData StandardActionPlus = new IconData("StandardActionPlus", 1);
		public static readonly ICyclingIconData MoveAction = new IconData("MoveAction", 2);

		public Animator Animator;
		public LerpToggleBase LerpToggle;

		public ICyclingIconData Data { get; private set; }

		public void Bind(ICyclingIconData data)
		{
			Data = data;
		}

		/// <summary>
		/// These properties forward to LerpToggle. Without one, reads return 0 or false and writes
		/// are dropped.
		/// </summary>
		public float TransitionSec
		{
			get { return LerpToggle != null ? LerpToggle.TransitionSec : 0f; }
			set { if (LerpToggle != null) LerpToggle.TransitionSec = value; }
		}

		public float ConversionProportion
		{
			get { return LerpToggle != null ? LerpToggle.ConversionProportion : 0f; }
			set { if (LerpToggle != null) LerpToggle.ConversionProportion = value; }
		}

		public bool LerpToggleIsOn
		{
			get { return LerpToggle != null && LerpToggle.IsOn; }
			set { if (LerpToggle != null) LerpToggle.IsOn = value; }
		}
	}
}

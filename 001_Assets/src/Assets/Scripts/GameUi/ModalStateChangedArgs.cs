/*
 * Carries one ModalStates.Changed event: the state, with Set true when it was set, false when
 * cleared.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>A modal state was set or cleared.</summary>
	public class ModalStateChangedArgs : EventArgs
	{
		public readonly ModalState State;
		public readonly bool Set;

		public ModalStateChangedArgs(ModalState state, bool set)
		{
			State = state;
			Set = set;
		}
	}
}

using System;
using BrisaTec.Util;
using UnityEngine;

namespace BrisaTec.Ccg
{
	/// <summary>
	/// The keyboard modifiers and shortcuts the client reads, and the pointer pressed or released anywhere on the
	/// screen (raised each frame from the input, for those that wait for "any click").
	/// </summary>
	public class InputController : GlobalSingleton<InputController>
	{
		public event EventHandler OnPointerDown;
		public event EventHandler OnPointerUp;

		public static bool IsShiftModifier
		{
			get { return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift); }
		}

		public static bool IsControlModifier
		{
			get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
		}

		private static bool IsAltModifier
		{
			get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
		}

		public static bool IsAnyModifier
		{
			get { return IsShiftModifier || IsControlModifier || IsAltModifier; }
		}

		/// <summary>Control+C was pressed this frame (copy).</summary>
		public static bool IsControlC
		{
			get { return IsControlModifier && Input.GetKeyDown(KeyCode.C); }
		}

		private void Update()
		{
			if (Input.GetMouseButtonDown(0) && OnPointerDown != null)
			{
				OnPointerDown(this, EventArgs.Empty);
			}
			if (Input.GetMouseButtonUp(0) && OnPointerUp != null)
			{
				OnPointerUp(this, EventArgs.Empty);
			}
		}
	}
}

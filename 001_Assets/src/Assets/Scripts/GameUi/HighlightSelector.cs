/*
 * Keeps a set of highlight style flags and, after each change, activates only the one highlight
 * object that wins by a fixed priority and deactivates the rest; unassigned highlight slots are
 * skipped.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using BrisaTec.Util;

namespace BrisaTec.Ccg
{
	/// <summary>Shows the highlight of the most important style that is enabled, and hides the others.</summary>
	public class HighlightSelector : MonoBehaviour
	{
		public Highlight SelectedHighlight;
		public Highlight ActionableHighlight;
		public Highlight BurningHighlight;
		public Highlight CastingHighlight;
		public Highlight TargetableHighlight;
		public Highlight TargetedHighlight;

		public HighlightStyleFlags Flags { get; private set; }

		public void EnableFlags(HighlightStyleFlags flags, bool enable)
		{
			// Enabling ORs the flags in and disabling masks them out, so other flags stay set;
			// e.g. with Selected and Targeted set, disabling Targeted leaves Selected, which is
			// then shown.
			Flags = enable ? (Flags | flags) : (Flags & ~flags);
			Highlight shown = Shown;
			foreach (Highlight highlight in new[] { SelectedHighlight, ActionableHighlight, BurningHighlight, CastingHighlight, TargetableHighlight, TargetedHighlight })
			{
				if (highlight != null)
				{
					// When no flag is set or the winning highlight is unassigned, Shown is null
					// and every assigned highlight is hidden.
					highlight.gameObject.SetActive(highlight == shown);
				}
			}
		}

		/// <summary>The highlight shown: targeted first, then targetable, casting, burning, selected, actionable.</summary>
		public Highlight Shown
		{
			get
			{
				if ((Flags & HighlightStyleFlags.Targeted) != 0) return TargetedHighlight;
				if ((Flags & HighlightStyleFlags.Targetable) != 0) return TargetableHighlight;
				if ((Flags & HighlightStyleFlags.Casting) != 0) return CastingHighlight;
				if ((Flags & HighlightStyleFlags.Burning) != 0) return BurningHighlight;
				if ((Flags & HighlightStyleFlags.Selected) != 0) return SelectedHighlight;
				if ((Flags & HighlightStyleFlags.Actionable) != 0) return ActionableHighlight;
				return null;
			}
		}
	}
}
